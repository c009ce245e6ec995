/*
 * Each test writes a device folder with a suite holding one Inventory app, a device info file and
 * an SQLite data file. It then starts DeviceListenerHelp on a free loopback port and sends
 * requests through NetworkDeviceClient. The client returns the ServerTask the listener answered
 * with, whose result flags the tests check, and files saved to the save folder are checked on
 * disk. Reports stops the listener before reading the DeviceReports table, so it has to come after
 * every request a test sends. Dispose stops the listener as well.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Linq;
using System.Windows.Forms;
using Console.Common.Database2;
using Console.Core;
using Console.Core.Dashboard.Network;
using Console.Core.Sync.Network;
using Console.Model;
using NetworkDevice;
using Xunit;

// The listener on 127.0.0.1, fed by the stand-in network device (stubs/NetworkDevice).
public class NetworkTests : IDisposable
{
    private readonly string m_dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) + Path.DirectorySeparatorChar;
    private readonly string m_device, m_save;
    /// <summary>
    /// DataFileName *.csv and FileType Csv make the data file Site1.Inventory.db arrive as
    /// Site1.csv.
    /// </summary>
    private readonly AppInfo m_app = new AppInfo { AppName_Str = "Inventory", DataFileName = "*.csv", FileType = DataFileType.Csv };
    /// <summary>
    /// A random device id separates this test's reports from those of other tests in the shared
    /// listener database.
    /// </summary>
    private readonly long m_mac = new Random().Next();
    private int m_port;

    static NetworkTests()
    {
        // The program's entry exe and DC.Cfg, made once for all tests.
        System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(UsbTests).TypeHandle);
    }

    public NetworkTests()
    {
        m_device = Directory.CreateDirectory(m_dir + "device").FullName;
        m_save = Directory.CreateDirectory(m_dir + "save").FullName;
        m_app.Fields7.Add(new FieldInfo(m_app) { DisplayName = "Code" });
        // DC.Cfg is shared between tests, so each NetFetch setting that a test changes is reset
        // here.
        DC.Cfg.SetValue("NetFetchSaveDir", m_save);
        DC.Cfg.SetValue("NetFetchAllowOverwrite", true);
        DC.Cfg.SetValue("NetFetchDeleteCopiedFilesFromDevice", false);
        DC.Cfg.SetValue("NetFetchOverridePredefinedSavePath", false);
    }

    public void Dispose()
    {
        DeviceListenerHelp.Stop();
    }

    // Writes the device's suite and device info, one data file with the given code, starts the listener.
    private void Start(string code = "A1")
    {
        var dc = new DCSuiteXML();
        dc.Apps.Add(m_app);
        // The suite and the device info, with serial SN1, go into the device folder beside the
        // data file.
        dc.SaveToPath(m_device);
        SerializeHelp.Serialize(Path.Combine(m_device, DeviceInfoXML.FILENAME), new DeviceInfoXML { SerialNum = "SN1" }, true);
        WriteDataFile(code);
        m_port = FreePort();
        Assert.True(DeviceListenerHelp.Start("127.0.0.1", m_port.ToString()));
    }

    private static int FreePort()
    {
        // Port 0 lets the system choose a free port. The listener is stopped again so that
        // DeviceListenerHelp can bind that port.
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        int port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        return port;
    }

    // Answers each box the program shows on this thread with OK until disposed.
    private static IDisposable AnswerBoxes()
    {
        var timer = new System.Windows.Forms.Timer { Interval = 50 };
        timer.Tick += (s, e) =>
        {
            // ToList takes a snapshot, because closing a form changes OpenForms.
            foreach (Form f in Application.OpenForms.Cast<Form>().Where(x => x.Modal).ToList())
                f.DialogResult = DialogResult.OK;
        };
        timer.Start();
        // Disposing the returned timer stops it, which ends the answers.
        return timer;
    }

    private void WriteDataFile(string code)
    {
        using (var db = new SQLiteHandler(Path.Combine(m_device, "Site1.Inventory.db")))
        {
            db.CreateDB(true);
            db.Open();
            // The table is emptied before the insert, so each call leaves exactly one row, holding
            // the given code.
            db.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS Inventory (_id INTEGER, Code TEXT); DELETE FROM Inventory; INSERT INTO Inventory VALUES (1, '" + code + "');");
        }
    }

    private ServerTask Send(string file = "Site1.Inventory.db")
    {
        // Each send uses a new client with the same device id.
        using (var device = new NetworkDeviceClient(m_port, m_device, m_mac))
            return device.SendDataFile(file);
    }

    private List<string> Reports()
    {
        // The listener is stopped first, so its database is read only after it has finished
        // writing.
        DeviceListenerHelp.Stop();
        var rows = new List<string>();
        using (var db = new SQLiteHandler(Const.LISTENER_DB_FILE_PATH))
        {
            db.Open();
            // Only this device's rows are read, in report order, as FileName|Message.
            db.SetSelectCommand("SELECT FileName, Message FROM DeviceReports WHERE DeviceID=@id ORDER BY ReportID", "@id");
            using (var r = db.Select(m_mac.ToString()))
                while (r.Read())
                    rows.Add(r.GetString(0) + "|" + r.GetString(1));
        }
        return rows;
    }

    [Fact]
    public void DataFileFromDeviceIsSavedAndRecorded()
    {
        Start();
        ServerTask answer = Send();

        Assert.True(answer.HasResult(SvrTaskResult.OK));
        Assert.Contains("A1", File.ReadAllText(Path.Combine(m_save, "Site1.csv")));
        // The source file stays on the device, because NetFetchDeleteCopiedFilesFromDevice is
        // false.
        Assert.True(File.Exists(Path.Combine(m_device, "Site1.Inventory.db")));
        string row = Assert.Single(Reports());
        Assert.StartsWith("Site1.csv|File saved", row);
    }

    [Fact]
    public void LookupRequestGetsTheFileAndTheNewUpdateDate()
    {
        File.WriteAllText(m_dir + "items.csv", "Code,Name\n1,Apple\n");
        // The lookup is added before Start, so the suite written to the device lists it.
        m_app.AddLookupFile(new LookupFileEx(m_app) { Type = LookupType.CSV, Delimiter = ",", Flags = LookupFlags.Header_Equals_1st_Row,
            OrigFileName = "items.csv", UpdatePath = m_dir.TrimEnd(Path.DirectorySeparatorChar), UpdateFileName = "items.csv", RealFileName = "t_Lookup.db" });
        Start();

        ServerTask answer;
        using (var device = new NetworkDeviceClient(m_port, m_device, m_mac))
            answer = device.GetLookup("t_Lookup.db");

        // The lookup database arrives in the device folder, and the device's suite now carries a
        // non-empty UpdateDate.
        Assert.True(answer.HasResult(SvrTaskResult.UpdatedLatest));
        Assert.True(File.Exists(Path.Combine(m_device, "t_Lookup.db")));
        var lookup = DCSuiteXML.LoadFromFile(Path.Combine(m_device, DCSuiteXML.FILENAME)).Apps[0].LookupFiles[0];
        Assert.False(string.IsNullOrEmpty(lookup.UpdateDate));
        Assert.Equal("items.csv|Lookup file: Update complete.", Assert.Single(Reports()));
    }

    [Fact]
    public void WithoutOverwriteASecondFileIsSkipped()
    {
        // With overwrite off, the second send of Site1 returns Skip, and the saved file keeps A1.
        DC.Cfg.SetValue("NetFetchAllowOverwrite", false);
        Start();
        Send();
        WriteDataFile("B2");

        ServerTask answer = Send();

        Assert.True(answer.HasResult(SvrTaskResult.Skip));
        Assert.DoesNotContain("B2", File.ReadAllText(Path.Combine(m_save, "Site1.csv")));
    }

    [Fact]
    public void DeleteAfterCopyRemovesTheFileFromTheDevice()
    {
        DC.Cfg.SetValue("NetFetchDeleteCopiedFilesFromDevice", true);
        Start();

        // With delete-after-copy on, the answer carries REMOVE_ON_SUCCESS and the device file is
        // gone.
        Assert.True(Send().HasResult(SvrTaskResult.REMOVE_ON_SUCCESS));
        Assert.False(File.Exists(Path.Combine(m_device, "Site1.Inventory.db")));
    }

    [Fact]
    public void OverridePathSavesToTheDefaultFolderNotTheAppsOwn()
    {
        string own = Directory.CreateDirectory(m_dir + "own").FullName + Path.DirectorySeparatorChar;
        // The app's own save path is set, yet with the override on the file must land in the
        // default save folder.
        m_app.SavePath = own;
        DC.Cfg.SetValue("NetFetchOverridePredefinedSavePath", true);
        Start();
        Send();

        Assert.True(File.Exists(Path.Combine(m_save, "Site1.csv")));
        Assert.False(File.Exists(own + "Site1.csv"));
    }

    [Fact]
    public void UnknownTaskTypeIsReportedAndSkipped()
    {
        Start();
        ServerTask answer;
        using (var device = new NetworkDeviceClient(m_port, m_device, m_mac))
        {
            // An unknown task type is sent first. The listener records it as skipped and still
            // serves the data file sent next on the same connection.
            device.SendTask((SvrTaskType)9, "x");
            answer = device.SendDataFile("Site1.Inventory.db");
        }

        Assert.True(answer.HasResult(SvrTaskResult.OK));
        // The first report is the skipped task, written before the data file's report.
        Assert.StartsWith("(Skipped)|The task requested is not supported", Reports()[0]);
    }

    // The SYNC view's buttons, clicked with their boxes answered OK: Clear Views goes on without
    // the WPF device list, and Delete History deletes the listener's records.
    [Fact]
    public void ClearViewsAndDeleteHistoryRemoveTheRecords()
    {
        Start();
        Send();
        DeviceListenerHelp.Stop();
        using (AnswerBoxes())
            foreach (string name in new[] { "btn_InactiveDevices", "btn_ClearHistory" })
                typeof(Control).GetMethod("OnClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(DC.Instance.Controls.Find(name, true).Single(), new object[] { EventArgs.Empty });

        using (var history = new DeviceHandler())
        {
            history.Open(false);
            // DeviceHistoryExits returning false means the listener's records are gone.
            Assert.False(history.DeviceHistoryExits());
        }
    }

    // DCSync's auto-start box, once the listener starts with its settings, runs DCSyncAdmin.exe
    // from the program folder: it writes the Run-key value the box reads, and removes it again.
    [Fact]
    public void AutoStartBoxSetsAndClearsTheRunKeyValue()
    {
        // Mono keeps its registry in files under MONO_REGISTRY_PATH, so the Run-key writes go into
        // the test folder.
        Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", m_dir + "registry");
        // DCSyncAdmin.exe is placed in the program folder, where the box's handler runs it.
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DCSyncAdmin.exe"), Path.Combine(Const.PC_EXE_DIR, "DCSyncAdmin.exe"), true);
        DC.Cfg.SetValue("ListenerIP", "127.0.0.1");
        DC.Cfg.SetValue("ListenerPort", FreePort().ToString());
        DC.Instance.Controls.Find("tbx_SaveFolderPath", true).Single().Text = m_save;
        var box = new CheckBox();
        // Construct hooks up the handler of the second check box, the one the test toggles.
        new Console.Core.Sync.View.NetworkPaletteLogic_DCSync().Construct(new CheckBox(), box);

        using (AnswerBoxes())
        {
            box.Checked = true;
            Assert.True(new Console.Core.Sync.View.AutoStartHelp().IsEnabled);
            using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(Console.Core.Sync.View.AutoStartHelp.RUN_KEY))
                Assert.Equal("\"" + Path.Combine(Const.PC_EXE_DIR, "DCSync.exe") + "\" /hide", key.GetValue("DCSync"));
            box.Checked = false;
            Assert.False(new Console.Core.Sync.View.AutoStartHelp().IsEnabled);
        }
        // Unchecking leaves the box off, and auto-start is disabled again.
        Assert.False(box.Checked);
    }

    // A failed server test (here a save folder that does not exist) turns auto-start on nowhere,
    // and the box goes back off. The box's handler is hooked up as Construct does, without
    // Construct's read of the registry, whose folder Mono fixes at the first read.
    [Fact]
    public void AutoStartBoxGoesBackOffWhenTheServerTestFails()
    {
        // A save folder that does not exist makes the server test fail.
        DC.Instance.Controls.Find("tbx_SaveFolderPath", true).Single().Text = m_dir + "missing";
        var logic = new Console.Core.Sync.View.NetworkPaletteLogic_DCSync();
        var box = new CheckBox();
        // The handler is private, so it is bound to this logic instance by reflection.
        box.CheckedChanged += (EventHandler)Delegate.CreateDelegate(typeof(EventHandler), logic, logic.GetType().GetMethod("cbx_AutoStartServer_CheckedChanged", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance));

        using (AnswerBoxes())
            box.Checked = true;

        // The failed test turns the box back off inside its own handler.
        Assert.False(box.Checked);
    }
}

/*
 * Exercises the USB jobs of UsbOps (send suite, load suite, sync, fetch) and direct device copies
 * against device storage kept in a temporary folder, plus the task queue and the outdated-suite
 * prompt of detection. The static constructor prepares the program once. Each test instance then
 * builds a fresh device folder, points DC_DEVICE_FOLDER at it and writes a device info file, and
 * Dispose clears the variable. Tests build the device's files with App, SaveSuite and DataFile,
 * pick the device with Device, and run Sync before any fetch, because FetchThread works on the
 * list that sync fills and selects.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Console.Core;
using Console.Core.Sync.Tools;
using Console.Core.Sync.ComPort;
using Console.Core.USB;
using Console.Core.WinCE;
using Console.Model;
using MediaDevices;
using NPOI.HSSF.UserModel;
using SerialDevice;
using Xunit;
using FieldInfo = Console.Model.FieldInfo;

// The USB jobs against a stand-in device: a folder named by DC_DEVICE_FOLDER that holds the
// device's storage. Each test builds its own device folder.
public class UsbTests : IDisposable
{
    /// <summary>
    /// Root of the device's storage: a new random folder for each test instance, so no files carry
    /// over between tests.
    /// </summary>
    private readonly string m_dev = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    /// <summary>
    /// The app's files folder on the device; its database subfolder holds the data files named
    /// friendly.App.db.
    /// </summary>
    private readonly string m_files;
    /// <summary>
    /// PC-side folder that fetched files go to. It sits next to the device root, not inside it, so
    /// files written here never show up as device storage.
    /// </summary>
    private readonly string m_out;

    static UsbTests()
    {
        // Runs once, before the first test. It gives the domain a DCConsole entry assembly and a
        // main form, so Const's folders and DC.Instance exist when the jobs use them.
        TestProgram.Start();
    }

    public UsbTests()
    {
        m_files = Path.Combine(m_dev, "Internal shared storage", "Android", "data", "com.amltd.DCSuite", "files");
        m_out = Path.Combine(m_dev + "_out");
        Directory.CreateDirectory(Path.Combine(m_files, "database"));
        Directory.CreateDirectory(m_out);
        // The variable is process-wide. It is reset for each test and cleared in Dispose, so it
        // depends on the assembly-level setting that turns off parallel runs.
        Environment.SetEnvironmentVariable("DC_DEVICE_FOLDER", m_dev);
        // Serial SN1 is what the detection test expects. The outdated-suite test overwrites this
        // file with a lower version.
        File.WriteAllText(Path.Combine(m_files, DeviceInfoXML.FILENAME), "<DeviceInfoXML><SN>SN1</SN><Ver>3.80</Ver></DeviceInfoXML>");
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("DC_DEVICE_FOLDER", null);
    }

    /// <summary>
    /// The two capture fields, Code then Qty, match the columns DataFile creates. The fetch tests
    /// rely on this order for the header "Code,Qty".
    /// </summary>
    private static AppInfo App(DataFileType type)
    {
        var app = new AppInfo() { FriendlyName = "Inventory", FileType = type };
        app.Fields7.Add(new FieldInfo(app) { CaptureName = "Code", CaptureOrder = 1 });
        app.Fields7.Add(new FieldInfo(app) { CaptureName = "Qty", CaptureOrder = 2 });
        return app;
    }

    private static void SaveSuite(string dir, AppInfo app)
    {
        var suite = new DCSuiteXML();
        suite.Apps.Add(app);
        suite.SaveToPath(dir, true);
    }

    // A data file friendly.App.db holds a table named after its app.
    private void DataFile(string name, params string[] rows)
    {
        // Takes the second dot-separated part as the table name, so "Site1.Inventory.db" gives the
        // table Inventory.
        string table = name.Split('.')[1];
        using (var con = new SQLiteConnection("Data Source=" + Path.Combine(m_files, "database", name)))
        {
            con.Open();
            new SQLiteCommand("CREATE TABLE " + table + " (id INTEGER PRIMARY KEY, Code TEXT, Qty TEXT)", con).ExecuteNonQuery();
            foreach (string r in rows)
            {
                var cmd = new SQLiteCommand("INSERT INTO " + table + " (Code, Qty) VALUES (@c, @q)", con);
                // Each row is "code;qty" split on ';'. "B,2;7" gives Code "B,2" and Qty "7", so
                // codes may hold commas but not semicolons.
                cmd.Parameters.AddWithValue("@c", r.Split(';')[0]);
                cmd.Parameters.AddWithValue("@q", r.Split(';')[1]);
                cmd.ExecuteNonQuery();
            }
        }
        // Closes pooled connections so no open handle is left on the file when a job later copies
        // or deletes it.
        SQLiteConnection.ClearAllPools();
    }

    // The device the program detects, connected.
    private static UsbDevice Device()
    {
        // Single throws unless exactly one device is detected, which is the folder set in the
        // constructor.
        UsbDevice d = UsbDevice.GetMediaDevices().Single();
        d.Connect();
        return d;
    }

    // Syncs the device's files, as on detection, and selects every data file found.
    private static DCDataFileList Sync(UsbDevice device)
    {
        var list = new DCDataFileList();
        new UsbOps(device, new UsbOpsResult()).SyncEverythingThread(list, false, false);
        // Marks every listed file as selected so a following fetch handles all of them.
        foreach (var f in list.List)
            f.Selected = true;
        return list;
    }

    [Fact]
    public void SendSuiteReplacesDeviceSuiteAndRemovesItsDataFiles()
    {
        // Device state before the send: one data file and an old lookup. The PC storage is emptied
        // and then holds only the new suite and its lookup.
        DataFile("Site1.Inventory.db", "A1;5");
        File.WriteAllText(Path.Combine(m_files, "old_Lookup.db"), "old");
        FileHelp.ClearDirFiles(Const.APP_STORAGE_DIR);
        SaveSuite(Const.APP_STORAGE_DIR, App(DataFileType.Csv));
        File.WriteAllText(Const.APP_STORAGE_DIR + "new_Lookup.db", "new");

        new UsbOps(Device(), new UsbOpsResult()).SendSuiteToDeviceThread(false, false);

        // The send leaves the device's database folder empty and the old lookup gone. Only the
        // suite, the new lookup and the device info file remain.
        Assert.Empty(Directory.GetFiles(Path.Combine(m_files, "database")));
        // Ordinal sorting keeps the expected order the same under every culture.
        Assert.Equal(new[] { DCSuiteXML.FILENAME, "new_Lookup.db", DeviceInfoXML.FILENAME }, Directory.GetFiles(m_files).Select(Path.GetFileName).OrderBy(x => x, StringComparer.Ordinal));
        Assert.Equal("Inventory", DCSuiteXML.LoadFromPath(m_files).Apps.Single().AppName);
    }

    [Fact]
    public void LoadSuiteBringsDeviceSuiteAndLookupsToPc()
    {
        var app = App(DataFileType.Csv);
        // Registers the lookup file in the suite, so the load brings that file along with the
        // suite.
        app.AddLookupFile(new LookupFileEx(app) { RealFileName = "Inventory_Lookup.db" });
        SaveSuite(m_files, app);
        File.WriteAllText(Path.Combine(m_files, "Inventory_Lookup.db"), "lookup");

        new UsbOps(Device(), new UsbOpsResult()).LoadSuiteThread(false, false);

        Assert.Equal("Inventory", DCSuiteXML.LoadFromPath(Const.APP_STORAGE_DIR).Apps.Single().AppName);
        // APP_STORAGE_DIR is joined by plain concatenation, as it is everywhere here, so it ends
        // with a separator.
        Assert.Equal("lookup", File.ReadAllText(Const.APP_STORAGE_DIR + "Inventory_Lookup.db"));
    }

    [Fact]
    public void DetectedDeviceSyncsAndListsOnlyItsDataFilesWithRows()
    {
        SaveSuite(m_files, App(DataFileType.Csv));
        // Site1 has one row and Empty has none. notes.db does not follow the friendly.App.db
        // pattern.
        DataFile("Site1.Inventory.db", "A1;5");
        DataFile("Empty.Inventory.db");
        File.WriteAllText(Path.Combine(m_files, "database", "notes.db"), "");
        // The data file record lists Empty.Inventory.db by its device path with a row count of 0.
        File.WriteAllText(Path.Combine(m_files, DataFileXML.FILENAME), "<dfi><dfs><df><f>\\Internal shared storage\\Android\\data\\com.amltd.DCSuite\\files\\database\\Empty.Inventory.db</f><r>0</r><m>2024-01-01T00:00:00</m></df></dfs></dfi>");

        DCDataFileList list = Sync(Device());

        UsbDCDataFile f = list.List.Single();
        Assert.Equal("Site1.Inventory.db", f.FileName);
        Assert.Equal("Inventory", f.App.AppName);
        Assert.Equal("SN1", list.SerialNum);
        // Syncing also copies the device info file into the PC's sync storage.
        Assert.True(File.Exists(Const.SYNC_STORAGE_DIR + DeviceInfoXML.FILENAME));
    }

    /// <summary>
    /// Each case gives a file type, the file name the fetch writes and its content. CSV quotes
    /// "B,2", TSV leaves it as is, plain text joins fields with no separator and no final line
    /// break, and XLS is read back cell by cell.
    /// </summary>
    [Theory]
    [InlineData(DataFileType.Csv, "Site1.csv", "Code,Qty\r\nA1,5\r\n\"B,2\",7\r\n")]
    [InlineData(DataFileType.Tsv, "Site1.txt", "Code\tQty\r\nA1\t5\r\nB,2\t7\r\n")]
    [InlineData(DataFileType.PlainTxt, "Site1.txt", "CodeQty\r\nA15B,27")]
    [InlineData(DataFileType.XLS, "Site1.xls", "Code,Qty|A1,5|B,2,7")]
    public void FetchConvertsDataFileToAppFileType(DataFileType type, string name, string expected)
    {
        SaveSuite(m_files, App(type));
        DataFile("Site1.Inventory.db", "A1;5", "B,2;7");
        UsbDevice device = Device();
        DCDataFileList list = Sync(device);

        // The options are the output folder and three flags. Compared with the overwrite test,
        // only the third entry differs.
        new UsbOps(device, new UsbOpsResult()).FetchThread(list, new List<object> { m_out, false, false, true }, false, false);

        Assert.Equal(UsbDataFileState.SavedOnPC, list[0].State);
        string file = Path.Combine(m_out, name);
        if (type != DataFileType.XLS)
            Assert.Equal(expected, File.ReadAllText(file));
        else
            using (var s = File.OpenRead(file))
            {
                var sheet = new HSSFWorkbook(s).GetSheetAt(0);
                // Reads the first two cells of rows 0 to 2, joins the cells of a row with "," and
                // the rows with "|".
                Assert.Equal(expected, string.Join("|", Enumerable.Range(0, 3).Select(i => sheet.GetRow(i).GetCell(0) + "," + sheet.GetRow(i).GetCell(1))));
            }
    }

    [Fact]
    public void BuiltInSuiteDataFileIsFetchedAsCsv()
    {
        // Uses the factory suite shipped next to the tests. Its app stores data as Stock_Count
        // tables, and the fetch still writes a CSV named after the friendly part.
        DCSuiteXML.LoadFromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DCSuiteXML.FILENAME_FACTORY)).SaveToPath(m_files, true);
        DataFile("Site1.Stock_Count.db", "A1;5");
        UsbDevice device = Device();
        DCDataFileList list = Sync(device);

        new UsbOps(device, new UsbOpsResult()).FetchThread(list, new List<object> { m_out, false, false, true }, false, false);

        Assert.Equal("Code,Qty\r\nA1,5\r\n", File.ReadAllText(Path.Combine(m_out, "Site1.csv")));
    }

    [Fact]
    public void FetchOverwritesAndDeletesDeviceCopyWhenAsked()
    {
        SaveSuite(m_files, App(DataFileType.Csv));
        DataFile("Site1.Inventory.db", "A1;5");
        // An existing PC file with the same name must be replaced.
        File.WriteAllText(Path.Combine(m_out, "Site1.csv"), "old");
        UsbDevice device = Device();
        DCDataFileList list = Sync(device);

        // With the third option set to true, the fetched file is removed from the device and
        // marked Deleted.
        new UsbOps(device, new UsbOpsResult()).FetchThread(list, new List<object> { m_out, false, true, true }, false, false);

        Assert.Equal("Code,Qty\r\nA1,5\r\n", File.ReadAllText(Path.Combine(m_out, "Site1.csv")));
        Assert.True(list[0].Deleted);
        Assert.Empty(Directory.GetFiles(Path.Combine(m_files, "database")));
    }

    // A key of the WinCE stand-in's registry, with one value when named.
    private void Reg(string key, string name = null, int type = 0, byte[] data = null)
    {
        // Each registry key level becomes a nested folder under Registry/HKEY_LOCAL_MACHINE, with
        // backslashes turned into '/'.
        string dir = Path.Combine(m_dev, "Registry", "HKEY_LOCAL_MACHINE", key.Replace('\\', '/'));
        Directory.CreateDirectory(dir);
        if (name != null)
            File.WriteAllBytes(Path.Combine(dir, name), BitConverter.GetBytes(type).Concat(data).ToArray());
    }

    [Fact]
    public void WinCEDeviceIsSentSuiteAndSwitchesMode()
    {
        // The identity file makes the device detected as WinCE with the manufacturer, description
        // and id given here.
        File.WriteAllLines(Path.Combine(m_dev, MediaDevice.IDENTITY_FILE), new[] { "kind=WinCE", "manufacturer=" + UsbDevice.WINCE_MANU, "description=" + UsbDevice.WINCE_DESC, @"id=\\?\usb#vid_045e&pid_00ce#amltdx20#1" });
        Reg(VALBERIOVerify.BARCODE_REG_KEY);
        Reg(@"Drivers\BuiltIn\ZeroConfig");
        Reg(@"System\GDI\Drivers", "Display", 1, Encoding.Unicode.GetBytes("ddraw_mx28.dll\0"));
        Reg(@"System\GDI\Drivers", "LCDType", 4, BitConverter.GetBytes(2));
        string suite = Path.Combine(m_dev, "Program Files", "DCSuite"), lnk = Path.Combine(m_dev, "Windows", "Startup", "SuiteCommunication.lnk");
        Directory.CreateDirectory(Path.Combine(suite, "Bin"));
        Directory.CreateDirectory(Path.Combine(suite, "Database"));
        Directory.CreateDirectory(Path.GetDirectoryName(lnk));
        File.WriteAllText(Path.Combine(suite, "Database", "Site1.Inventory.db"), "");
        string bin = Path.GetDirectoryName(new Uri(typeof(UsbTests).Assembly.CodeBase).LocalPath);
        // The helper executable and the link template are taken from the test output folder and
        // placed where the program looks for them on the PC.
        foreach (string f in new[] { "RapiHelper.exe", "SuiteCommunication.lnkx" })
            File.Copy(Path.Combine(bin, f), Path.Combine(Const.PC_EXE_DIR, f), true);
        FileHelp.ClearDirFiles(Const.APP_STORAGE_DIR);
        SaveSuite(Const.APP_STORAGE_DIR, App(DataFileType.Csv));
        UsbDevice device = Device();

        // The switch UsbManager asks of a TDX20 at 3.58 or later outside legacy mode.
        new UsbOps(device, new UsbOpsResult()).SendSuiteToDeviceThread(true, false);

        // The detected device must be a TDX20Device, and it must report TDX20.
        Assert.Equal(DeviceType.TDX20, Assert.IsType<TDX20Device>(device).GetDeviceType());
        Assert.Equal("Inventory", DCSuiteXML.LoadFromPath(Path.Combine(suite, "Bin")).Apps.Single().AppName);
        Assert.Empty(Directory.GetFiles(Path.Combine(suite, "Database")));
        // Sending the suite leaves the startup link on the device. Switching to RAPI mode then
        // removes it.
        Assert.True(File.Exists(lnk));
        new UsbOps(device, new UsbOpsResult()).ChangeToRapiMode();
        Assert.False(File.Exists(lnk));
    }

    // A file sent to a WinCE device is whole and free on the device once the copy returns.
    [Fact]
    public void WinCECopyLeavesTheDeviceFileWholeAndClosed()
    {
        File.WriteAllLines(Path.Combine(m_dev, MediaDevice.IDENTITY_FILE), new[] { "kind=WinCE", "manufacturer=" + UsbDevice.WINCE_MANU, "description=" + UsbDevice.WINCE_DESC, @"id=\\?\usb#vid_045e&pid_00ce#amltdx20#1" });
        Reg(VALBERIOVerify.BARCODE_REG_KEY);
        Reg(@"System\GDI\Drivers", "Display", 1, Encoding.Unicode.GetBytes("ddraw_mx28.dll\0"));
        Reg(@"System\GDI\Drivers", "LCDType", 4, BitConverter.GetBytes(2));
        string local = Path.Combine(m_out, "Inventory_Lookup.db");
        File.WriteAllText(local, "lookup");

        // The using disposes the device after the read, so the read-back sees the file while the
        // device is still connected.
        using (UsbDevice device = Device())
        {
            device.CopyFileToDevice(local, @"\Inventory_Lookup.db");
            Assert.Equal("lookup", File.ReadAllText(Path.Combine(m_dev, "Inventory_Lookup.db")));
        }
    }

    // The serial handheld's stand-in answers on a pseudo-terminal linked as its COM port in the
    // working folder; the suite goes over ComPortDevice's file transfer.
    [Fact]
    public void SerialDeviceIsSentSuiteByteForByte()
    {
        // The process id makes the port name differ between test processes running at the same
        // time.
        string port = "COM" + Process.GetCurrentProcess().Id;
        File.WriteAllLines(Path.Combine(m_dev, MediaDevice.IDENTITY_FILE), new[] { "kind=Serial", "manufacturer=VALBERIO", "description=VALBERIO Serial USB", @"id=USB\VID_0B8B&PID_7300\1", "name=VALBERIO Serial USB (" + port + ")" });
        Reg(@"System\GDI\Drivers", "Display", 1, Encoding.Unicode.GetBytes("display.dll\0"));
        string bin = Directory.CreateDirectory(Path.Combine(m_dev, "Program Files", "DCSuite", "Bin")).FullName;
        FileHelp.ClearDirFiles(Const.APP_STORAGE_DIR);
        SaveSuite(Const.APP_STORAGE_DIR, App(DataFileType.Csv));
        // A lookup holding every byte value 0 to 255, so any byte the serial transfer alters or
        // drops fails the byte comparison.
        File.WriteAllBytes(Const.APP_STORAGE_DIR + "Inventory_Lookup.db", Enumerable.Range(0, 256).Select(i => (byte)i).ToArray());

        // Nested usings dispose the device first and the serial handheld after it.
        using (new SerialHandheld(port, m_dev))
        using (UsbDevice device = Device())
            new UsbOps(device, new UsbOpsResult()).SendSuiteToDeviceThread(false, false);

        string[] sent = Directory.GetFiles(Const.APP_STORAGE_DIR).Select(Path.GetFileName).OrderBy(x => x, StringComparer.Ordinal).ToArray();
        // File names are compared first, sorted ordinally. Then each file is compared byte by
        // byte.
        Assert.Equal(sent, Directory.GetFiles(bin).Select(Path.GetFileName).OrderBy(x => x, StringComparer.Ordinal));
        foreach (string f in sent)
            Assert.Equal(File.ReadAllBytes(Const.APP_STORAGE_DIR + f), File.ReadAllBytes(Path.Combine(bin, f)));
    }

    // A file the serial device could not store fails the copy, so an installer does not go on
    // as if it had been sent.
    [Fact]
    public void SerialCopyThatTheDeviceCouldNotStoreThrows()
    {
        string port = "COM" + Process.GetCurrentProcess().Id;
        File.WriteAllLines(Path.Combine(m_dev, MediaDevice.IDENTITY_FILE), new[] { "kind=Serial", "manufacturer=VALBERIO", "description=VALBERIO Serial USB", @"id=USB\VID_0B8B&PID_7300\1", "name=VALBERIO Serial USB (" + port + ")" });
        Reg(@"System\GDI\Drivers", "Display", 1, Encoding.Unicode.GetBytes("display.dll\0"));
        string local = Path.Combine(m_out, "Inventory_Lookup.db");
        File.WriteAllText(local, "lookup");

        using (new SerialHandheld(port, m_dev))
        using (UsbDevice device = Device())
            Assert.Throws<ApplicationException>(() => device.CopyFileToDevice(local, @"\Missing\Inventory_Lookup.db"));
    }

    // The task report's queue runs its actions one at a time and in order, also when the second
    // is queued before the first has started.
    [Fact]
    public void QueuedActionsRunOneAtATimeInOrder()
    {
        var queue = new ThreadSafeQueue();
        var done = new List<string>();
        var second = new ManualResetEvent(false);
        // The first action sleeps 300 ms, so the second is queued while the first is still pending
        // or running.
        queue.QueueWork(() => { Thread.Sleep(300); lock (done) done.Add("first"); });
        queue.QueueWork(() => { lock (done) done.Add("second"); second.Set(); });

        // Waiting at most five seconds makes a stuck queue fail the test instead of hanging it.
        Assert.True(second.WaitOne(5000));
        Assert.Equal(new[] { "first", "second" }, done);
    }

    // Detection runs on a worker thread. It asks whether to update a device with an older suite
    // on the window's thread, where the user can answer (a box on another thread takes no
    // clicks); on Yes the suite's installer goes to the device.
    [Fact]
    public void OutdatedSuitePromptIsAnsweredAndTheUpdateSent()
    {
        File.WriteAllText(Path.Combine(m_files, DeviceInfoXML.FILENAME), "<DeviceInfoXML><SN>SN2</SN><Ver>3.50</Ver></DeviceInfoXML>");
        File.WriteAllText(Path.Combine(Const.PC_EXE_DIR, "com.amltd.DCsuite.apk"), "apk");
        string sent = Path.Combine(Directory.CreateDirectory(Path.Combine(m_dev, "Internal shared storage", "Download")).FullName, "com.amltd.DCsuite.apk");
        var asked = new List<string>();
        // A WinForms timer ticks on this thread while Application.DoEvents pumps it. It answers
        // Yes only to modal forms owned by this thread.
        var timer = new System.Windows.Forms.Timer { Interval = 50 };
        timer.Tick += (s, e) =>
        {
            foreach (Form f in Application.OpenForms.Cast<Form>().Where(x => x.Modal && !x.InvokeRequired).ToList())
            {
                asked.Add(f.Text);
                f.DialogResult = DialogResult.Yes;
            }
        };
        timer.Start();
        UsbManager.QueryDevices();
        // Pumps messages for up to about six seconds (300 × 20 ms), stopping once both boxes have
        // been answered.
        for (int i = 0; i < 300 && asked.Count < 2; i++)
        {
            Application.DoEvents();
            Thread.Sleep(20);
        }
        timer.Dispose();

        // The update question comes first, then the confirmation that the installer was sent. The
        // installer must then be in the device's Download folder.
        Assert.Equal(new[] { "DC Suite Version", "DC Suite Update Transfered" }, asked);
        Assert.Equal("apk", File.ReadAllText(sent));
    }
}

/*
 * Drives the suite editor through its real controls. Views are found by type under DC.Instance,
 * buttons are clicked by their text through the protected OnClick, and the message loop is pumped
 * so deferred work runs before each assertion. Manager, DC.Instance and the storage folder are
 * static and shared between tests. So most tests begin by saving the built-in suite to a file in
 * their own temp folder and opening that file. The Answer timer closes each modal form with OK and
 * records its title in Messages, so calls that show a box can return and tests can check which box
 * appeared.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Windows.Forms;
using Console.Common;
using Console.Core;
using Console.Core.Admin;
using Console.Core.Apps;
using Console.Core.Apps.AppView.CaptureField;
using Console.Core.Apps.AppView.DisplayField;
using Console.Model;
using Xunit;

// The suite editor as the program joins it: DC.Init builds the APPS and ADMIN views on the main
// form, and Manager opens, edits and saves suites in the storage folder. Message boxes are
// answered with OK as they open, while these tests run.
public class AppsTests : IDisposable
{
    /// <summary>
    /// The folder ends in a separator, so file names are added by plain concatenation.
    /// </summary>
    private readonly string m_dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) + Path.DirectorySeparatorChar;
    private static readonly List<string> Messages = new List<string>();
    /// <summary>
    /// This is a Windows Forms timer, so its Tick runs on the UI thread during DoEvents or a modal
    /// loop, which is how it reaches boxes the code under test opens.
    /// </summary>
    private static readonly Timer Answer = new Timer { Interval = 50 };

    static AppsTests()
    {
        // Runs once for the class: it starts the program and shows the main form, so the views
        // exist before any test.
        TestProgram.Start();
        DC.Instance.Show();
        // The factory suite file is copied from the test output folder into the program folder
        // when it is missing there.
        string factory = Path.Combine(Const.PC_EXE_DIR, DCSuiteXML.FILENAME_FACTORY);
        if (!File.Exists(factory))
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DCSuiteXML.FILENAME_FACTORY), factory);

        Answer.Tick += (s, e) =>
        {
            // ToList takes a snapshot, because setting DialogResult closes the form and changes
            // OpenForms during the loop.
            foreach (Form f in Application.OpenForms.Cast<Form>().Where(x => x.Modal).ToList())
            {
                Messages.Add(f.Text);
                f.DialogResult = DialogResult.OK;
            }
        };
    }

    /// <summary>
    /// Each test gets its own folder, an empty message list and the answering timer running.
    /// </summary>
    public AppsTests() { Directory.CreateDirectory(m_dir); Messages.Clear(); Answer.Start(); }

    public void Dispose() { Answer.Stop(); }

    private static IEnumerable<Control> Descendants(Control c)
    {
        // Walks the tree depth-first, each control before its children, so First returns the
        // earliest control in that order.
        return c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(Descendants(x)));
    }

    /// <summary>
    /// Runs what the program leaves to the message loop, such as loading the selected app.
    /// </summary>
    private static void Pump()
    {
        // Fifteen rounds with a 20 ms pause each give about 300 ms of message pumping.
        for (int i = 0; i < 15; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(20); }
    }

    private static T View<T>() where T : Control
    {
        return Descendants(DC.Instance).OfType<T>().First();
    }

    private static void Click(Control view, string text)
    {
        var btn = Descendants(view).OfType<Button>().First(b => b.Text == text);
        // OnClick is protected on Control, so it is called by reflection to raise the button's
        // Click event.
        typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(btn, new object[] { EventArgs.Empty });
    }

    /// <summary>
    /// A .suite file holding the built-in suite, opened as the current suite.
    /// </summary>
    private string OpenNewSuiteFile(string name)
    {
        // Saving the built-in suite to a new file and opening that file gives a file-backed suite
        // (SuiteType.File) that SaveSuite can write.
        Assert.True(Manager.OpenFactorySuite());
        string file = m_dir + name;
        Assert.True(Manager.Save(Manager.DCSX, file));
        Assert.True(Manager.OpenSuite(file));
        Pump();
        return file;
    }

    [Fact]
    public void OpenedSuiteIsRememberedAndReadsBackTheSame()
    {
        Assert.True(Manager.OpenFactorySuite());
        Pump();
        Assert.Equal(SuiteType.Factory, Manager.SuiteType);
        Assert.True(View<Console.Core.Apps.AppView.CntrlColorPalette>().Visible);

        string file = OpenNewSuiteFile("a.suite");
        // The cache XML written on open is the baseline, and reopening the same file must
        // reproduce it exactly.
        string xml = File.ReadAllText(Const.APP_SUITE_CACHE_FILE_PATH);
        Assert.True(Manager.OpenFactorySuite());
        Assert.True(Manager.OpenSuite(file));
        Pump();
        Assert.Equal(SuiteType.File, Manager.SuiteType);
        // The opened file's path is stored in the config as LastLoadedSuite.
        Assert.Equal(file, DC.Cfg.GetStrValue(DCBaseConfig.LastLoadedSuite));
        Assert.Equal(xml, File.ReadAllText(Const.APP_SUITE_CACHE_FILE_PATH));
        Assert.Equal("Stock Count", Manager.CurrentAppInfo.FriendlyName);
    }

    [Fact]
    public void AppEditsInTheViewsAreSavedAndReadBack()
    {
        string file = OpenNewSuiteFile("b.suite");
        Manager.NewApp(AppHelp.CreateNewApp());
        Pump();
        Assert.Equal("New App", Manager.CurrentAppInfo.FriendlyName);

        var main = View<CntrlMainView>();
        Assert.True(Descendants(main).OfType<Console.Core.Apps.AppView.CntrlColorPalette>().Single().Visible);
        Assert.Contains("New App", Descendants(main).OfType<Console.Common.DashUI.VALBERIOApp>().Single().TitleLabel.Text);
        // The app is renamed by editing the text box that shows "New App".
        Descendants(main).OfType<TextBox>().First(t => t.Text == "New App").Text = "Audit";
        var screen = View<CntrlScreenView>();
        // This adds a radio field, a label and a time stamp, then Up moves the time stamp one
        // place earlier. The saved display order is then Field1 Radio1 TimeStamp1 Label1.
        Click(screen, "Radio Buttons");
        Click(screen, "Label");
        Click(screen, "Time Stamp");
        Click(screen, "Up");
        var capture = View<CntrlCaptureView>();
        capture.Init(true);
        // The first capture field is renamed CODE and moved one place down, after Radio1. The
        // label has no capture order and is dropped by the filter in the assertion.
        Descendants(capture).OfType<TextBox>().First().Text = "CODE";
        Click(capture, "Set Column");
        Click(capture, "Down");

        Assert.True(Manager.SaveSuite());
        // Reopening from the file shows the edits were written, not only held in memory.
        Assert.True(Manager.OpenSuite(file));
        var app = Manager.DCSX.Apps.Single(a => a.FriendlyName == "Audit");
        Assert.Equal("Field1 Radio1 TimeStamp1 Label1", string.Join(" ", app.Fields7.OrderBy(f => f.DisplayOrder).Select(f => f.DisplayName)));
        Assert.Equal("Radio1 CODE TimeStamp1", string.Join(" ", app.GetSortedCaptureFields().Where(f => f.CaptureOrder > 0).Select(f => f.CaptureName)));
        // A new radio field defaults to the pairs Yes|Y|No|N.
        Assert.Equal("Yes|Y|No|N", app.Fields7.Single(f => f.CntrlType == ControlType.RadioButtons).DefaultValue);
        Assert.Equal(ControlType.TextOnly, app.Fields7.Single(f => f.DisplayName == "Label1").CntrlType);
    }

    [Fact]
    public void AppsAreCopiedDeletedAndCopiedToAnotherSuite()
    {
        string other = OpenNewSuiteFile("other.suite");
        OpenNewSuiteFile("c.suite");
        Manager.CopyApp();
        Pump();
        // The copy gets the numbered name "Stock Count 2" and becomes current, so DeleteApp
        // removes the copy.
        Assert.Equal("Stock Count 2", Manager.CurrentAppInfo.FriendlyName);
        Manager.DeleteApp();
        Pump();
        Assert.Equal("Stock Count", string.Join(",", Manager.DCSX.Apps.Select(a => a.FriendlyName)));

        // Stock_Count is the app's folder in the storage folder. Copying it into other.suite puts
        // it beside that suite's own Stock Count, under the name Stock Count 2.
        Console.Core.Apps.SubControls.SuiteHelp.CopyAppFromDirToSuiteFile("Stock_Count", Const.APP_STORAGE_DIR, other);
        Assert.True(Manager.OpenSuite(other));
        Assert.Equal("Stock Count,Stock Count 2", string.Join(",", Manager.DCSX.Apps.Select(a => a.FriendlyName)));
    }

    [Fact]
    public void AFastDragPastTheNeighbourIsNoSwap()
    {
        OpenNewSuiteFile("j.suite");
        Manager.NewApp(AppHelp.CreateNewApp());
        Pump();
        Manager.NewApp(AppHelp.CreateNewApp());
        Pump();
        var btn = Descendants(View<CntrlLeftFrame>()).OfType<Console.Core.DashUI.CntrlAppButton>().Single(b => b.AppInfo.AppOrder == 1);
        // Tops are 6, 84 and 162: one move takes the first button onto the third.
        foreach (string ev in new[] { "OnMouseDown", "OnMouseMove", "OnMouseUp" })
            typeof(Control).GetMethod(ev, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(btn, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 10, ev == "OnMouseDown" ? 10 : 166, 0) });
        // Down at y 10 and up at y 166 is a move of 156 pixels, two slots of 78. The button must
        // end at its first top, 6, with order 1 unchanged.
        Assert.Equal(6, btn.Top);
        Assert.Equal(1, btn.AppInfo.AppOrder);
    }

    [Fact]
    public void AnEmptySuiteHasNoAppToDeleteOrCopy()
    {
        OpenNewSuiteFile("f.suite");
        string file = m_dir + "empty.suite";
        // Clearing the storage folder leaves no app folder from the earlier suite, so the empty
        // suite opens with no apps.
        Console.Core.Sync.Tools.FileHelp.ClearDirFiles(Const.APP_STORAGE_DIR);
        Assert.True(Manager.Save(new DCSuiteXML(), file));
        Assert.True(Manager.OpenSuite(file));
        Pump();
        var appButtons = Descendants(View<Console.Core.Apps.AppView.CntrlAppPalette2>()).OfType<Button>().Where(b => b.Text.Contains("Delete") || b.Text.Contains("Copy")).ToList();
        // Exactly three Delete or Copy buttons exist. They start disabled while the suite has no
        // app and become enabled once an app is added.
        Assert.Equal(3, appButtons.Count);
        Assert.All(appButtons, b => Assert.False(b.Enabled));

        Manager.NewApp(AppHelp.CreateNewApp());
        Pump();
        Assert.All(appButtons, b => Assert.True(b.Enabled));
    }

    [Fact]
    public void AFailedOpenLeavesTheCurrentSuiteFiles()
    {
        OpenNewSuiteFile("g.suite");
        string xml = File.ReadAllText(Const.APP_SUITE_CACHE_FILE_PATH);
        File.WriteAllText(m_dir + "bad.suite", "not a zip");
        // A file that is not a zip fails to open, and the cache file keeps the previous suite's
        // XML.
        Assert.False(Manager.OpenSuite(m_dir + "bad.suite"));
        Assert.Equal(xml, File.ReadAllText(Const.APP_SUITE_CACHE_FILE_PATH));
    }

    [Fact]
    public void SaveAsKeepsTheSuiteSettings()
    {
        OpenNewSuiteFile("h.suite");
        string file = m_dir + "h2.suite";
        Manager.CurrentSuiteInfo.AppsPerPage = 4;
        // The shared timer is stopped so that only this timer handles the Save Suite As box; it
        // answers every other modal box with OK.
        Answer.Stop();
        var saveAs = new Timer { Interval = 50 };
        saveAs.Tick += (s, e) =>
        {
            foreach (Form f in Application.OpenForms.Cast<Form>().Where(x => x.Modal).ToList())
            {
                if (f.Text != "Save Suite As") { f.DialogResult = DialogResult.OK; continue; }
                // The combo box that shows the current name h.suite is given the new path, and
                // then Save is clicked.
                Descendants(f).OfType<ComboBox>().First(c => c.Text == "h.suite").Text = file;
                Descendants(f).OfType<Button>().First(b => b.Text == "Save").PerformClick();
            }
        };
        saveAs.Start();
        Assert.True(Manager.SaveSuiteAs());
        saveAs.Stop();
        Assert.True(Manager.OpenSuite(file));
        // The AppsPerPage value set before Save As is read back from the new file.
        Assert.Equal(4, Manager.CurrentSuiteInfo.AppsPerPage);
    }

    [Fact]
    public void SuiteSettingsAndTheUplinkAppAreSavedAndReadBack()
    {
        string file = OpenNewSuiteFile("d.suite");
        Assert.True(DC.SetMainMode("ADMIN"));
        Pump();
        var admin = View<CntrlAdminView>();
        // The admin view has one NumericUpDown, for apps per page, and one check box, which adds
        // the uplink app; each change is saved in turn.
        Descendants(admin).OfType<NumericUpDown>().Single().Value = 4;
        Assert.True(Manager.SaveSuite());
        Descendants(admin).OfType<CheckBox>().Single().Checked = true;
        Pump();
        Assert.True(Manager.SaveSuite());
        Assert.True(DC.SetMainMode("APPS"));

        Assert.True(Manager.OpenSuite(file));
        Pump();
        Assert.Equal(4, Manager.CurrentSuiteInfo.AppsPerPage);
        Assert.True(Manager.HasDCUplink());
        // After reopening, the admin view holds a single uplink app button.
        Assert.Single(Descendants(admin).OfType<Console.Core.DashUI.AppButtonDCUplink>());
    }

    [Fact]
    public void ALookupDefaultWithoutLookupColumnsLoadsAndApplies()
    {
        OpenNewSuiteFile("i.suite");
        Manager.NewApp(AppHelp.CreateNewApp());
        Pump();
        var screen = View<CntrlScreenView>();
        Click(screen, "Label");
        // Each field gets a lookup default naming the column Gone while the app has no lookup
        // file.
        foreach (var f in Manager.CurrentAppInfo.Fields7)
        {
            f.DefaultValType = DefaultValType.Lookup;
            f.DefaultValue = "Gone";
        }
        var list = Descendants(screen).OfType<ListBox>().Single();
        // Applying the properties of the first two list entries (Field1 and Label1) must clear
        // each field's lookup default to empty.
        for (int i = 0; i < 2; i++)
        {
            list.SelectedIndex = i;
            Click(screen, "Apply");
        }
        Assert.All(Manager.CurrentAppInfo.Fields7, f => Assert.Equal("", f.DefaultValue));
    }

    [Fact]
    public void RefusedFieldValuesAndTakenNamesAreNotSaved()
    {
        OpenNewSuiteFile("e.suite");
        var screen = View<CntrlScreenView>();
        Click(screen, "Radio Buttons");
        // The text box holding Yes is emptied, and Apply must keep the radio field's earlier
        // default.
        Descendants(View<CntrlRadioBtnProps>()).OfType<TextBox>().First(t => t.Text == "Yes").Text = "";
        Click(screen, "Apply");
        Assert.Equal("Yes|Y|No|N", Manager.CurrentAppInfo.Fields7.Single(f => f.CntrlType == ControlType.RadioButtons).DefaultValue);

        Manager.NewApp(AppHelp.CreateNewApp());
        Pump();
        Manager.NewApp(AppHelp.CreateNewApp());
        Pump();
        // The second new app is named New App 2. Renaming it to the existing Stock Count makes
        // SaveSuite fail with a box titled App Name Conflict, which the timer recorded.
        Assert.Equal("New App 2", Manager.CurrentAppInfo.FriendlyName);
        Manager.CurrentAppInfo.FriendlyName = "Stock Count";
        Assert.False(Manager.SaveSuite());
        Assert.Contains("App Name Conflict", Messages);
    }
}

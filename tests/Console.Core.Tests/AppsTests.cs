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
// answered with OK as they open.
public class AppsTests
{
    private readonly string m_dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) + Path.DirectorySeparatorChar;
    private static readonly List<string> Messages = new List<string>();

    static AppsTests()
    {
        // Const takes the program's name from the entry executable: a DCConsole.exe with an empty
        // Main is made the entry assembly of the test domain.
        if (Assembly.GetEntryAssembly() == null)
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dir);
            var ab = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("DCConsole"), AssemblyBuilderAccess.Save, dir);
            ab.SetCustomAttribute(new CustomAttributeBuilder(typeof(AssemblyProductAttribute).GetConstructor(new[] { typeof(string) }), new object[] { "DC Console" }));
            var tb = ab.DefineDynamicModule("DCConsole", "DCConsole.exe").DefineType("Program", TypeAttributes.Public | TypeAttributes.Abstract | TypeAttributes.Sealed);
            var main = tb.DefineMethod("Main", MethodAttributes.Public | MethodAttributes.Static, typeof(void), new[] { typeof(string[]) });
            main.GetILGenerator().Emit(OpCodes.Ret);
            tb.CreateType();
            ab.SetEntryPoint(main);
            ab.Save("DCConsole.exe");
            AppDomain.CurrentDomain.ExecuteAssembly(Path.Combine(dir, "DCConsole.exe"));
        }
        if (DC.Instance == null)
        {
            DC.Cfg = new Console.Core.DCConsole.DCConsoleCfg();
            DC.Instance = new BaseForm();
        }
        string factory = Path.Combine(Const.PC_EXE_DIR, DCSuiteXML.FILENAME_FACTORY);
        if (!File.Exists(factory))
            File.Copy(Path.Combine(Path.GetDirectoryName(typeof(AppsTests).Assembly.Location), DCSuiteXML.FILENAME_FACTORY), factory);

        var timer = new Timer { Interval = 50 };
        timer.Tick += (s, e) =>
        {
            foreach (Form f in Application.OpenForms.Cast<Form>().Where(x => x.Modal).ToList())
            {
                Messages.Add(string.Join(" ", Descendants(f).Select(c => c.Text)));
                f.DialogResult = DialogResult.OK;
            }
        };
        timer.Start();
    }

    public AppsTests() { Directory.CreateDirectory(m_dir); Messages.Clear(); }

    private static IEnumerable<Control> Descendants(Control c)
    {
        return c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(Descendants(x)));
    }

    private static T View<T>() where T : Control
    {
        return Descendants(DC.Instance).OfType<T>().First();
    }

    private static void Click(Control view, string text)
    {
        var btn = Descendants(view).OfType<Button>().First(b => b.Text == text);
        typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(btn, new object[] { EventArgs.Empty });
    }

    /// <summary>
    /// A .suite file holding the built-in suite, opened as the current suite.
    /// </summary>
    private string OpenNewSuiteFile(string name)
    {
        Assert.True(Manager.OpenFactorySuite());
        string file = m_dir + name;
        Assert.True(Manager.Save(Manager.DCSX, file));
        Assert.True(Manager.OpenSuite(file));
        return file;
    }

    [Fact]
    public void OpenedSuiteIsRememberedAndReadsBackTheSame()
    {
        Assert.True(Manager.OpenFactorySuite());
        Assert.Equal(SuiteType.Factory, Manager.SuiteType);
        string xml = File.ReadAllText(Const.APP_SUITE_CACHE_FILE_PATH);

        string file = OpenNewSuiteFile("a.suite");
        Assert.Equal(SuiteType.File, Manager.SuiteType);
        Assert.Equal(file, DC.Cfg.GetStrValue(DCBaseConfig.LastLoadedSuite));
        Assert.Equal(xml, File.ReadAllText(Const.APP_SUITE_CACHE_FILE_PATH));
        Assert.Equal("Stock Count", Manager.CurrentAppInfo.FriendlyName);
    }
}

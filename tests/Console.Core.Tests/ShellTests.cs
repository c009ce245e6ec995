using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Console.Common;
using Console.Core.Apps;
using Xunit;

// The windows of all tests share one X display and one WinForms loop per domain.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Console.Core.Tests
{
    /// <summary>
    /// The program takes its variant from the entry exe's name, so these tests run the real
    /// DCConsole.exe in an application domain of its own; its storage is a fresh folder.
    /// </summary>
    public class ShellTests
    {
        static ShellTests()
        {
            // Set once per test run; the program's domains share it.
            if (!(Environment.GetEnvironmentVariable("XDG_DATA_HOME") ?? "").Contains("Console.Core.Tests"))
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "Console.Core.Tests-" + Path.GetRandomFileName()));
        }

        private static string Bin => Path.GetDirectoryName(new Uri(typeof(ShellTests).Assembly.CodeBase).LocalPath);

        private static string ConfigFile(string variant)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "VALBERIO", variant, "Config.xml");
        }

        private static AppDomain NewDomain(string variant, string config)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFile(variant)));
            File.WriteAllText(ConfigFile(variant), "<Settings>" + config + "</Settings>");
            return AppDomain.CreateDomain(variant, null, new AppDomainSetup { ApplicationBase = Bin });
        }

        [Fact]
        public void StartShowsTheViewsWithTheBuiltInSuiteAndCloses()
        {
            var domain = NewDomain("DCConsole", "<NoPreCheck>1</NoPreCheck><NoAskRegister>1</NoAskRegister><NoAskUpdate>1</NoAskUpdate>");
            domain.DoCallBack(WatchStart);
            domain.ExecuteAssembly(Path.Combine(Bin, "DCConsole.exe"), new string[0]);

            Assert.Equal("APPS,ADMIN,SYNC", domain.GetData("views"));
            Assert.Equal("Stock Count", domain.GetData("suite"));
            Assert.Equal(true, domain.GetData("switched"));
            AppDomain.Unload(domain);
        }

        [Fact]
        public void AStartWithAFileThatIsNoPathShowsTheErrorAndTheBuiltInSuite()
        {
            var domain = NewDomain("DCConsole", "<NoPreCheck>1</NoPreCheck><NoAskRegister>1</NoAskRegister><NoAskUpdate>1</NoAskUpdate>");
            domain.DoCallBack(AnswerErrors);
            domain.DoCallBack(WatchStart);
            domain.ExecuteAssembly(Path.Combine(Bin, "DCConsole.exe"), new[] { " " });

            Assert.Equal("Suite Open Error", domain.GetData("error"));
            Assert.Equal("Stock Count", domain.GetData("suite"));
            Assert.Equal(true, domain.GetData("switched"));
            AppDomain.Unload(domain);
        }

        /// <summary>
        /// Once the window exists, answers each modal box with OK and records its title.
        /// </summary>
        private static void AnswerErrors()
        {
            new Thread(() =>
            {
                while (DC.Instance == null || !DC.Instance.IsHandleCreated)
                    Thread.Sleep(50);
                DC.Instance.Invoke(new Action(() =>
                {
                    var answer = new System.Windows.Forms.Timer { Interval = 100 };
                    answer.Tick += (s, e) =>
                    {
                        foreach (Form f in Application.OpenForms.Cast<Form>().Where(x => x.Modal).ToList())
                        {
                            AppDomain.CurrentDomain.SetData("error", f.Text);
                            f.DialogResult = DialogResult.OK;
                        }
                    };
                    answer.Start();
                }));
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Once the window is up and enabled, records what it shows, switches to SYNC and closes
        /// it the way the user does.
        /// </summary>
        private static void WatchStart()
        {
            new Thread(() =>
            {
                for (int i = 0; i < 600 && (DC.Instance == null || !DC.Instance.Visible || !DC.Instance.Enabled || Manager.DCSX == null); i++)
                    Thread.Sleep(100);
                DC.Instance.Invoke(new Action(() =>
                {
                    var d = AppDomain.CurrentDomain;
                    d.SetData("views", string.Join(",", Descendants(DC.Instance).OfType<CntrlTabHandler>().Select(v => v.MODE)));
                    d.SetData("suite", Manager.DCSX?.Apps.FirstOrDefault()?.FriendlyName);
                    // A start that never finished (still disabled, or without a suite) is recorded and closed.
                    d.SetData("switched", DC.Instance.Enabled && Manager.DCSX != null && DC.SetMainMode("SYNC") && DC._MainMode == "SYNC");
                    // A form left disabled ignores Close under Mono.
                    DC.Instance.Enabled = true;
                    DC.Instance.Close();
                }));
            }) { IsBackground = true }.Start();
        }

        private static IEnumerable<Control> Descendants(Control c)
        {
            return c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(Descendants(x)));
        }

        [Fact]
        public void ConfigKeepsTrimmedTextAndOnlyOneIsTrue()
        {
            var domain = NewDomain("DCSync", "<NoPreCheck>yes</NoPreCheck>");
            // A second copy returns at once; here it only makes DCSync.exe the entry assembly.
            using (var mtx = new Mutex(true, "DCSync-{WVCMIOFEJILMEV}"))
            {
                domain.ExecuteAssembly(Path.Combine(Bin, "DCSync.exe"), new string[0]);
                mtx.ReleaseMutex();
            }
            domain.DoCallBack(CheckConfig);

            Assert.Equal("False|100|True|5|unsaved", domain.GetData("config"));
            AppDomain.Unload(domain);
        }

        private static void CheckConfig()
        {
            var file = ConfigFile("DCSync");
            var cfg = new DCBaseConfig();
            var r = new List<string> { cfg.GetBoolValue(DCBaseConfig.NoPreCheck).ToString(), cfg.GetStrValue(DCBaseConfig.CacheLimitMB) };
            cfg.SetValue(DCBaseConfig.NoPreCheck, true);
            cfg.SetValue(DCBaseConfig.ListenerPort, " 5 ");
            cfg.Save();
            cfg = new DCBaseConfig();
            r.Add(cfg.GetBoolValue(DCBaseConfig.NoPreCheck).ToString());
            r.Add(cfg.GetStrValue(DCBaseConfig.ListenerPort));
            // Writing the value it already holds changes nothing, so nothing is saved.
            File.Delete(file);
            cfg.SetValue(DCBaseConfig.ListenerPort, "5");
            cfg.Save();
            r.Add(File.Exists(file) ? "saved" : "unsaved");
            AppDomain.CurrentDomain.SetData("config", string.Join("|", r));
        }
    }
}

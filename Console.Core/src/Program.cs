/*
 * Runs the single-instance desktop application and keeps the shared state of its main window in
 * static members. Run picks the configuration object, claims a named mutex, loads settings, checks
 * prerequisites and starts the message loop. Init, called with the form's panels, builds the main
 * views keyed by mode and wires the closing and resize handlers, and PostFormInit then queries USB
 * devices, offers registration, checks for updates and opens a suite. SetMainMode switches between
 * views with a panel animation, and the remaining helpers toggle controls and read the current
 * view's palette.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Console.Common;
using Console.Core.Apps;
using Console.Core.Apps.AppView;
using Console.Core.Apps.SubControls;
using Console.Core.Properties;
using Console.Core.Sync;
using Console.Core.Sync.ComPort;
using Console.Core.Sync.Network;
using Console.Core.Sync.Prerequisites;
using Console.Core.Sync.SubControls;
using Console.Core.Sync.Tools;
using Console.Core.Sync.View;
using Console.Model;
using Console.Model.Xml;
using Console.MessageForm;

namespace Console.Core
{
    /// <summary>
    /// The form instance, configuration, layout panels and mode-keyed views all live here, so Init
    /// must run before any member that reads MainViews or the panels.
    /// </summary>
    public static class DC
    {
        internal static BaseForm Instance { get; set; }
        internal static bool IsForceClosing { get; private set; }
        /// <summary>
        /// Assigned at the start of Run and read everywhere else, including by DCBaseConfig's own
        /// feature switches.
        /// </summary>
        internal static DCBaseConfig Cfg;

        private static Panel _leftPanel;
        private static Panel _centerPanel;
        private static Panel _bottomPanel;
        private static CntrlStatus _statusCntrl;
        private static CntrlTopFrame _topCntrl;

        /// <summary>
        /// SubMode and CurrentView index MainViews by _MainMode, so both fail until Init has built
        /// the views and set the first mode.
        /// </summary>
        internal static string SubMode { get { return CurrentView.LastSelectedSubTab.Mode; } }
        internal static string _MainMode { get; set; }
        private static CntrlTabHandler CurrentView { get { return MainViews[_MainMode]; } }

        private static Dictionary<string, CntrlTabHandler> MainViews { get; set; }
        private static Image _tabCntrlLockImage;

        public static void Run(bool console, string[] args)
        {
            if(console)
                Cfg = new DCConsole.DCConsoleCfg();
            else
                Cfg = new DCBaseConfig();

            //ACTIVATE CONTEXT
            bool newInstance = false;
            Mutex mtx = null;

            try
            {
                // Only one process per VARIATION2 value can own this mutex; a second launch finds
                // it taken and returns at once, and because newInstance stays false the finally
                // block neither saves settings nor releases the mutex.
                string strMtx = "DC" + Const.VARIATION2 + "-{WVCMIOFEJILMEV}";
                mtx = new Mutex(true, strMtx, out newInstance);
                if (!newInstance)
                    return;

                // Visual styles and text rendering must be set before the first window is created,
                // which is why they come before new BaseForm below.
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                // Forced reload so settings come from disk even if something read them earlier.
                Cfg.Load(true);

                // A NoPreCheck value of "1" skips the prerequisite check; if the check fails, Run
                // returns and the finally block still saves settings and releases the mutex.
                bool ok = Cfg.GetBoolValue(DCBaseConfig.NoPreCheck);

                if (!ok)
                    ok = FrmPrerequisites.ActiveSyncDependencyPassed();

                if (!ok)
                    return;

                BugReport.DotNetOk = false;

                // PreFormInit runs before the form exists so the tray icon is set up first; the
                // form then stays disabled until PostFormInit has run.
                PreFormInit(args);
                Instance = new BaseForm();
                Instance.Enabled = false;

                // With HideStart the start-up work is not tied to the Shown event but handed to
                // DoUIActionLater right away with 2000; this path also starts the network server
                // and shows the tray icon.
                if (NotifyIconHelp.HideStart)
                {
                    GHelp.DoUIActionLater(Instance,
                    () =>
                    {
                        PostFormInit(args);
                        Instance.Enabled = true;
                        CntrlNetworkPalette._StartServer();
                        NotifyIconHelp.Show();
                    },
                    2000);
                }
                else
                {
                    // Otherwise PostFormInit waits for the form's Shown event and then goes
                    // through DoUIActionLater with 200.
                    Instance.Shown += (o, e) => GHelp.DoUIActionLater(Instance, () => 
                    {
                        PostFormInit(args);
                        Instance.Enabled = true;
                    }, 200);
                }

                // Blocks until the main form closes; the FormClosing handler in Init decides when
                // that is allowed.
                Application.Run(Instance);
            }
            catch (Exception ex)
            {
                BugReport.ShowException(ex);
            }
            finally
            {
                //DEACTIVATE CONTEXT
                if (newInstance)
                {
                    // Save writes only if a setting changed; the mutex is released on the thread
                    // that created it.
                    Cfg.Save();
                    mtx.ReleaseMutex();
                }
            }
        }

        private static void PreFormInit(string[] args)
        {
            // A null icon, possible from a third-party config, leaves the tray icon uninitialised.
            Icon icon = Cfg.GetNotifyIcon();
            if (icon != null)
                NotifyIconHelp.InitNotifyIcon(icon, args);
        }

        /// <summary>
        /// The attribute lets the catch blocks below also handle corrupted-state exceptions such as
        /// access violations, which the runtime otherwise does not hand to catch blocks.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private static void PostFormInit(string[] args)
        {
            try
            {
                UsbManager.QueryDevices();
            }
            catch (System.SystemException) { }
            catch (Exception) { }//will throw exceptions on some devices
            //(such as .NET 2.0 devices running this code, or windows ce devices without usb host listening).
            //we don't want DC to crash because of this, though, so just ignore the exceptions from this call

            Instance.WndProcReceived = UsbManager.Init(Instance.Handle);

            // Registration is offered only when the config supports it (the base class returns
            // false) and NoAskRegister is not "1"; the dialog is modal over the main form.
            if (Cfg.SupportRegistration() && !Cfg.GetBoolValue(DCBaseConfig.NoAskRegister))
            {
                string url = Cfg.GetRegistrationUrl();
                if (!string.IsNullOrEmpty(url))
                {
                    using (var frmReg = new FrmRegistration(url))
                        frmReg.ShowDialog(Instance);
                }
            }

            if (Cfg.SupportUpdateCheck())
                UpdateHelp.CheckUpdate();

            // The first command-line argument wins and is made absolute, keeping the raw text if
            // GetFullPath throws; otherwise the stored LastLoadedSuite is used only if that file
            // exists, so an empty setting leads to the factory suite.
            if (Cfg.SupportLastLoadedSuite())
            {
                string sf = null;
                if (args != null && args.Length > 0)
                    sf = args[0];

                if (sf != null)
                {
                    try
                    {
                        sf = System.IO.Path.GetFullPath(sf);
                    }
                    catch
                    {
                    }
                }
                else
                {
                    sf = Cfg.GetStrValue(DCBaseConfig.LastLoadedSuite);
                    if (!File.Exists(sf))
                        sf = null;
                }

                if (sf != null)
                {
                    // Selector buttons are set to File before opening and switched to Factory if
                    // the open fails.
                    CntrlSelector._SetButtons(SuiteType.File);
                    // No suite is loaded yet, so one that fails to open gives way to the neutral
                    // suite.
                    if (!Manager.OpenSuite(sf))
                    {
                        CntrlSelector._SetButtons(SuiteType.Factory);
                        Manager.OpenFactorySuite();
                    }
                }
                else
                    Manager.OpenFactorySuite(); //Just open neutral suite
            }
        }

        /// <summary>
        /// Sets every top-level control of the form to enable except the status control, which is
        /// left as is, and enabledCntrl, which always ends enabled, even when enable is false; with
        /// null, every control but the status control changes.
        /// </summary>
        internal static void EnableControls(bool enable, Control enabledCntrl)
        {
            foreach (Control c in Instance.Controls)
            {
                if (c != _statusCntrl && c != enabledCntrl)
                    c.Enabled = enable;
            }

            if (enabledCntrl != null)
                enabledCntrl.Enabled = true;
        }

        /// <summary>
        /// Disabling shows the lock image, loaded once and cached; enabling passes null. Both the
        /// APPS and ADMIN views must exist in MainViews, or the dictionary lookup throws.
        /// </summary>
        internal static void EnableSuiteEditing(bool enable)
        {
            Image img = null;
            if (!enable)
            {
                if (_tabCntrlLockImage == null)
                    _tabCntrlLockImage = Resources.tabCntrl_lock;
                img = _tabCntrlLockImage;
            }

            MainViews["APPS"].EnableFillerPanel(img);
            MainViews["ADMIN"].EnableFillerPanel(img);
        }

        internal static void EnableButtons(bool enable)
        {
            // Callable from any thread: off the UI thread it re-invokes itself synchronously on
            // the form's thread before touching the palette.
            if (Instance.InvokeRequired)
                Instance.Invoke(new Action<bool>(EnableButtons), enable);
            else
                GetPalette().EnableButtons(enable);
        }

        /// <summary>
        /// Both throw if mode is not a key of MainViews.
        /// </summary>
        internal static void SetTitleText(string text, string mode) { MainViews[mode].SetTitleLblTxt(text); }
        public static void ShowModifiedStatus(bool modified, string mode) { MainViews[mode].Modified(modified); }

        internal static bool CanAutoSync() { return DC._MainMode == "SYNC"; } //false when editing suites & not just viewing

        /// <summary>
        /// IsForceClosing is set before closing so the FormClosing handler lets the close go ahead
        /// instead of cancelling it; a second call returns at once. Invoke runs the close
        /// synchronously on the UI thread, so this can be called from a worker thread.
        /// </summary>
        internal static void ForceClose()
        { 
            if (DC.IsForceClosing)
                return;
            DC.IsForceClosing = true;
            Instance.Invoke(new Action(() =>
            {
                Instance.Close(); 
            }));
        }


        /// <summary>
        /// Builds the main window from the panels the form passes in; it must run before
        /// SetMainMode, GetPalette and the other members that read MainViews or the panels.
        /// </summary>
        internal static void Init(Form frm, Panel topPanel, Panel viewPanel, Panel bottomPanel,
            Panel leftPanel, Panel centerPanel, CntrlStatus status, PictureBox logoPbx)
        {
            _leftPanel = leftPanel;
            _centerPanel = centerPanel;
            _bottomPanel = bottomPanel;
            _statusCntrl = status;

            logoPbx.Image = Cfg.GetLogo();
            ButtonImages.TwoStateImages = Cfg.GetButtonImages();
            _statusCntrl.Click += (s, e) => TaskReport.Show();
            // Unless a forced close is under way, every close is cancelled first; the handler then
            // shows the task report while a task is loading, stops if the suite check fails, hides
            // to the tray when the tray icon exists and the device listener runs, and otherwise
            // runs the data file cleanup.
            frm.FormClosing += (s, e) =>
            {
                if (IsForceClosing)
                {
                    TaskReport.DoneNoUI();
                    return;
                }

                e.Cancel = true;

                if (TaskReport.IsLoading)
                {
                    TaskReport.Show();
                    return;
                }

                if (!SuiteIsOK())
                    return;

                if (NotifyIconHelp.Exists() && DeviceListenerHelp.IsRunning)
                {
                    NotifyIconHelp.MinimizeToIcon();
                    return;
                }

                DataFileCleanup.Run();
            };

            // Keeps the animated container on the bottom panel's top edge at the full client width
            // and refits the preview backgrounds to the new form size; any error is rethrown with
            // the handler's name as context.
            frm.ClientSizeChanged += (s, e) =>
            {
                try
                {
                    var ta = CntrlAnimatedContainer.Instance;
                    var f = Instance;

                    if (ta != null && _bottomPanel != null)
                    {
                        ta.ResetLocation(_bottomPanel.Top, f.ClientSize.Width);

                        var s2 = f.Size;
                        CntrlAppPreview._FadeBackground(s2);
                        CntrlDashPreview._FadeBackground(s2);
                    }

                }
                catch (Exception ex)
                {
                    throw new VALBERIOException(ex.Message, "ClientSizeChanged");
                }
            };
            string version_str;
            Version v = Assembly.GetEntryAssembly().GetName().Version;
            version_str = "v" + v.Major.ToString() + "." + v.Minor.ToString();
            frm.Text = Const.FRIENDLY_NAME + " - " + version_str;

            // The view set comes from the config, so the chosen config class decides which modes
            // exist.
            MainViews = Cfg.CreatetViews();

            var keys = new List<string>(MainViews.Keys);

            _topCntrl = new CntrlTopFrame();
            _topCntrl.Init(keys);
            // Mode switching from the top bar is wired only when there is more than one view.
            if (keys.Count > 1)
                _topCntrl.LabelClicked += _topCntrl_LabelClicked;
            topPanel.Controls.Add(_topCntrl);
            _topCntrl.Dock = DockStyle.Fill;

            bool useLeft = false;
            // Sub-tabs of a view may share a palette; the per-view list adds each palette to the
            // bottom panel once for that view. The left panel is used if any view asks for it.
            foreach (var view in MainViews)
            {
                var palettes = new List<CntrlPaletteBase>();
                var cntrl = view.Value;
                foreach (var tab in cntrl.SubViews)
                {
                    var p = tab.Value.Palette;
                    if (!palettes.Contains(p))
                    {
                        var c = p as Control;
                        c.BackColor = Color.DimGray;
                        bottomPanel.Controls.Add(c);
                        c.Dock = DockStyle.Fill;
                        palettes.Add(p);
                    }
                }
                viewPanel.Controls.Add(cntrl);
                cntrl.Dock = DockStyle.Fill;
                if (!useLeft)
                    useLeft = cntrl.UseLeftPanel;
            }

            //select first subtab as default
            var firstMode = keys[0];
            // The first key becomes the start mode; with HideStart that view opens on its Network
            // tab instead of its first tab.
            var firstItem = MainViews[firstMode];
            if (NotifyIconHelp.HideStart)
                firstItem.SelectTab("Network");
            else
                firstItem.SelectFirstTab();
            DC._MainMode = firstMode;

            //activate left palette control if selected
            if (useLeft)
            {
                //add the aquamarine left pane
                UserControl lf = new CntrlLeftFrame();
                // When any view uses the left panel, it gets the left frame and the app selector,
                // and a click on the form hides the selector.
                leftPanel.Controls.Add(lf);
                lf.Dock = DockStyle.Fill;

                //add the app selector pane
                var selector = new CntrlSelector(leftPanel.Width, new Point(0, leftPanel.Top));
                frm.Controls.Add(selector);

                //add form click event to show/hide app selector.
                frm.Click += (s, e) =>
                {
                    try
                    {
                        CntrlSelector._Show(false);
                    }
                    catch (Exception ex)
                    {
                        throw new VALBERIOException(ex.Message, "form Click");
                    }
                };
            }
            else
            {
                // Without a left panel it is hidden and the center panel moves to x 0 and widens
                // by the left panel's width, e.g. a 200-wide left and 800-wide center give a
                // 1000-wide center at x 0. SetMainMode reads centerPanel.Left of 0 as the left
                // panel being hidden.
                leftPanel.Visible = false;
                centerPanel.Location = new Point(0, centerPanel.Top);
                centerPanel.Size = new Size(centerPanel.Width + leftPanel.Width, centerPanel.Height);

            }

            //add animate container for options and device properties
            var animatedContainer = new CntrlAnimatedContainer(0, bottomPanel.Top, frm.ClientSize.Width);
            frm.Controls.Add(animatedContainer);

            TaskReport.Init(frm, status.Loading);


            // Message boxes use the main form as their owner from here on.
            VALBERIOMsgBox.MainInstance = frm;
            MessageForm.MessageForm.OwnerInstance = frm;
        }

        /// <summary>
        /// Turns a refusal from SetMainMode into ignoreClick so the top bar skips its click
        /// animation.
        /// </summary>
        private static void _topCntrl_LabelClicked(string text, ref bool ignoreClick)
        {
            //Returns true if changing mode is possible.
            //If changing mode is not possible, ignore clicking animation
            ignoreClick = !SetMainMode(text);
        }

        /// <summary>
        /// Returns false with nothing changed when the mode is already current, a task is loading
        /// or the current view refuses to be left. Otherwise every other view is sent back and
        /// hidden and its palettes are reset with Init(false), and the target view opens on its
        /// first tab and becomes the current mode before any animation starts.
        /// </summary>
        internal static bool SetMainMode(string mode)
        {
            if (DC._MainMode == mode || TaskReport.IsLoading)
                return false;
            var currentCntrl = MainViews[DC._MainMode];
            if (!currentCntrl.OkToLeaveTab())
                return false;

            currentCntrl = MainViews[mode];
            foreach (var view in MainViews)
            {
                var cntrl = view.Value;
                if (cntrl != currentCntrl)
                {
                    var c = cntrl as Control;
                    c.SendToBack();
                    cntrl.ShowControls(false);
                    foreach (var subView in cntrl.SubViews)
                    {
                        subView.Value.Palette.SendToBack();
                        subView.Value.Palette.Init(false);
                    }
                }
            }

            currentCntrl.SelectFirstTab();
            DC._MainMode = mode;

            //Animation
            //Animate to left portion and show left tree
            if (currentCntrl.UseLeftPanel)
            {
                // A center panel at x 0 means the left panel is hidden, so it slides in; top-bar
                // clicks are ignored until the completion callback shows the view's controls. If
                // the panel is already out, the controls are shown at once.
                CntrlAppPalette2._SetModeSettings(mode);
                if (_centerPanel.Left == 0)
                {
                    _topCntrl.IgnoreClick = true;
                    GHelp.Animate(_leftPanel, _centerPanel,
                        AnimateType.MoveRight, 0, 10, 200, 15,
                        () =>
                        {
                            currentCntrl.ShowControls(true);
                            _topCntrl.IgnoreClick = false;
                        });
                }
                else
                {
                    currentCntrl.ShowControls(true);
                }
            }
            //Hide left tree and animate to right
            else
            {
                // The reverse case slides the left panel out to one panel width left of its
                // current position, again ignoring clicks until the callback runs.
                if (_centerPanel.Left != 0)
                {
                    _topCntrl.IgnoreClick = true;
                    GHelp.Animate(_leftPanel, _centerPanel,
                        AnimateType.MoveLeft, _leftPanel.Left - _leftPanel.Width, 24, 100, 0,
                        () =>
                        {
                            currentCntrl.ShowControls(true);
                            _topCntrl.IgnoreClick = false;
                        });
                }
                else
                {
                    currentCntrl.ShowControls(true);
                }
            }
            // True is returned as soon as the switch starts, before any animation finishes.
            return true;
        }

        /// <summary>
        /// Palette of the current view's last selected sub-tab; fails before Init sets the mode.
        /// </summary>
        internal static CntrlPaletteBase GetPalette() { return CurrentView.LastSelectedSubTab.Palette; }

        private static bool SuiteIsOK()
        {
            // && binds tighter than ||, so this is true when neither APPS nor ADMIN exists, and
            // only otherwise asks Manager whether the suite is unmodified.
            return !MainViews.ContainsKey("APPS") &&
              !MainViews.ContainsKey("ADMIN") ||
              Manager.SuiteIsNotModified();
        }

        internal static Version StringToVersion(string vStr)
        {
            // Null, empty, malformed or single-component text makes the Version constructor throw,
            // so those give null.
            try { return new Version(vStr); }
            catch (Exception) { return null; }
        }

        internal static string VersionToStrFormat(string v)
        {
            // Keeps major and minor only, e.g. "3.80.1" gives "3.80"; unparseable input makes
            // StringToVersion return null, whose ToString throws and is caught here, giving null.
            try { return StringToVersion(v).ToString(2); }
            catch { return null; }
        }

        internal static string VersionToStrFormat(Version v)
        {
            // A null Version gives null through the caught exception; a non-null Version always
            // has major and minor, so ToString(2) succeeds.
            try { return v.ToString(2); }
            catch { return null; }
        }
    }
}

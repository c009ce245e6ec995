/*
 * Rebuilds the dashboard preview from a stored list of apps whenever _GeneratePreview,
 * _ReorderApps, _Reset or _Refresh asks. A single static instance holds that list. _Attach creates
 * it and places it in a host but does not build it, so one of those calls must follow before tiles
 * show. Each Generate disposes the previous CntrlDashboard2 and builds a new one from the apps and
 * the current suite settings.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Console.Common.DashUI;
using Console.Core.DashUI;
using Console.Model;

namespace Console.Core.Apps.SubControls
{
    /// <summary>
    /// The suite's device dashboard: CntrlDashboard2 with a tile for each app, laid out by the
    /// current SuiteInfo. Images named in SuiteInfo are looked for in the suite storage folder.
    /// </summary>
    internal class CntrlDashPreview : UserControl
    {
        private static CntrlDashPreview m_thisInstance;
        private List<AppInfo> m_apps = new List<AppInfo>();
        private CntrlDashboard2 m_dash;

        public static void _GeneratePreview(List<AppInfo> apps)
        {
            // Before any _Attach the call does nothing, and the list is dropped.
            if (m_thisInstance == null) return;
            m_thisInstance.m_apps = apps ?? new List<AppInfo>();
            m_thisInstance.Generate();
        }

        public static void _ReorderApps(List<CntrlAppButton> btns)
        {
            // Generate still orders the tiles by AppOrder, so this list's own order does not
            // decide the tile order.
            _GeneratePreview(btns.Select(x => x.AppInfo).ToList());
        }

        public static void _Reset()
        {
            // Null becomes an empty list, so the dashboard is rebuilt with no tiles.
            _GeneratePreview(null);
        }

        public static void _FadeBackground(Size s)
        {
            if (m_thisInstance != null) CntrlAppPreview.Fade(m_thisInstance.Parent, s);
        }

        internal static void _Attach(Control host)
        {
            if (m_thisInstance == null) m_thisInstance = new CntrlDashPreview();
            host.Controls.Add(m_thisInstance);
            m_thisInstance.Location = new Point((host.Width - m_thisInstance.Width) / 2, 0);
        }

        internal static void _Refresh()
        {
            if (m_thisInstance != null) m_thisInstance.Generate();
        }

        public CntrlDashPreview()
        {
            Size = new Size(240, 305);
        }

        private void Generate()
        {
            if (m_dash != null) m_dash.Dispose();

            // With no current suite, a default SuiteInfo supplies the page size, images and back
            // colour.
            SuiteInfo si = Manager.CurrentSuiteInfo ?? new SuiteInfo();
            var tiles = new List<IAppTile>();
            foreach (AppInfo app in m_apps.OrderBy(x => x.AppOrder))
            {
                // Uplink apps get their own tile type, which the preview always marks as licensed.
                CntrlAppButton btn = app.isDCUplink() ? new AppButtonDCUplink { Licensed = true } : new CntrlAppButton();
                btn.AppInfo = app;
                // tiles.Count before Add numbers the tiles 0, 1, 2 and so on, in AppOrder order.
                btn.Init(app.FriendlyName, app.RGBSecond, app.RGBMain, app.AppName, tiles.Count);
                tiles.Add(btn);
            }

            m_dash = new CntrlDashboard2();
            m_dash.SettingsName = "Settings";
            m_dash.SetupDashboardUI(tiles, si.AppsPerPage, StoragePath(si.SettingsImage), StoragePath(si.LogoImage), si.BackColor);
            Controls.Add(m_dash);
        }

        internal static string StoragePath(string name)
        {
            // A null or empty name gives "" rather than the bare storage folder.
            return string.IsNullOrEmpty(name) ? "" : Path.Combine(Const.APP_STORAGE_DIR, name);
        }
    }
}

using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Console.Model;

namespace Console.Core
{
    /// <summary>
    /// The tray icon. Started with /hide (as the auto-started listener is), the window stays
    /// hidden and only the tray icon shows; a double click on the icon opens the window.
    /// </summary>
    internal static class NotifyIconHelp
    {
        public const string HIDE_ARG = "/hide";
        private static NotifyIcon _icon;

        public static bool HideStart { get; private set; }

        public static void InitNotifyIcon(Icon icon, string[] args)
        {
            HideStart = args != null && args.Any(a => string.Equals(a, HIDE_ARG, StringComparison.OrdinalIgnoreCase));
            _icon = new NotifyIcon { Icon = icon, Text = Const.FRIENDLY_NAME };
            _icon.DoubleClick += (s, e) =>
            {
                DC.Instance.Show();
                DC.Instance.WindowState = FormWindowState.Normal;
                DC.Instance.Activate();
            };
            Application.ApplicationExit += (s, e) => _icon.Dispose();
        }

        public static bool Exists()
        {
            return _icon != null;
        }

        public static void Show()
        {
            _icon.Visible = true;
        }

        /// <summary>
        /// Hides the window; the program goes on running behind the tray icon.
        /// </summary>
        public static void MinimizeToIcon()
        {
            Show();
            DC.Instance.Hide();
        }
    }
}

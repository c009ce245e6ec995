using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Console.Common.Dashboard;
using Console.Common.DashUI;
using Console.Model;

namespace Console.Core.Apps.SubControls
{
    /// <summary>
    /// The current app as the device shows it: a VALBERIOApp screen set up by ControlLogic from a
    /// copy of Manager.CurrentAppInfo. One instance moves between the views that show it.
    /// </summary>
    internal class CntrlAppPreview : UserControl
    {
        private static CntrlAppPreview m_thisInstance;
        private VALBERIOApp m_view;
        private ControlLogic m_logic;

        public static void _GeneratePreview()
        {
            if (m_thisInstance != null) m_thisInstance.Generate();
        }

        public static void _Reset()
        {
            if (m_thisInstance != null) m_thisInstance.Clear();
        }

        public static void _FadeBackground(Size s)
        {
            if (m_thisInstance != null) Fade(m_thisInstance.Parent, s);
        }

        /// <summary>
        /// Moves the preview into the host panel of the view being shown.
        /// </summary>
        internal static void _Attach(Control host)
        {
            if (m_thisInstance == null) m_thisInstance = new CntrlAppPreview();
            if (m_thisInstance.Parent != host)
            {
                host.Controls.Add(m_thisInstance);
                m_thisInstance.Location = new Point((host.Width - m_thisInstance.Width) / 2, 0);
                m_thisInstance.Generate();
            }
        }

        /// <summary>
        /// The host fades from white at the top to light grey at the height of the form.
        /// </summary>
        internal static void Fade(Control host, Size s)
        {
            if (host == null || host.Width == 0 || s.Height == 0) return;
            var bmp = new Bitmap(host.Width, s.Height);
            using (var g = Graphics.FromImage(bmp))
            using (var b = new LinearGradientBrush(new Rectangle(0, 0, bmp.Width, bmp.Height), Color.White, Color.Gainsboro, 90f))
                g.FillRectangle(b, 0, 0, bmp.Width, bmp.Height);
            var old = host.BackgroundImage;
            host.BackgroundImage = bmp;
            if (old != null) old.Dispose();
        }

        public CntrlAppPreview()
        {
            Size = new Size(240, 305);
            BackColor = Color.Black;
        }

        private void Clear()
        {
            if (m_logic != null) m_logic.Dispose();
            if (m_view != null) m_view.Dispose();
            m_logic = null;
            m_view = null;
        }

        private void Generate()
        {
            Clear();
            AppInfo app = Manager.CurrentAppInfo;
            if (app == null) return;

            // Building the screen focuses its first field; focus goes back to the editor control.
            Control active = FindForm();
            while (active is ContainerControl && ((ContainerControl)active).ActiveControl != null)
                active = ((ContainerControl)active).ActiveControl;

            app = app.DeepCopy();
            m_view = new VALBERIOApp();
            m_view.CreateNewControls(app);
            m_logic = new ControlLogic { AppInfo = app };
            Controls.Add(m_view);
            m_logic.Start(m_view);

            if (active != null && !(active is Form)) active.Focus();
        }
    }
}

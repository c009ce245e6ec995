/*
 * Lays out app tiles as stacked page panels above a bottom settings strip (pictureBox1) and can
 * show a logo above the tiles. SetupDashboardUI is the entry point: it applies the background
 * colour, loads or reuses the logo, rebuilds the tile pages and then picks the strip image, which
 * depends on whether more than one page was built. Pages are kept in m_panelPages, and
 * m_panelIndex marks the page ShowPanel leaves in front. The strip's Paint handler writes
 * SettingsName over whatever image is set.
 */
namespace Console.Core.DashUI
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;
    using Console.Common.Common;
    using Console.Common.DashUI;
    using Console.Core.Properties;

    public partial class CntrlDashboard2 : AppViewBase, IDashView, IAppView
    {
        #region Public Properties

        public Action SettingsBtnPressed { get; set; }

        /// <summary>
        /// Read by the strip's Paint handler, so a change appears when the strip next repaints.
        /// </summary>
        public string SettingsName { get; set; }

        #endregion Public Properties

        #region Public Constructors

        public CntrlDashboard2()
        {
            InitializeComponent();

            TabStop = false; //// prevent focus

            // Writes the name in 10 point bold at the strip's horizontal middle, 12 pixels above
            // its bottom edge.
            pictureBox1.Paint += (s, p) =>
            {
                GHelper.DrawStringCentered(SettingsName, p.Graphics, 10.0f, FontStyle.Bold, pictureBox1.Width / 2, pictureBox1.Height - 12);
            };
        }

        #endregion Public Constructors

        #region Private Methods

        private void pictureBox1_MouseDown(object sender, MouseEventArgs e)
        {
            // Ignored while Delay.Yes is set; otherwise stores 99 in Delay.Btn.
            if (Delay.Yes) return;
            Delay.Btn = 99u;
        }

        private void pictureBox1_MouseUp(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Sends every page except m_panelIndex to the back. The selected page is not moved, so it
        /// ends up in front of the others.
        /// </summary>
        private void ShowPanel()
        {
            for (int i = 0; i < m_panelPages.Length; i++)
            {
                if (m_panelIndex != i)
                    m_panelPages[i].SendToBack();
            }
        }

        /// <summary>
        /// A missing file leaves any current logo unchanged. An existing PictureBox named pbxLogo
        /// is reused and its old image disposed. Otherwise a 136 by 59 box is created at (51, 8)
        /// and given that name, so later calls find it. On failure the loaded bitmap, if any, is
        /// disposed.
        /// </summary>
        private void LoadLogo(string path)
        {
            if (!File.Exists(path)) return;

            Bitmap img = null;
            try
            {
                img = new Bitmap(path);
                PictureBox c = null;

                foreach (var ctrl in Controls)
                {
                    c = ctrl as PictureBox;

                    if (c != null)
                    {
                        if (c.Name == "pbxLogo")
                        {
                            break;
                        }
                        else
                            c = null;
                    }
                }

                if (c == null)
                {
                    c = new PictureBox();
                    c.Size = new Size(136, 59);
                    c.Location = new Point(51, 8);
                    Controls.Add(c);
                }
                else if (c.Image != null)
                {
                    c.Image.Dispose();
                }

                c.BackColor = BackColor;
                c.Image = img;
                c.Name = "pbxLogo";
            }
            catch
            {
                if (img != null)
                    img.Dispose();
            }
        }

        /// <summary>
        /// A readable file wins. Otherwise multi-page dashboards get the default_bottom resource,
        /// and single-page ones get the Settings resource through the null case of the other
        /// overload.
        /// </summary>
        private void SetSettingsImage(string path, bool multipage)
        {
            if (File.Exists(path))
            {
                SetSettingsImage(new Bitmap(path));
            }
            else if (multipage)
            {
                SetSettingsImage(Resources.default_bottom);
            }
            else
            {
                SetSettingsImage(null);
            }
        }

        /// <summary>
        /// Null selects Resources.Settings, and a value that is not an Image leaves the strip with
        /// no image. The old image is disposed before the new one is assigned.
        /// </summary>
        public void SetSettingsImage(object img)
        {
            if (img == null)
            {
                img = Resources.Settings;
            }

            Image im = img as Image;
            if (pictureBox1.Image != null)
            {
                pictureBox1.Image.Dispose();
            }
            pictureBox1.Image = im;
        }

        private void SetupAppTiles(List<IAppTile> btns, int maxAppsPerPage)
        {
            // Iterates over a copied array because disposing a panel removes it from Controls
            // during the loop. Only Panels are removed, so the logo and the strip stay.
            var oldControls = new Control[Controls.Count];
            Controls.CopyTo(oldControls, 0);
            foreach (var c1 in oldControls)
            {
                var p = c1 as Panel;
                if (p != null)
                {
                    p.Dispose();
                }
            }

            if (btns.Count == 0) return;

            int[] xPos, yPos;
            Size iconSize;
            int font_size;
            // Four per page uses a 2 by 2 grid of 102 by 70 tiles starting at y 80, below the logo
            // area (y 8 to 67). Any other value uses a 3 by 3 grid of 72 by 68 tiles starting at y
            // 3.
            if (maxAppsPerPage == 4)
            {
                xPos = new int[] { 15, 122 };
                yPos = new int[] { 80, 155 };
                iconSize = new Size(102, 70);
                font_size = 12;
            }
            else
            {
                xPos = new int[] { 7, 84, 161 };
                yPos = new int[] { 3, 76, 149 };
                iconSize = new Size(72, 68);
                font_size = 8;
            }

            List<Panel> m_panels = new List<Panel>();
            Panel panel = null;
            int count = 0;
            int last_btn = btns.Count - 1;
            for (int i = 0; i < btns.Count; i++)
            {
                // Each tile must be a CntrlAppButton; otherwise btn is null and the lines that
                // follow throw.
                var btn = btns[i] as CntrlAppButton;

                // A new page starts whenever count is 0. It fills the area above the strip (238 by
                // 235 in the 240 by 305 control), and its Tag holds its page number.
                if (count == 0)
                {
                    panel = new Panel();
                    panel.Location = new Point(1, 1);
                    panel.Size = new Size(Width - 2, Height - pictureBox1.Size.Height - 2);
                    panel.BackColor = BackColor;
                    panel.Tag = m_panels.Count;
                }

                Point pos;
                // count picks the cell in row-major order. With two columns, cases 2 and 3 move to
                // the second row. Counts beyond 8 fall back to the first cell.
                switch (count)
                {
                    case 0:
                        pos = new Point(xPos[0], yPos[0]);
                        break;

                    case 1:
                        pos = new Point(xPos[1], yPos[0]);
                        break;

                    case 2:
                        pos = (xPos.Length == 3) ? new Point(xPos[2], yPos[0]) : new Point(xPos[0], yPos[1]);
                        break;

                    case 3:
                        pos = (xPos.Length == 3) ? new Point(xPos[0], yPos[1]) : new Point(xPos[1], yPos[1]);
                        break;

                    case 4:
                        pos = new Point(xPos[1], yPos[1]);
                        break;

                    case 5:
                        pos = new Point(xPos[2], yPos[1]);
                        break;

                    case 6:
                        pos = new Point(xPos[0], yPos[2]);
                        break;

                    case 7:
                        pos = new Point(xPos[1], yPos[2]);
                        break;

                    case 8:
                        pos = new Point(xPos[2], yPos[2]);
                        break;

                    default:
                        pos = new Point(xPos[0], yPos[0]);
                        break;
                }

                btn.FontSize = font_size;
                btn.Size = iconSize;
                // Size and FontSize are set before ReInit because the cached image is drawn at
                // that size.
                btn.ReInit();
                btn.Location = pos;
                panel.Controls.Add(btn);
                count++;

                // A page is closed when it is full or after the last tile, so 11 tiles at nine per
                // page give pages of 9 and 2.
                if (count == maxAppsPerPage || last_btn == i)
                {
                    m_panels.Add(panel);
                    Controls.Add(panel);
                    count = 0;
                }
            }

            m_panelIndex = 0;
            m_panelPages = m_panels.ToArray();
        }

        public void SetupDashboardUI(List<IAppTile> btns, int maxAppsPerPage, string settingsImagePath, string logoImagePath, Color backColor)
        {
            BackColor = backColor;
            pictureBox1.BackColor = backColor;

            LoadLogo(logoImagePath);
            SetupAppTiles(btns, maxAppsPerPage);
            // Must follow SetupAppTiles, since the page count it builds decides the strip image.
            var multipage = btns.Count > 0 && m_panelPages != null && m_panelPages.Length > 1;
            SetSettingsImage(settingsImagePath, multipage);
        }
        #endregion Private Methods

        #region Protected Methods

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion Protected Methods

        #region Private Fields

        private IContainer components = null;
        /// <summary>
        /// Page panels in the order they were built; m_panelIndex is reset to 0 on every rebuild.
        /// </summary>
        private Panel[] m_panelPages;
        private int m_panelIndex;

        #endregion Private Fields
    }
}

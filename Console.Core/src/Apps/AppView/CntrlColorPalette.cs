/*
 * Lets the user view and change the current app's primary, selection and secondary colors through
 * one shared ColorDialog. Static methods forward to the most recently constructed instance, if
 * there is one. SetColors copies the colors from Manager.CurrentAppInfo onto the swatch buttons
 * and shows the control, and _Reset hides it. Each click handler opens the dialog seeded with that
 * swatch's color, writes the result into the AppInfo and asks CntrlAppPreview to regenerate the
 * preview.
 */
using Console.Core.Apps.SubControls;
using Console.Model;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Console.Core.Apps.AppView
{
    partial class CntrlColorPalette : UserControl
    {
        #region private members

        /// <summary>
        /// Replaced by every constructor call, with no check for an earlier instance, so the static
        /// methods act on the last palette built.
        /// </summary>
        private static CntrlColorPalette m_thisInstance = null;

        #endregion private members

        #region Public Members

        /// <summary>
        /// Shows the colors of the current app.
        /// </summary>
        public static void _SetColors()
        {
            if (m_thisInstance != null)
            {
                m_thisInstance.SetColors();
            }
        }

        /// <summary>
        /// Only hides the control. The next SetColors call that finds a current app makes it
        /// visible again.
        /// </summary>
        public static void _Reset()
        {
            if (m_thisInstance != null)
            {
                m_thisInstance.Visible = false;
            }
        }

        #endregion Public Members

        #region constructor

        public CntrlColorPalette()
        {
            this.InitializeComponent();
            m_thisInstance = this;
        }

        #endregion constructor

        #region methods

        private void SetColors()
        {
            AppInfo info = Manager.CurrentAppInfo;

            // With no current app, the palette keeps its previous colors and visibility.
            if (info == null)
            {
                return;
            }

            // Assigning Checked raises CheckedChanged when the value changes. Switching it off
            // there copies RGBMain into RGBSecond, which happens before the swatches are painted
            // below.
            this.cbx_UseSecondary.Checked = info.UseRGBSecond;

            this.btn_Primary.BackColor = info.RGBMain;
            this.btn_Selection.BackColor = info.RGBSelect;
            this.btn_Secondary.BackColor = info.RGBSecond;

            this.Visible = true;
        }

        #region event handlers

        private void btn_Primary_Click(object sender, EventArgs e)
        {
            AppInfo info = Manager.CurrentAppInfo;

            if (info == null)
            {
                return;
            }

            this.Do(this.btn_Primary);

            // Picking a primary color also resets the secondary to it, whether or not the
            // secondary is in use.
            info.RGBMain = this.colorDialog1.Color;
            info.RGBSecond = this.colorDialog1.Color;
            btn_Secondary.BackColor = this.colorDialog1.Color;
            CntrlAppPreview._GeneratePreview();
        }

        private void btn_Selection_Click(object sender, EventArgs e)
        {
            if (Manager.CurrentAppInfo == null)
            {
                return;
            }

            this.Do(this.btn_Selection);
            Manager.CurrentAppInfo.RGBSelect = this.colorDialog1.Color;
            CntrlAppPreview._GeneratePreview();
        }

        private void btn_Secondary_Click(object sender, EventArgs e)
        {
            AppInfo info = Manager.CurrentAppInfo;

            if (info == null)
            {
                return;
            }

            this.Do(this.btn_Secondary);

            info.RGBSecond = this.colorDialog1.Color;
            // Choosing a secondary color turns its use on in both the model and the checkbox.
            info.UseRGBSecond = true;
            this.cbx_UseSecondary.Checked = true;

            CntrlAppPreview._GeneratePreview();
        }

        /// <summary>
        /// Seeds the modal dialog with the swatch's color and paints the swatch with the dialog's
        /// color once it closes. Callers then read colorDialog1.Color for the value to store.
        /// </summary>
        private void Do(Button btn)
        {
            this.colorDialog1.Color = btn.BackColor;
            this.colorDialog1.ShowDialog();
            btn.BackColor = this.colorDialog1.Color;
        }

        private void cbx_UseSecondary_CheckedChanged(object sender, EventArgs e)
        {
            AppInfo info = Manager.CurrentAppInfo;

            if (info == null)
            {
                return;
            }

            if (this.cbx_UseSecondary.Checked)
            {
                info.UseRGBSecond = true;
            }
            else
            {
                // Turning the secondary off makes it follow the primary in both the model and the
                // swatch.
                info.UseRGBSecond = false;
                info.RGBSecond = info.RGBMain;
                btn_Secondary.BackColor = this.btn_Primary.BackColor;
            }
        }

        #endregion event handlers

        #endregion methods
    }
}

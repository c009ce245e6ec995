using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Console.Common;
using Console.Model;

namespace Console.Core
{
    /// <summary>
    /// Asks the user to register the product on the registration page. "Do not ask again" sets
    /// NoAskRegister, which keeps the dialog from showing at later starts.
    /// </summary>
    internal class FrmRegistration : Form
    {
        private readonly CheckBox _noAsk;

        public FrmRegistration(string url)
        {
            Text = "Register " + Const.FRIENDLY_NAME;
            ClientSize = new Size(440, 150);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;

            var text = new Label { Text = "Please register your copy of " + Const.FRIENDLY_NAME + " at:", Bounds = new Rectangle(12, 12, 416, 20) };
            var link = new LinkLabel { Text = url, Bounds = new Rectangle(12, 36, 416, 36) };
            // The link and the Register button open the same page, and neither one closes the
            // dialog.
            link.LinkClicked += (s, e) => OpenPage(url);
            _noAsk = new CheckBox { Text = "Do not ask again", Bounds = new Rectangle(12, 80, 200, 24) };
            var register = new Button { Text = "Register", Bounds = new Rectangle(262, 112, 80, 26) };
            register.Click += (s, e) => OpenPage(url);
            // Later closes the dialog with Cancel. Escape does the same through CancelButton.
            var later = new Button { Text = "Later", Bounds = new Rectangle(348, 112, 80, 26), DialogResult = DialogResult.Cancel };
            CancelButton = later;
            Controls.AddRange(new Control[] { text, link, _noAsk, register, later });
        }

        private static void OpenPage(string url)
        {
            try
            {
                Process.Start(url);
            }
            catch (Exception ex)
            {
                // A failed launch is shown as a warning instead of being thrown, so the dialog
                // stays open.
                VALBERIOMsgBox.ShowWarning("Could not open the registration page: " + ex.Message);
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // This runs however the dialog closes, including the title bar's close button. Only a
            // checked box writes the setting, so unchecking it never clears an earlier true.
            if (_noAsk.Checked)
                DC.Cfg.SetValue(DCBaseConfig.NoAskRegister, true);
            base.OnFormClosed(e);
        }
    }
}

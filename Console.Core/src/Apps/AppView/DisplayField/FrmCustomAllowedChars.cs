using System.Drawing;
using System.Windows.Forms;

namespace Console.Core.Apps.Messaging
{
    /// <summary>
    /// Asks for a custom allowed-characters format: '#' stands for a digit, every other character
    /// must be typed as it is (e.g. "AB-####").
    /// </summary>
    internal class FrmCustomAllowedChars : Form
    {
        private readonly TextBox tbxFormat = new TextBox();

        public string Val { get { return tbxFormat.Text.Trim(); } }

        public FrmCustomAllowedChars(string val)
        {
            Text = "Custom Allowable Characters";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(320, 110);

            Controls.Add(new Label { Text = "Format ('#' = any digit):", Location = new Point(12, 12), AutoSize = true });
            tbxFormat.Location = new Point(12, 35);
            tbxFormat.Width = 296;
            tbxFormat.Text = val ?? "";
            Controls.Add(tbxFormat);

            var ok = new Button { Text = "OK", Location = new Point(152, 72), DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "Cancel", Location = new Point(233, 72), DialogResult = DialogResult.Cancel };
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;

            // The XML keeps a single digit as a plain character type, so a format needs more.
            FormClosing += (s, e) =>
            {
                if (DialogResult == DialogResult.OK && (Val.Length == 0 || (Val.Length == 1 && char.IsDigit(Val[0]))))
                {
                    Console.Common.VALBERIOMsgBox.ShowWarning("Enter a format of '#' and fixed characters.", Text, false);
                    e.Cancel = true;
                }
            };
        }
    }
}

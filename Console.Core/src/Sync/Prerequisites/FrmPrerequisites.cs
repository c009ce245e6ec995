using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Console.Model;

namespace Console.Core.Sync.Prerequisites
{
    /// <summary>
    /// USB sync with Windows CE devices goes through rapi.dll, which ActiveSync (Windows XP) or
    /// Windows Mobile Device Center (later Windows) puts in the system folder. Without it this
    /// window says what to install, and the program does not start.
    /// </summary>
    internal class FrmPrerequisites : Form
    {
        public static bool ActiveSyncDependencyPassed()
        {
            if (File.Exists(Path.Combine(Environment.SystemDirectory, "rapi.dll")))
                return true;
            using (var frm = new FrmPrerequisites())
                frm.ShowDialog();
            return false;
        }

        private FrmPrerequisites()
        {
            Text = Const.FRIENDLY_NAME + " - Prerequisites";
            ClientSize = new Size(420, 130);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            var text = new Label
            {
                Text = Const.FRIENDLY_NAME + " needs Microsoft ActiveSync (Windows XP) or Windows Mobile Device Center (Windows Vista and later) " +
                       "to connect to devices. Install it, then start " + Const.FRIENDLY_NAME + " again.",
                Bounds = new Rectangle(12, 12, 396, 70)
            };
            var ok = new Button { Text = "OK", Bounds = new Rectangle(328, 94, 80, 26), DialogResult = DialogResult.OK };
            AcceptButton = ok;
            Controls.AddRange(new Control[] { text, ok });
        }
    }
}

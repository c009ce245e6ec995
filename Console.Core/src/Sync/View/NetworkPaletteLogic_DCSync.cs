/*
 * The sync variant hides the override-path checkbox and shows the current auto-start state from
 * AutoStartHelp. When the box is toggled, it runs the SyncAdmin executable with AutoStartON or
 * AutoStartOFF. Whenever the code itself changes Checked, it detaches its handler first, so the
 * reverting assignment does not start another run.
 */
using System.Windows.Forms;
using Console.Core.Sync.Tools;
using Console.Model;
using System;
using System.Diagnostics;
using System.IO;
using Console.MessageForm;

namespace Console.Core.Sync.View
{
    class NetworkPaletteLogic_DCSync : NetworkPaletteLogic
    {
        public override void Construct(CheckBox cbx_OverridePath, CheckBox cbx_AutoStartServer)
        {
            cbx_OverridePath.Visible = false;

            BugReport.LastCode = 400;

            cbx_AutoStartServer.Checked = new AutoStartHelp().IsEnabled;

            BugReport.LastCode = 401;

            cbx_AutoStartServer.CheckedChanged += cbx_AutoStartServer_CheckedChanged;

            BugReport.LastCode = 402;
        }

        void cbx_AutoStartServer_CheckedChanged(object sender, EventArgs e)
        {
            var cbx = sender as CheckBox;
            if (cbx == null)
            { return; }

            var toAutoStart = cbx.Checked;
            // Turning auto-start on requires the server test to pass; otherwise the box is quietly
            // unchecked and nothing is run.
            if (toAutoStart
                && !CntrlNetworkPalette._TestServer())
            {
                cbx.CheckedChanged -= cbx_AutoStartServer_CheckedChanged;
                cbx.Checked = false;
                cbx.CheckedChanged += cbx_AutoStartServer_CheckedChanged;
                return;
            }

            bool failed = false;
            try
            {
                var exePath = Path.Combine(Const.PC_EXE_DIR, RootConst.ACRONYM + "SyncAdmin.exe");
                var args = toAutoStart ? "AutoStartON" : "AutoStartOFF";
                using (var process = Process.Start(exePath, args))
                {
                    // Waits at most 60 seconds, and the exit code is not checked, so only
                    // exceptions count as failure.
                    process.WaitForExit(60000);
                    
                    process.Close();
                }

            }
            catch (NullReferenceException ex)
            {
                // Process.Start can return null, and the following WaitForExit call then throws;
                // that case is reported as missing sync utilities.
                MessageForm.MessageForm.ShowError(ex, "Set Autostart Error"
                    , string.Format("Missing {0} Sync utilities. Please repair or reinstall.", RootConst.ACRONYM));
                failed = true;
            }
            catch (Exception ex)
            {
                MessageForm.MessageForm.ShowError(ex, caption: "Set Autostart Error");
                failed = true;
            }

            if (!failed)
            {
                return;
            }

            // note: need to revert back
            cbx.CheckedChanged -= cbx_AutoStartServer_CheckedChanged;
            // After a failure the box is restored to its state before the click.
            cbx.Checked = !toAutoStart;
            cbx.CheckedChanged += cbx_AutoStartServer_CheckedChanged;

        }
    }
}

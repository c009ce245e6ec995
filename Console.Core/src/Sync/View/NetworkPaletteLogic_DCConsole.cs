/*
 * The console variant ties the override-path checkbox to the "NetFetchOverridePredefinedSavePath"
 * setting and hides the auto-start checkbox.
 */
using System.Windows.Forms;
using Console.Core.Sync.Tools;
using Console.Model;
using System;
using Console.Core.Sync.SubControls;

namespace Console.Core.Sync.View
{
    class NetworkPaletteLogic_DCConsole : NetworkPaletteLogic
    {
        public override void Construct(CheckBox cbx_OverridePath, CheckBox cbx_AutoStartServer)
        {
            // Loaded before subscribing, so setting Checked here does not trigger a save.
            cbx_OverridePath.Checked = DC.Cfg.GetBoolValue("NetFetchOverridePredefinedSavePath");
            cbx_OverridePath.CheckedChanged += cbx_OverridePath_CheckedChanged;

            cbx_AutoStartServer.Visible = false;
        }

        void cbx_OverridePath_CheckedChanged(object sender, EventArgs e)
        {
            var cbx = sender as CheckBox;
            if (cbx != null)
            {
                DC.Cfg.SetValue("NetFetchOverridePredefinedSavePath", cbx.Checked);
            }
        }
    }
}

/*
 * The console variant ties the override-path checkbox to the "FetchOverridePredefinedSavePath"
 * setting, loading it on Construct and saving it on every change. It shows the save-folder text
 * box only when Init receives true.
 */
using System.Windows.Forms;
using Console.Core.Sync.Tools;
using Console.Model;
using System;
using Console.Core.Sync.SubControls;

namespace Console.Core.Sync.View
{
    class FetchPaletteLogic_DCConsole : FetchPaletteLogic
    {
        public override void Construct(CheckBox cbxOverridePath)
        {
            // The value is loaded before the handler is attached, so the initial assignment is not
            // written back.
            cbxOverridePath.Checked = DC.Cfg.GetBoolValue("FetchOverridePredefinedSavePath");
            cbxOverridePath.CheckedChanged += cbxOverridePath_CheckedChanged;
        }

        void cbxOverridePath_CheckedChanged(object sender, EventArgs e)
        {
            var cbx = sender as CheckBox;
            if (cbx != null)
            {
                DC.Cfg.SetValue("FetchOverridePredefinedSavePath", cbx.Checked);
            }
        }

        public override void Init(bool init, TextBox tbxSaveFolderPath)
        {
            tbxSaveFolderPath.Visible = init;
        }
    }
}

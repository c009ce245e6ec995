/*
 * Picks the fetch palette's behaviour object: the console variant when VARIATION2 equals
 * "Console", otherwise the sync variant. The base behaviour hides the override-path checkbox and
 * does nothing in Init.
 */
using System;
using System.Windows.Forms;
using Console.Core.Sync.Tools;
using Console.Core.Sync.SubControls;

namespace Console.Core.Sync.View
{
    abstract class FetchPaletteLogic
    {
        public static FetchPaletteLogic GetInstance()
        {
            if (Console.Model.Const.VARIATION2 == "Console")
            {
                return new FetchPaletteLogic_DCConsole();
            }
            
            return new FetchPaletteLogic_DCSync();
        }

        public virtual void Construct(CheckBox cbxOverridePath)
        {
            cbxOverridePath.Visible = false;
        }

        public virtual void Init(bool init, TextBox tbxSaveFolderPath)
        {
            
        }
    }
}

/*
 * Chooses console or sync network-palette behaviour by VARIATION2; each subclass must configure
 * the override-path and auto-start checkboxes in Construct.
 */
using System;
using System.Windows.Forms;
using Console.Core.Sync.Tools;
using Console.Core.Sync.SubControls;

namespace Console.Core.Sync.View
{
    abstract class NetworkPaletteLogic
    {
        public abstract void Construct(CheckBox cbx_OverridePath, CheckBox cbx_AutoStartServer);

        public static NetworkPaletteLogic GetInstance()
        {
            if (Console.Model.Const.VARIATION2 == "Console")
            {
                return new NetworkPaletteLogic_DCConsole();
            }
            
            return new NetworkPaletteLogic_DCSync();
        }
    }
}

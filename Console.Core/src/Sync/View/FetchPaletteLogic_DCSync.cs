/*
 * The sync variant keeps the base behaviour: a hidden override-path checkbox and no Init action.
 */
using System.Windows.Forms;
using Console.Core.Sync.Tools;
using Console.Model;
using System;
using Console.Core.Sync.SubControls;

namespace Console.Core.Sync.View
{
    class FetchPaletteLogic_DCSync : FetchPaletteLogic
    {

    }
}

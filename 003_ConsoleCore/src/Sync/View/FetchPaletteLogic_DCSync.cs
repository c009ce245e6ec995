using System.Windows.Forms;
using Console.Core.Sync.Tools;
using Console.Model;
using System;
using Console.Controls.Controls.View;
using Console.Core.FileImporting;
using Console.Core.Sync.SubControls;
using Console.Core.Sync.Schedule;

namespace Console.Core.Sync.View
{
    /// <summary>
    /// Uses the base behaviour: the override checkbox is hidden and Init does nothing.
    /// </summary>
    class FetchPaletteLogic_DCSync : FetchPaletteLogic
    {

    }
}

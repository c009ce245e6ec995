/*
 * An application tile with a settable Licensed flag.
 */
using System;

namespace Console.Common.DashUI
{
    public interface IDCUplinkTile : IAppTile
    {
        bool Licensed { get; set; }
    }
}

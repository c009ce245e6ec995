/*
 * A dashboard tile, set up by Init with names, two colors and an index, that raises AppClicked
 * with an int.
 */
using System;
using System.Drawing;
using Console.Common.Common;

namespace Console.Common.DashUI
{
    public interface IAppTile: IControl, IDisposable
    {
        event Action<int> AppClicked;

        void Init(string friendlyName, Color rgbSecond, Color rgbMain, string appName, int appIndex); 
    }
}

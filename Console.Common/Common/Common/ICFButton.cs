/*
 * A button contract that adds a selection color to IControl.
 */
using System;
using System.Drawing;

namespace Console.Common.Common
{
    public interface ICFButton : IControl, IDisposable
    {
        Color SelectColor { get; set; }
    }
}

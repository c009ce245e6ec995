/*
 * A checkable control that carries a capture value string.
 */
using System;

namespace Console.Common.DashUI
{
    public interface IRadioButtonPlus : Console.Common.Common.IControl
    {
        string CaptureValue { get; set; }
        bool Checked { get; set; }
    }
}

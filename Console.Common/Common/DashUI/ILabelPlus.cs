/*
 * A focusable capture field with a settable default value.
 */
using System;

namespace Console.Common.DashUI
{
    public interface ILabelPlus : IFocusField
    {
        string DefaultValue { get; set; }
    }
}

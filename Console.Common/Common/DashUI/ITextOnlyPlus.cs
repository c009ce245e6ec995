using System;

namespace Console.Common.DashUI
{
    /// <summary>
    /// Text-only display field.
    /// </summary>
    public interface ITextOnlyPlus : IFocusField
    {
    }
}

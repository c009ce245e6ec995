using Console.Common.Common;

namespace Console.Common.DashUI
{
    /// <summary>
    /// One page of fields; its Tag holds the page index.
    /// </summary>
    public interface IPanelEx : IControl
    {
    }
}

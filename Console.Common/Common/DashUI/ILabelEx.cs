using Console.Common.Common;

namespace Console.Common.DashUI
{
    /// <summary>
    /// Plain caption label of a capture screen.
    /// </summary>
    public interface ILabelEx : IControl
    {
    }
}

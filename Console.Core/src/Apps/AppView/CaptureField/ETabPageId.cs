namespace Console.Core.Apps.AppView.CaptureField
{
    /// <summary>
    /// The value is the space between the tab labels of a view.
    /// </summary>
    internal enum ETabPageId
    {
        View_App = 6,
    }
}

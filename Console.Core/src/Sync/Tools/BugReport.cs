using System;

namespace Console.Core.Sync.Tools
{
    /// <summary>
    /// Reports an error nothing else caught. LastCode marks how far a start-up step got, so the
    /// report tells where it stopped.
    /// </summary>
    internal static class BugReport
    {
        public static int LastCode;
        public static bool DotNetOk = true;

        public static void ShowException(Exception ex)
        {
            MessageForm.MessageForm.ShowError(ex, "Error Report", "Code " + LastCode + ": " + ex.Message, false);
        }
    }
}

/*
 * Builds date column titles, adding a GMT marker unless dates are shown in local time.
 */
namespace EvneNo.Console
{
    public static class UIHelper
    {
        public static string AddGmtToDateColumnTitle (bool displayLocal, string title)
        {
            if (displayLocal)
                return title;
            return AddGmtToDateColumnTitle(title);
        }

        /// <summary>
        /// For example, "Created" becomes "Created (GMT)".
        /// </summary>
        public static string AddGmtToDateColumnTitle (string title)
        {
            return title + " (GMT)";
        }
    }
}

using Console.Common;
using Console.Core.Apps;
using Console.Core.Apps.AppView;
using Console.Core.Apps.AppView.CaptureField;

namespace Console.Core.Admin
{
    /// <summary>
    /// The ADMIN view: suite-wide settings, sharing the apps palette and the left app list.
    /// </summary>
    class MainAdminView : CntrlTabHandler
    {
        public override bool UseLeftPanel
        {
            get { return true; }
        }

        public MainAdminView() : base("ADMIN", (int)ETabPageId.View_App)
        {
            Add(new CntrlAdminView(CntrlAppPalette2._GetInstance()));
        }

        /// <summary>
        /// Unsaved suite settings are saved or dropped before another view is shown.
        /// </summary>
        public override bool OkToLeaveTab()
        {
            if (!Manager.SuiteIsNotModified())
            {
                return false;
            }
            Manager.ReloadSuiteInfo();
            return true;
        }
    }
}

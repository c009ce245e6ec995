using System.Drawing;

namespace VALBERIO.Sync
{
    /// <summary>
    /// A partner's branding of the sync program: a subclass in the launcher exe replaces the
    /// built-in icon, logos, registration URL and status bar, and turns features on or off. A null
    /// image or URL keeps the built-in one.
    /// </summary>
    public abstract class ThirdPartyConfig
    {
        public virtual Icon GetNotifyIcon() { return null; }
        public virtual bool SupportUpdateCheck() { return false; }
        public virtual bool SupportDCUplink() { return true; }
        public virtual Image GetLogo() { return null; }
        public virtual Image GetAboutLogo() { return null; }
        public virtual string GetRegistrationUrl() { return null; }
        public virtual Image GetAppStatusBar() { return null; }
    }
}

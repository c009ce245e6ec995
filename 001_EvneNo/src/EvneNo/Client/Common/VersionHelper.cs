using System;

namespace EvneNo.Client.Common
{
    public static class VersionHelper
    {
        /// <summary>The version of this library, with or without its revision part.</summary>
        public static Version GetCurrentVersion(bool withRevision)
        {
            var version = typeof(VersionHelper).Assembly.GetName().Version;
            return withRevision ? version : new Version(version.Major, version.Minor, Math.Max(version.Build, 0));
        }
    }
}

using System;

namespace EvneNo.Client.Common
{
    public static class VersionHelper
    {
        /// <summary>The version as one number, 16 bits a part: major, minor, build, revision.</summary>
        public static long ToLong(Version version) => ((long)version.Major << 48) | ((long)Math.Max(version.Minor, 0) << 32) | ((long)Math.Max(version.Build, 0) << 16) | (long)Math.Max(version.Revision, 0);

        /// <summary>A new version of stored data (policies, lists, tasks): the current date and time (UTC ticks).</summary>
        public static long GetNewVersion() => DateTime.UtcNow.Ticks;

        /// <summary>The version without its revision part.</summary>
        public static Version StripRevision(Version version) => new Version(version.Major, version.Minor, Math.Max(version.Build, 0));

        /// <summary>The version of this library, with or without its revision part.</summary>
        public static Version GetCurrentVersion(bool withRevision)
        {
            var version = typeof(VersionHelper).Assembly.GetName().Version;
            return withRevision ? version : new Version(version.Major, version.Minor, Math.Max(version.Build, 0));
        }
    }
}

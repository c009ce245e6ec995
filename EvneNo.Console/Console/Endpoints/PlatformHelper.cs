using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using EvneNo.ClientSettings.Core;

namespace EvneNo.Console.Endpoints
{
	public static class PlatformHelper
	{
		public static Platform? ClientPlatformToServer(string platformInfo)
		{
		    if (string.IsNullOrEmpty(platformInfo))
			    return null;

			// try to convert from our enums
			var platform = EnumUtility.TryParse<Platform>(platformInfo);
			if (platform != null)
				return platform.Value;
            // String available in client contains marketing name, we can not get a value of this string by .Parse or .TryParse
			// now we can get it only by this workaround

			platformInfo = platformInfo.ToLower();

			// Fallback for marketing names: order matters, so text with both "win" and "mac" maps
			// to Windows.
			if (platformInfo.Contains("win"))
				return Platform.Windows;
			
			if (platformInfo.Contains("mac"))
				return Platform.MacOsX;

			if (platformInfo.Contains("linux"))
				return Platform.EndpointLinux;

			return null;
		}

		public static ReadOnlyCollection<Platform> GenericPlatforms { get; } = new List<Platform>()
		{
			Platform.Windows ,
			Platform.MacOsX,
			Platform.EndpointLinux
		}.AsReadOnly();

		public static string PlatformsListToString(List<SettingPlatform> platforms)
		{
			// An empty platform list means every generic platform.
			var p = !platforms.IsEmpty() ? platforms.Select(s => s.Type) : GenericPlatforms;

			return p.Select(p1 => p1.GetNameFromValue()).Join(", ");
		}

		public static bool IsAllPlatforms(List<SettingPlatform> platforms)
		{
			if (platforms.IsEmpty())
				return true;

			var source = platforms.Select(p => p.Type).ToList();

			// True when all three generic platforms are present; extra platforms do not change the
			// result.
			return GenericPlatforms.All(source.Contains);
		}
	}
}

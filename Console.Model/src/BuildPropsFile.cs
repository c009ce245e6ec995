/*
 * Describes downloadable builds for JSON: a format version plus one entry per build channel, each
 * with a type code, a version string and a download URL. CreateMostRecent returns a populated
 * instance stamped with THIS_VERSION, holding one release entry and one beta entry.
 */
using System;
using Newtonsoft.Json;

namespace Console.Model {
	public class BuildPropsFile {
		[JsonProperty("FormatVersion")]
		public int Version { get; set; }
		[JsonProperty("Builds")]
		public BuildProps[] Builds { get; set; }

		public const int THIS_VERSION = 1;

		public static BuildPropsFile CreateMostRecent() {
            var res = new BuildPropsFile();
            res.Version = THIS_VERSION;
            res.Builds = new BuildProps[] {
                new BuildProps() {
                    Type = BuildProps.DC_CONSOLE_RELEASE,
                    Version = "3.10",
                    Url = "https://update.example/downloads/dcconsole/DCConsole_v3-10.msi"
                },
                new BuildProps() {
                    Type = BuildProps.DC_CONSOLE_BETA,
                    Version = "3.28",                    
                    Url = "https://update.example/downloads/dcconsole/DCConsole_v3-28_beta.msi"
                } };

            return res;
		}
	}

	public class BuildProps {
		/// <summary>
		/// Values for BuildProps.Type. Type is a plain int, so other numbers are not rejected.
		/// </summary>
		public const int DC_CONSOLE_RELEASE = 1;
		public const int DC_CONSOLE_BETA = 2;

		[JsonProperty("Type")]
		public int Type { get; set; }
		[JsonProperty("Version")]
		public string Version { get; set; }
		[JsonProperty("Url")]
		public string Url { get; set; }
	}
}

namespace EvneNo.Console.Config
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.Drawing;
	using System.Linq;
	using EvneNo.Config;
	using Console.Endpoints;

	[SuppressMessage("Microsoft.Design", "CA1053:StaticHolderTypesShouldNotHaveConstructors", Justification = "SL side only.")]
	[SuppressMessage("Microsoft.Design", "CA1052:StaticHolderTypesShouldBeSealed", Justification = "SL side only.")]
	public class ResultsSettings : SettingsSection
	{
		/// <summary>
		/// Default color is provided for cases when user has custom colors
		/// set up from the Console only, without any theme.
		/// </summary>
		public const int FallbackColorId = -1;

		/// <summary>
		/// Builds a new dictionary each call, so callers can change their copy without touching the
		/// defaults or other users.
		/// </summary>
		public static Dictionary<int, int> GetDefaultColors()
		{
			// Masking with 0xffffff drops the alpha byte and keeps 24-bit RGB, e.g. opaque black
			// becomes 0.
			Func<Color, int> encode = color => color.ToArgb() & 0xffffff; // To RGB.

			// Fallback mapping is required because it's not possible to use
			// null as a dictionary key, whereas color might not be defined/chosen.
			var fallbackMapping = new Dictionary<MatchActions, int>
			{
				// Fallback.
				{ (MatchActions)FallbackColorId, encode(Color.Black) },

				{ MatchActions.None, encode(Color.Red) },
				{ MatchActions.GloballyIgnored, encode(Color.DarkGray) },
				{ MatchActions.Ignore, encode(Color.DarkGray) },
				{ MatchActions.Quarantine, encode(Color.Orange) },
				{ MatchActions.Recycle, encode(Color.Brown) },
				{ MatchActions.Scrub, encode(Color.Green) },
				{ MatchActions.Secure, encode(Color.Green) },
				{ MatchActions.Shred, encode(Color.Green) },
				{ MatchActions.NotExisting, 0xa5a5a5 },
			};

			// Keys become plain ints so the setting can be stored without the enum type, including
			// the -1 fallback.
			return new Dictionary<int, int>(fallbackMapping.ToDictionary(p => (int)p.Key, p => p.Value));
		}

		public ResultsSettings(ISectionsAggregate aggregate)
			: base(aggregate, false)
		{
			this.UseFirstResultTime = new SettingValue<bool>(true);
			// Colours start from the built-in defaults, each section with its own dictionary.
			this.Colors = new ClassSettingValue<Dictionary<int, int>>(GetDefaultColors());
			this.ActivateTreeView = new SettingValue<bool>();
			this.TreeGroupColumn = new SettingValue<string>();
			this.PrecalculateSummariesOnTree = new SettingValue<bool>(true);
		}

		/// <summary>
		/// Gets the value indicating whether to use first result time (otherwise last is used).
		/// </summary>
		public SettingValue<bool> UseFirstResultTime { get; private set; }

		/// <summary>
		/// Gets the dictionary mapping <see cref="MatchActions"/> ids to colors.
		/// </summary>
		public ClassSettingValue<Dictionary<int, int>> Colors { get; private set; }

		/// <summary>
		/// Gets the value, indicating whether to generate a grouped tree structure report.
		/// </summary>
		public SettingValue<bool> ActivateTreeView { get; private set; }

		/// <summary>
		/// Gets the value, indicating which column to use first for grouping.
		/// </summary>
		public SettingValue<string> TreeGroupColumn { get; private set; }

		/// <summary>
		/// Gets the value, indicating whether to calculate summaries, sometimes counters, colors, classifications and risk levels for report nodes.
		/// </summary>
		public SettingValue<bool> PrecalculateSummariesOnTree { get; private set; }
	}
}

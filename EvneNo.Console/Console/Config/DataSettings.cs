namespace EvneNo.Console.Config
{
	using EvneNo.Config;

	/// <summary>
	/// Represents the display settings for this application.
	/// </summary>
	public class DataSettings : SettingsSection
	{
		/// <summary>
		/// Display section; the false flag passed to the base is the same as in the other sections
		/// here.
		/// </summary>
		public DataSettings(ISectionsAggregate aggregate)
			: base(aggregate, false)
		{
			// Times are shown in local time unless this is changed.
			this.DisplayLocalTime = new SettingValue<bool>(true);
		}

		public SettingValue<bool> DisplayLocalTime { get; private set; }
	}
}

namespace EvneNo.Console.Config
{
	using EvneNo.Config;

	/// <summary>
	/// Represents configuration section used when generating reports.
	/// </summary>
	public class ReportsConfiguration : SettingsSection
	{
		public ReportsConfiguration(ISectionsAggregate aggregate)
			: base(aggregate, false)
		{
			// Two tuning passes when fixing the snapshot time.
			this.TuneIterations = new SettingValue<int>(2);
			// No default definition is set.
			this.Definition = new SettingValue<string>();
		}

		/// <summary>
		/// Gets the number of retries done when trying to determine the correct time when taking snapshot.
		/// </summary>
		public SettingValue<int> TuneIterations { get; private set; }

		/// <summary>
		/// Gets the report definition.
		/// </summary>
		public SettingValue<string> Definition { get; private set; }
	}
}

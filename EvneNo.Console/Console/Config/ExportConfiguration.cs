namespace EvneNo.Console.Config
{
	using System;
	using EvneNo.Config;

	/// <summary>
	/// Represents configuration section used for exporting scope data.
	/// </summary>
	public class ExportConfiguration : SettingsSection
	{
		public ExportConfiguration(ISectionsAggregate aggregate)
			: base(aggregate, false)
		{
			// 8 * 1024 * 1024 = 8,388,608 bytes, i.e. an 8 MiB write buffer.
			this.BufferSize = new SettingValue<int>(8 * 1024 * 1024);
			this.MaxAttemptsToGetData = new SettingValue<int>(5);
			// Three minutes without progress marks an export as stuck.
			this.AllowedInactivityPeriod = new SettingValue<TimeSpan>(new TimeSpan(0, 3, 0));
			// Progress is recorded every 100,000 rows, which has to happen within the inactivity
			// period or the task looks stuck.
			this.RowsToCheckForInactivity = new SettingValue<int>(100000);
			// 3 * 24 hours = 72 hours, matching the three days for the link file below.
			this.TimeToKeepExportFile = new SettingValue<TimeSpan>(new TimeSpan(3 * 24, 0, 0));
			this.DaysToKeepExportLinkFile = new SettingValue<int>(3);
			this.ShowProgress = new SettingValue<bool>(true);
		}

		/// <summary>
		/// Gets the size of the buffer used to write data.
		/// </summary>
		public SettingValue<int> BufferSize { get; private set; }

		/// <summary>
		/// Gets the maximum number of attempts done to get the data from DB
		/// in case of a connectivity error is encountered.
		/// </summary>
		public SettingValue<int> MaxAttemptsToGetData { get; private set; }

		/// <summary>
		/// Gets the time since last update of export task that needs to pass to consider the export task stuck.
		/// </summary>
		public SettingValue<TimeSpan> AllowedInactivityPeriod { get; private set; }

		/// <summary>
		/// Gets the number of rows skipped between update of export task.
		/// </summary>
		public SettingValue<int> RowsToCheckForInactivity { get; private set; }

		/// <summary>
		/// Gets the time to keep export files.
		/// </summary>
		public SettingValue<TimeSpan> TimeToKeepExportFile { get; private set; }

		/// <summary>
		/// Gets the number of days to keep downloadable export file (without this file whole link becomes unusable until the link is regenerated).
		/// </summary>
		public SettingValue<int> DaysToKeepExportLinkFile { get; private set; }

		/// <summary>
		/// Gets the value indicating whether to show progress of export when viewing in the browser.
		/// </summary>
		public SettingValue<bool> ShowProgress { get; private set; }
	}
}

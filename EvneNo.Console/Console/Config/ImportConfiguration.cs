namespace EvneNo.Console.Config
{
	using System;
	using System.Collections.Generic;
	using EvneNo.Config;

	/// <summary>
	/// Represents configuration section used during processing of the imported scope data.
	/// </summary>
	public class ImportConfiguration : SettingsSection
	{
		public ImportConfiguration(ISectionsAggregate aggregate)
			: base(aggregate, false)
		{
			// Zero days: successful imports are not kept beyond the default cleanup.
			this.DaysToKeepSuccessfulImports = new SettingValue<int>(0);
			this.DaysToKeepFailedImports = new SettingValue<int>(7);
			this.DaysToKeepUnfinishedUploads = new SettingValue<int>(30);
			this.DaysToKeepClientsGatherData = new SettingValue<int>(7);
			// Three hours; the doc speaks of hours, the value is a TimeSpan.
			this.TimeToKeepConsoleUploads = new SettingValue<TimeSpan>(new TimeSpan(0, 3, 0, 0));
			this.MaskMatchesOnImport = new SettingValue<bool>();
			// Declared as the base SettingValue type but built as a class value with no default
			// list.
			this.MaskedMatchesOnImport = new ClassSettingValue<List<int>>(false);
			this.ImmediateImport = new SettingValue<bool>(true);
			this.ApplyMultipleRowsLocationsActions = new SettingValue<bool>(true);
			// Unmanaged endpoints go to the automatic tag only when this is turned on.
			this.AddUnmanagedToDefaultTag = new SettingValue<bool>(false);
			this.UseCustomMD5 = new SettingValue<bool>();
		}

		/// <summary>
		/// Gets the number of days to keep successful imports.
		/// </summary>
		public SettingValue<int> DaysToKeepSuccessfulImports { get; private set; }

		/// <summary>
		/// Gets the number of days to keep failed imports.
		/// </summary>
		public SettingValue<int> DaysToKeepFailedImports { get; private set; }

		/// <summary>
		/// Gets the number of days to keep unfinished uploads from remote clients.
		/// </summary>
		public SettingValue<int> DaysToKeepUnfinishedUploads { get; private set; }

		/// <summary>
		/// Gets the value specifying the number of hours that a partially uploaded config should be kept.
		/// </summary>
		public SettingValue<TimeSpan> TimeToKeepConsoleUploads { get; private set; }

		/// <summary>
		/// Gets the number of days to keep the data gathered by the client.
		/// </summary>
		public SettingValue<int> DaysToKeepClientsGatherData { get; private set; }

		/// <summary>
		/// Gets the value, describing whether to mask the matches retention details.
		/// </summary>
		public SettingValue<bool> MaskMatchesOnImport { get; private set; }

		/// <summary>
		/// Gets the list of masked fields in professional match retention details
		/// that are to be masked on import.
		/// </summary>
		public SettingValue<List<int>> MaskedMatchesOnImport { get; private set; }

		/// <summary>
		/// Gets the value indicating whether the import will be done immediately.
		/// </summary>
		public SettingValue<bool> ImmediateImport { get; private set; }

		/// <summary>
		/// Gets the value indicating whether to apply actions in case of multiple rows locations.
		/// </summary>
		public SettingValue<bool> ApplyMultipleRowsLocationsActions { get; private set; }

		/// <summary>
		/// Gets the value indicating whether to add unmanaged endpoints to automatically created tag.
		/// </summary>
		public SettingValue<bool> AddUnmanagedToDefaultTag { get; private set; }

		/// <summary>
		/// Gets the value indicating whether to use custom MD5 provider.
		/// </summary>
		public SettingValue<bool> UseCustomMD5 { get; private set; }
	}
}

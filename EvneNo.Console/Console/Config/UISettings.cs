using System;
using System.IO;
using EvneNo.Config;
using EvneNo.Console.Endpoints;
using EvneNo.Console.Reports.Filtering;
using EvneNo.Console.ServiceTasks;

namespace EvneNo.Console.Config
{
	/// <summary>
	/// A user's grid layouts and saved filters, each under the key of its grid or filter.
	/// </summary>
	public class UISettings : SettingsSection
	{
		public UISettings(ISectionsAggregate aggregate) : base(aggregate, false)
		{
			GridConfigurations = new SettingValuesCollection<GridConfiguration>(this, nameof(GridConfigurations));
			Filters = new SettingValuesCollection<FilterItemValueGroup>(this, nameof(Filters));
		}

		public SettingValuesCollection<GridConfiguration> GridConfigurations { get; }

		public SettingValuesCollection<FilterItemValueGroup> Filters { get; }
	}
}

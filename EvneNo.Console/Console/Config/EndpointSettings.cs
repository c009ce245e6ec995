namespace EvneNo.Console.Config
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.Runtime.Serialization;
	using EvneNo.Config;
	using EvneNo.Console.Endpoints;
	using EvneNo.Console.Reports.Filtering;

	/// <summary>
	/// Represents the panel config.
	/// </summary>
	[DataContract(Namespace = "http://www.evneno.com")]
	public class EndpointPanelSettings
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="EndpointPanelSettings"/> class.
		/// </summary>
		public EndpointPanelSettings()
		{
			this.Enabled = true;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="EndpointPanelSettings"/> class.
		/// </summary>
		public EndpointPanelSettings(
			Guid id,
			bool enabled,
			int? heightFactor = null)
		{
			this.Id = id;
			this.Enabled = enabled;
			this.HeightFactor = heightFactor;
		}

		/// <summary>
		/// Gets or sets the id.
		/// </summary>
		[DataMember]
		public Guid Id { get; set; }

		/// <summary>
		/// Gets or sets the height factor.
		/// </summary>
		[DataMember]
		public int? HeightFactor { get; set; }

		/// <summary>
		/// Gets or sets the value determining whether the panel is enabled.
		/// </summary>
		[DataMember]
		public bool Enabled { get; set; }
	}

	/// <summary>
	/// Represents the endpoints settings.
	/// </summary>
	[SuppressMessage("Microsoft.Design", "CA1053:StaticHolderTypesShouldNotHaveConstructors", Justification = "SL side only.")]
	public class EndpointsSettings : SettingsSection
	{
		/// <summary>
		/// Default cap of 6 items per panel, used when no value has been stored.
		/// </summary>
		public const int MaxItemsPerPanelDefault = 6;

		public EndpointsSettings(ISectionsAggregate aggregate)
			: base(aggregate, false)
		{
			this.SuspendUpdate = new SettingValue<bool>();
			// Panel, filter, selection and date settings are built with false and have no default
			// value.
			this.Panels = new ClassSettingValue<List<EndpointPanelSettings>>(false);
			this.MaxItemsPerPanel = new SettingValue<int>(MaxItemsPerPanelDefault);
			// Filter text defaults to an empty string, not null.
			this.ListFilter = new SettingValue<string>(string.Empty);
			this.AdvancedFilter = new ClassSettingValue<FilterItemValueGroup>(false);
			this.SelectionState = new ClassSettingValue<List<EndpointSelectionState>>(false);
			this.SearchesFilter = new ClassSettingValue<List<SearchFilterPair>>(false);
			this.DateFilter = new ClassSettingValue<DateRange>(false);
		}

		/// <summary>
		/// Gets a value whether the endpoints list is updated on cluster updates.
		/// </summary>
		public SettingValue<bool> SuspendUpdate { get; private set; }

		/// <summary>
		/// Gets the value describing the panel configurations.
		/// </summary>
		public ClassSettingValue<List<EndpointPanelSettings>> Panels { get; private set; }

		/// <summary>
		/// Gets the maximum number of items displayed per panel.
		/// </summary>
		public SettingValue<int> MaxItemsPerPanel { get; private set; }

		/// <summary>
		/// Gets the endpoint list filter.
		/// </summary>
		public SettingValue<string> ListFilter { get; private set; }

		/// <summary>
		/// Gets the endpoints advanced filters.
		/// </summary>
		public ClassSettingValue<FilterItemValueGroup> AdvancedFilter { get; private set; }

		/// <summary>
		/// Selection state is reset together with the filters by ClearFilterConfigurations.
		/// </summary>
		public ClassSettingValue<List<EndpointSelectionState>> SelectionState { get; private set; }

		public ClassSettingValue<List<SearchFilterPair>> SearchesFilter { get; private set; }

		public ClassSettingValue<DateRange> DateFilter { get; private set; }

		/// <summary>
		/// Clears filter configurations.
		/// </summary>
		/// <param name="commit">Whether to commit changes to the db.</param>
		public void ClearFilterConfigurations(bool commit = false)
		{
			this.DateFilter.Reset(commit);
			this.SearchesFilter.Reset(commit);
			this.ListFilter.Reset(commit);
			this.AdvancedFilter.Reset(commit);
			this.SelectionState.Reset(commit);
		}
	}
}

/*
 * Combines a saved general filter with per-column grid filters into one FilterGroup for querying,
 * and writes both parts back to the user's settings profile. BuildFilter and SaveToProfile read
 * the same serialized properties. The two configuration keys decide only where SaveToProfile
 * stores each part, and BuildFilter ignores them.
 */
#pragma warning disable 1591 // Missing XML comment for publicly visible type or member
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using EvneNo.Console.Config;
using EvneNo.Console.Reports.Filtering;

namespace EvneNo.Console.DataFiltering
{

    #region Generation
    [GenerateTypeScriptAttribute("FilterClassesAuto", "Reports")]
    #endregion
    [DataContract(Namespace = "http://schemas.vendor.example")]
    public class GridFilter
    {
        [DataMember]
        public FilterItemValueGroup Filter { get; set; }

        [DataMember]
        public string FilterConfigurationKey { get; set; }

        [DataMember]
        public Dictionary<string, FilterItemValueGroup> ColumnFilters { get; set; }

        [DataMember]
        public string GridConfigurationKey { get; set; }

        [GenerateTypeScript(false)]
        public virtual bool IsSet
        {
            get { return !Filter.IsEmpty() || !ColumnFilters.IsEmpty(); }
        }

        /// <summary>
        /// The general filter, if present, is built first and the column filters are added into it
        /// as one nested group. When only one side yields a group, that group is returned alone,
        /// and null is returned when neither does.
        /// </summary>
        public FilterGroup BuildFilter(List<FilterItem> filterConfig, Func<string, FilterItemValue, FilterItem> columnFiltersMap)
        {
            FilterGroup filterGroup = null;
            if(Filter != null) {
                filterGroup = Filter.BuildFilter(filterConfig);
            }
            if (!ColumnFilters.IsEmpty()) {
                var columnFilterGroup = FilterItemValueGroup.BuildColumnsFilter(ColumnFilters, columnFiltersMap);
                if (columnFilterGroup != null) {
                    if(filterGroup == null) {
                        filterGroup = columnFilterGroup;
                    } else {
                        filterGroup.Add(columnFilterGroup);
                    }
                }
            }
            return filterGroup;
        }

        public void SaveToProfile()
        {
            var userSettings = ServicesRegistry.UserSettings;
            if (!GridConfigurationKey.IsNullOrEmpty()) {
                // An empty or absent ColumnFilters still stores an empty list, which clears any
                // column filters saved earlier for this grid; pairs follow the dictionary's
                // enumeration order.
                var columnFiltersList = new List<NameValuePair<FilterItemValueGroup>>();
                if (!ColumnFilters.IsEmpty()) {
                    foreach (var key in ColumnFilters.Keys) {
                        columnFiltersList.Add(new NameValuePair<FilterItemValueGroup>(key, ColumnFilters[key]));
                    }
                }
                var gridConfiguration = userSettings.UI.GridConfigurations.Get(GridConfigurationKey);
                gridConfiguration.Value.ColumnFilters = columnFiltersList;
                gridConfiguration.SetModified();
            }
            if (!FilterConfigurationKey.IsNullOrEmpty()) {
                var filterConfiguration = userSettings.UI.Filters.Get(FilterConfigurationKey, false);
                // Filter is assigned as is, so a null Filter overwrites the saved filter with
                // null.
                filterConfiguration.Value = Filter;
                filterConfiguration.SetModified();
            }
            // Save runs even when both keys are empty and nothing was changed.
            userSettings.Save();
        }
    }
}

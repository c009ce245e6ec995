/*
 * Describes one configurable filter: its item, the name of the values list that feeds it, the
 * permission guarding it, the destination it applies to and whether it is hidden. The static
 * factories take the list name from an enum's type name, a provider type's DisplayNameAttribute or
 * a table's raw name. GetFilterConfig walks a set of these descriptions inside one
 * read-uncommitted transaction. It drops entries for another destination, entries the user lacks
 * permission for and hidden entries. For list items it calls LoadData, which resolves the source
 * from the reports definition once and fetches values through the shared ValuesListCache.
 */
using EvneNo.Console.Endpoints;
using EvneNo.Console.Reports;
using EvneNo.Console.Reports.Entities;
using EvneNo.Console.Reports.Filtering;
using EvneNo.Console.Security;
using EvneNo.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace EvneNo.Console.DataFiltering
{
    public class FilterConfigInfo : ProtectedConfig
    {
        /// <summary>
        /// The where clause only guarantees a value type, so the IsEnum check rejects other structs
        /// at run time. An explicit isFlags wins over the FlagsOverrideAttribute lookup, and the
        /// enum's simple type name becomes the values list name.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms", MessageId = "Flags")]
        public static FilterConfigInfo FromEnum<T>(object id, string title, Permission? permission = null, FilterDestination destination = FilterDestination.All, bool? isFlags = null)
            where T : struct
        {
            var enumType = typeof(T);
            if (!enumType.IsEnum)
            {
                throw new InvalidOperationException();
            }

            return new FilterConfigInfo(
                new ListFilterItem(id, title)
                {
                    IsFlags = isFlags ?? FlagsOverrideAttribute.IsFlags(enumType)
                },
                    enumType.Name, permission, destination);
        }

        /// <summary>
        /// T must carry a DisplayNameAttribute, inherited ones included, and its DisplayName
        /// becomes the values list name; without one an ApplicationException is thrown. IsFlags
        /// comes only from the argument here and is not read from the type.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms", MessageId = "Flags")]
        public static FilterConfigInfo FromValuesProvider<T>(object id, string title, Permission? permission = null, FilterDestination destination = FilterDestination.All, bool isFlags = false)
            where T : IValuesListProvider
        {
            var enumType = typeof(T);

            var enumAttribute = enumType.GetCustomAttribute<DisplayNameAttribute>(true);
            if (enumAttribute == null)
            {
                throw new ApplicationException();
            }

            return new FilterConfigInfo(
                new ListFilterItem(id, title)
                {
                    IsFlags = isFlags
                }, enumAttribute.DisplayName, permission, destination);
        }

        /// <summary>
        /// The list is named after the table's raw name; the Guid variant below differs only in
        /// creating a GuidListFilterItem.
        /// </summary>
        public static FilterConfigInfo FromDbTable(object id, string title, DbTable table, Permission? permission = null, FilterDestination destination = FilterDestination.All)
        {
            if (table == null)
            {
                throw new ArgumentNullException(nameof(table));
            }

            return new FilterConfigInfo(new ListFilterItem(id, title), table.RawTableName, permission, destination);
        }

        public static FilterConfigInfo FromGuidDbTable(object id, string title, DbTable table, Permission? permission = null, FilterDestination destination = FilterDestination.All)
        {
            if (table == null)
            {
                throw new ArgumentNullException(nameof(table));
            }

            return new FilterConfigInfo(new GuidListFilterItem(id, title), table.RawTableName, permission, destination);
        }

        public FilterConfigInfo(FilterItem item, Permission? permission = null, FilterDestination destination = FilterDestination.All)
            : this(item, null, permission, destination)
        {
        }

        public FilterConfigInfo(FilterItem item, string valuesListName, Permission? permission, FilterDestination destination)
            : base(permission)
        {
            Item = item ?? throw new ArgumentNullException(nameof(item), "item is null.");
            ValuesListName = valuesListName;
            Destination = destination;
        }

        public FilterItem Item { get; }
        public string ValuesListName { get; }
        /// <summary>
        /// Hidden is the only mutable setting; GetFilterConfig leaves hidden entries out whenever a
        /// cache is supplied.
        /// </summary>
        public bool Hidden { get; set; }
        public FilterDestination Destination { get; }

        public static List<FilterItem> GetFilterConfig(List<FilterConfigInfo> filterConfig, ValuesListCache valuesListCache = null,
            UserInfo user = null, FilterDestination filterDestination = FilterDestination.Data)
        {
            if (filterConfig == null)
            {
                throw new ArgumentNullException(nameof(filterConfig));
            }

            // Without a cache nothing is filtered or loaded: every item is returned in order,
            // regardless of destination, permission or Hidden, and no database is opened.
            if (valuesListCache == null)
            {
                return filterConfig.Select(fi => fi.Item).ToList();
            }

            // Each entry's Destination is compared with this value, so a concrete destination is
            // required. An entry marked All matches any request, while an entry for Purging is
            // skipped when Data is requested.
            if (filterDestination == FilterDestination.All)
            {
                throw new ArgumentException("The filter destination cannot be All.");
            }

            var result = new List<FilterItem>();
            var permissions = user.GetPermissions();
            // The definition is fetched once and handed to every LoadData call, so sources are not
            // resolved from a fresh definition for each item.
            var reportsDefinition = ReportsHelper.GetDefinition();
            using (var db = DbHelper.Create())
            {
                db.OpenConnection();
                db.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted, false);
                foreach (var fi in filterConfig)
                {
                    if (fi.Destination != FilterDestination.All && fi.Destination != filterDestination)
                    {
                        continue;
                    }
                    if (!fi.HasPermission(permissions))
                    {
                        continue;
                    }
                    if (fi.Hidden)
                    {
                        continue;
                    }

                    if (fi.Item.Type == FilterItemType.List)
                    {
                        fi.LoadData(db, valuesListCache, user, reportsDefinition);
                    }

                    result.Add(fi.Item);
                }
                db.CommitTransaction(true);
            }

            return result;
        }

        public List<NameValuePair<object>> LoadData(IDb db, ValuesListCache valuesListCache, UserInfo user, Definition reportsDefinition = null)
        {
            if (db == null)
            {
                throw new ArgumentNullException(nameof(db));
            }
            if (valuesListCache == null)
            {
                throw new ArgumentNullException(nameof(valuesListCache));
            }

            // Items that are not ListFilterItem have no values list, so the result is null rather
            // than an error.
            if (!(Item is ListFilterItem filterItem))
            {
                return null;
            }

            // The source is resolved once and kept on the item for later calls. First throws
            // InvalidOperationException if no values list name equals ValuesListName, ignoring
            // case.
            if(filterItem.Source == null)
            {
                filterItem.Source = (reportsDefinition ?? ReportsHelper.GetDefinition()).ValuesLists
                    .First(v => v.Name.EqualsIgnoreCase(ValuesListName));
            }
            // Data is replaced on every call with what the cache returns, and that same list is
            // returned.
            filterItem.Data = valuesListCache.Load(filterItem.Source, db, user);

            return filterItem.Data;
        }
    }
}

/*
 * Carries filter item definitions and, for paged value lists, the display pairs of the values
 * already chosen in a saved filter. The constructor walks the filter's groups and matches each
 * value to its config item by Id. It keeps only ListFilterItems whose source is PagedData and
 * gathers the selected ids per source. GetPagedFiltersData then loads name/value pairs for each
 * source inside one database transaction.
 */
using EvneNo.Console.Reports.Entities;
using EvneNo.Console.Security;
using EvneNo.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Collections;

namespace EvneNo.Console.Reports.Filtering
{
    [DataContract(Namespace = "http://schemas.vendor.example/Services")]
    public class FilterConfigData
    {
        [DataMember]
        public List<FilterItem> Config { get; set; }
        [DataMember]
        public Dictionary<ValuesList, List<NameValuePair<object>>> PagedListItems { get; set; }

        public FilterConfigData()
        {
        }

        public FilterConfigData(UserInfo user, List<FilterItem> config, FilterItemValueGroup filter = null)
        {
            this.Config = config;
            
            // Config may be null only when no filter is given; with a filter, config is needed to
            // match values to items.
            if (filter != null)
            {
                if (config == null)
                {
                    throw new ArgumentNullException("config");
                }

                // Caches matched items by Id so that later values with the same Id skip the linear
                // search of config. Ids that fail the match are not cached and are searched again
                // each time.
                var idToItemMap = new Dictionary<string, ListFilterItem>();
                var map = new Dictionary<ValuesList, List<object>>();

                filter.Process(group =>
                    {
                        foreach (FilterItemValue itemValue in group.Values.OfType<FilterItemValue>())
                        {
                            ListFilterItem item;

                            if (!idToItemMap.TryGetValue(itemValue.Id, out item))
                            {
                                item = config.FirstOrDefault(i => i.Id == itemValue.Id) as ListFilterItem;

                                // Values for non-list items, or for sources other than PagedData,
                                // are skipped and never reach the map.
                                if (item == null || item.Source.Type != ValuesListType.PagedData)
                                {
                                    continue;
                                }

                                idToItemMap[itemValue.Id] = item;
                            }

                            List<object> ids;

                            // Items that share one ValuesList source pool their ids into a single
                            // list, so each source is loaded once.
                            if (!map.TryGetValue(item.Source, out ids))
                            {
                                ids = new List<object>();
                                map[item.Source] = ids;
                            }
                            // Only enumerable values contribute ids; a null or scalar value adds
                            // nothing.
                            IEnumerable value = itemValue.Value as IEnumerable;
                            if (value != null)
                            {
                                foreach (object val in value)
                                {
                                    ids.AddUnique(val);
                                }
                            }
                        }

                        return true;
                    });

                this.PagedListItems = GetPagedFiltersData(user, map);
            }
        }

        public static Dictionary<ValuesList, List<NameValuePair<object>>> GetPagedFiltersData(UserInfo user, Dictionary<ValuesList, List<object>> filter)
        {
            var result = new Dictionary<ValuesList, List<NameValuePair<object>>>();

            // Returns an empty dictionary, without opening a connection, when there is nothing to
            // load.
            if (filter == null || filter.Count == 0)
            {
                return result;
            }

            using (IDb db = DbHelper.Create())
            {
                db.OpenConnection();
                db.BeginTransaction(System.Data.IsolationLevel.ReadCommitted);

                foreach (var pair in filter)
                {
                    result[pair.Key] = pair.Key.Load(db, user, pair.Value);
                }

                db.CommitTransaction();
            }

            return result;
        }
    }
}

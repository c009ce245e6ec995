/*
 * Loads the name/value pairs of a ValuesList through the given IDb and remembers them by list
 * name, so later requests for the same list skip loading. Paged lists are loaded only when the
 * cache was built with loadsPagedData, and they are never stored.
 */
using EvneNo.Console.Reports.Design;
using EvneNo.Console.Reports.Entities;
using EvneNo.Console.Security;
using EvneNo.Data;
using System;
using System.Collections.Generic;

namespace EvneNo.Console.Reports.Filtering
{
    // Will cache ValuesList.Data entities to improve the performance.
    public class ValuesListCache
    {
        /// <summary>
        /// Keys ignore case under the current culture, so "Status" and "STATUS" share one entry.
        /// </summary>
        private readonly Dictionary<string, List<NameValuePair<object>>> map = new Dictionary<string, List<NameValuePair<object>>>(StringComparer.CurrentCultureIgnoreCase);
        private readonly bool loadsPagedData;

        public ValuesListCache(bool loadsPagedData = false)
        {
            this.loadsPagedData = loadsPagedData;
        }

        public List<NameValuePair<object>> Load(ValuesList list, IDb db, UserInfo user)
        {
            if (list == null)
            {
                throw new ArgumentNullException("list");
            }
            List<NameValuePair<object>> result;

            if (this.map.TryGetValue(list.Name, out result))
            {
                return result;
            }

            bool pagedData = list.Type == ValuesListType.PagedData;

            // Without paged loading enabled, a paged list yields null, which Load(ListFilterItem)
            // then stores in item.Data.
            if (pagedData && !this.loadsPagedData)
            {
                return null;
            }

            // Data and paged lists load from the database for the user with no id filter; other
            // types use the parameterless Load.
            if (list.Type == ValuesListType.Data || pagedData)
            {
                result = list.Load(db, user, null);
            }
            else
            {
                result = list.Load();
            }

            if (!pagedData)
            {
                this.map[list.Name] = result;
            }

            return result;
        }

        public void Load(ListFilterItem item, IDb db, UserInfo user)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            item.Data = this.Load(item.Source, db, user);
        }
    }
}

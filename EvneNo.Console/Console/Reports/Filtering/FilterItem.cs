/*
 * Describes one filter field by type, Id and title, and turns it into a typed, empty condition.
 * Both non-default constructors go through Init, which rejects a null id, an empty title or an id
 * whose text is empty. CreateCondition maps the item type to a condition class named by the Id.
 */
using EvneNo.Console.Reports.Entities;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Runtime.Serialization;
using EvneNo.Data.SqlBuilder;

namespace EvneNo.Console.Reports.Filtering
{
    [DataContract(Namespace = "http://schemas.vendor.example")]
    [KnownType(typeof(ListFilterItem))]
    [KnownType(typeof(GuidListFilterItem))]
    [KnownType(typeof(List<NameValuePair<object>>))]
    [DebuggerDisplay("{Id}")]
    public class FilterItem
    {
        public FilterItem()
        { }
        
        public FilterItem(FilterItemType type, object id, string title)
        {
            this.Init(type, id, title);
        }

        private void Init(FilterItemType type, object id, string itemTitle)
        {
            if (id == null)
            {
                throw new ArgumentNullException("id");
            }
            if (itemTitle.IsNullOrEmpty())
            {
                throw new ArgumentException("title is null or empty.", "itemTitle");
            }

            this.Type = type;
            // Any id is stored as its text, so 7 becomes "7"; an object whose ToString returns an
            // empty string still fails here.
            this.Id = id.ToString();
            if (this.Id.Length == 0)
            {
                throw new ArgumentException("id cannot be empty.", "id");
            }
            this.Title = itemTitle;
        }

        [DataMember]
        public FilterItemType Type { get; set; }

        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public object ExtraData { get; set; }

        public FilterItem(FilterItemType type, Filter filter)
        {
            if (filter == null)
            {
                throw new ArgumentNullException("filter");
            }

            // Falls back to the field's title when the filter has none; if both are missing, Init
            // throws.
            string title = filter.Title;
            if (title.IsNullOrEmpty() && filter.Field != null)
            {
                title = filter.Field.Title;
            }

            this.Init(type, filter.Name, title);
        }

        /// <summary>
        /// Virtual, and GuidListFilterItem overrides it; a type with no case here throws
        /// ApplicationException.
        /// </summary>
        public virtual IFilterCondition CreateCondition()
        {
            switch (this.Type)
            {
                case FilterItemType.Int:
                    return new IntFilterCondition(this.Id);
                case FilterItemType.String:
                    return new StringFilterCondition(this.Id);
                case FilterItemType.Date:
                    return new LocalDateFilterCondition(this.Id);
                // List yields an int list condition, while ListString yields
                // ListStringFilterCondition, which holds one string rather than a list.
                case FilterItemType.List:
                    return new IntListFilterCondition(this.Id);
                case FilterItemType.ListString:
                    return new ListStringFilterCondition(this.Id);
                case FilterItemType.Bool:
                    return new BoolFilterCondition(this.Id);
                default:
                    throw new ApplicationException();
            }
        }

        [DataMember]
        public string Title { get; set; }
    }
}

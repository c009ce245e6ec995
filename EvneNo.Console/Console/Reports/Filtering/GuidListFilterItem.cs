/*
 * A list filter item whose CreateCondition returns a GuidListFilterCondition named by the item Id,
 * instead of going through the type switch in FilterItem. Its constructors pass straight to
 * ListFilterItem.
 */
using EvneNo.Console.Reports.Entities;
using System;
using System.Runtime.Serialization;

namespace EvneNo.Console.Reports.Filtering
{
    [DataContract(Namespace = "http://schemas.vendor.example")]
    public class GuidListFilterItem : ListFilterItem
    {
        public GuidListFilterItem()
        {
        }

        public GuidListFilterItem(object id, string title)
            : base(id, title)
        {
        }

        public GuidListFilterItem(Filter filter)
            : base(filter)
        {
        }

        public override IFilterCondition CreateCondition()
        {
            return new GuidListFilterCondition(Id);
        }
    }
}

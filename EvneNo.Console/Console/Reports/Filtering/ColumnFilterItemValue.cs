/*
 * Ties a filter value to a ColumnFilter so that a condition can be built straight from a column.
 * The constructor copies an optional existing value, and CreateCondition turns it into a condition
 * taken from the column's filter.
 */
using EvneNo.Console.Reports.Design;
using System;

namespace EvneNo.Console.Reports.Filtering
{
    public class ColumnFilterItemValue : FilterItemValue
    {
        public ColumnFilterItemValue(ColumnConfig config, FilterItemValue value = null)
            : this(new ColumnFilter(config), value)
        {
        }

        public ColumnFilterItemValue(ColumnFilter filter, FilterItemValue value = null)
        {
            if (filter == null)
            {
                throw new ArgumentNullException("filter");
            }

            this.Filter = filter;

            // Value is copied by reference, so a list value stays shared with the source item.
            if (value != null)
            {
                this.Id = value.Id;
                this.Value = value.Value;
                this.Operator = value.Operator;
                this.ExtraValue = value.ExtraValue;
            }
        }

        public ColumnFilter Filter { get; private set; }

        public IFilterCondition CreateCondition()
        {
            IFilterCondition condition = this.Filter.CreateEmptyCondition();
            condition.Operator = this.Operator;
            condition.Value = this.Value;
            condition.ExtraValue = this.ExtraValue;
            return condition;
        }
    }
}

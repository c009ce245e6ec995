/*
 * Attribute allowed only on fields that records one FilterOperatorOption, set by its constructor
 * and exposed read-only through Option.
 */
using System;

namespace EvneNo.Console.Reports.Filtering
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ValueFilterOperatorAttribute : Attribute
    {
        public ValueFilterOperatorAttribute(FilterOperatorOption option)
        {
            this.Option = option;
        }

        public FilterOperatorOption Option
        {
            get;
            private set;
        }
    }
}

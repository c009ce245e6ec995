using System;

namespace EvneNo.Console.Reports.Serialization
{
    /// <summary>Comparison options for column configurations.</summary>
    [Flags]
    public enum ColumnConfigComparisonOptions
    {
        /// <summary>No special comparisons.</summary>
        None = 0,

        /// <summary>Compare column IDs.</summary>
        CompareId = 1,

        /// <summary>Compare aggregations.</summary>
        CompareAggregations = 2,

        /// <summary>Complete comparison.</summary>
        All = CompareId | CompareAggregations,
    };
}

using System;
using System.Diagnostics.CodeAnalysis;

namespace EvneNo.Console.Reports.Design
{
    /// <summary>Column Sort Options</summary>
    public enum ColumnSort
    {
        /// <summary>
        /// No sort.
        /// </summary>
        None,

        /// <summary>
        /// Ascending sort option.
        /// </summary>
        Ascending,

        /// <summary>
        /// Descending sort option.
        /// </summary>
        Descending
    }
}

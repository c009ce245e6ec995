/*
 * Pairs two column configurations as one link; both constructors pass straight to the Pair base.
 */
using System;

namespace EvneNo.Console.Reports.Design
{
    public class ReportsLink : Pair<ColumnConfig, ColumnConfig>
    {
        public ReportsLink()
        {
        }

        public ReportsLink(ColumnConfig first, ColumnConfig second)
            : base(first, second)
        {
        }
    }
}

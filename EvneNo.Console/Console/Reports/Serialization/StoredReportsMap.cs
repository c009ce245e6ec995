using EvneNo.Console.Reports.Design;
using System;
using System.Collections.Generic;

namespace EvneNo.Console.Reports.Serialization
{
    internal class StoredReportsMap : Dictionary<Guid, StoredReportWrapper>
    {
        /// <summary>
        /// Finds the specified report in the collection and returns it.
        /// If not found, an exception is thrown.
        /// </summary>
        public StoredReportWrapper FindReport(Guid id)
        {
            StoredReportWrapper report;

            if (!TryGetValue(id, out report))
                throw new ReportDesignException("The referenced report '{0}' was not found.", id);

            return report;
        }
    }
}

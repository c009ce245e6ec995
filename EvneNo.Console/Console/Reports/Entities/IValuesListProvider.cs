using System.Collections.Generic;

namespace EvneNo.Console.Reports.Entities
{
    /// <summary>
    /// Provides a values list.
    /// </summary>
    public interface IValuesListProvider
    {
        /// <summary>
        /// Returns values list related to the current instance.
        /// </summary>
        List<NameValuePair<object>> GetValues();
    }
}

using System.Collections.Generic;
using System.Linq;

namespace EvneNo.Data
{
    public static partial class SqlHelper
    {
        /// <summary>
        /// The values as a table-valued parameter of a stored procedure: the procedures of the
        /// stand-in server take it as a list. With <paramref name="distinct"/> each value once.
        /// </summary>
        public static List<T> ToTable<T>(this IEnumerable<T> values, bool distinct) => (distinct ? values.Distinct() : values).ToList();
    }
}

/*
 * Adds a column order to data request parameters and builds an export's sort list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using EvneNo.Data;

namespace EvneNo.Console.Export
{
    [DataContract(Namespace = "http://www.evneno.com")]
    public class ExportRequestParams : DataRequestParams
    {
        [DataMember]
        public List<int> ColumnsOrder { get; set; }

        /// <summary>
        /// Grouped fields sort first, then order fields not already grouped; with groups [A] and
        /// order [B, A] the result is [A, B].
        /// </summary>
        public FieldOrderCollection GetSort()
        {
            if (Groups.IsEmpty()) { return Order; }

            var result = new FieldOrderCollection(Groups);
            // groups go first
            result.AddRange(Order.Where(o => Groups.All(g => g.Field != o.Field)));

            return result;
        }
    }
}

using System.Collections.Generic;
using EvneNo.Data.SqlBuilder;

namespace EvneNo.Data
{
    /// <summary>The sort of a data request: fields in order of precedence.</summary>
    public class FieldOrderCollection : List<FieldOrder>
    {
        public FieldOrderCollection()
        {
        }

        public FieldOrderCollection(IEnumerable<FieldOrder> orders) : base(orders)
        {
        }
    }
}

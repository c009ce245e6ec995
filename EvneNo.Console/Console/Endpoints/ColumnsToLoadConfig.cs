using System;
using System.Linq;
using System.Runtime.Serialization;

namespace EvneNo.Console.Endpoints
{
    /// <summary>
    /// The config used executing remote queries for security event details with data processors.
    /// </summary>
    [DataContract(Namespace = WellKnown.Namespace)]
    [GenerateTypeScript(WellKnown.EndpointsClassesAutoNamespace, WellKnown.EndpointsNamespace)]
    public class ColumnsToLoadConfig : IEquatable<ColumnsToLoadConfig>
    {
        public ColumnsToLoadConfig(bool useMainTableId, params string[] columns)
        {
            if (columns == null)
            {
                // Columns may be empty but not null; MainColumn then throws, because it takes the
                // first element.
                throw new ArgumentNullException(nameof(columns));
            }

            Columns = columns;
            UseMainTableId = useMainTableId;
        }

        /// <summary>
        /// The list of columns to be loaded during export.
        /// </summary>
        [DataMember]
        public string[] Columns { get; private set; }

        /// <summary>
        /// The name of the column used as the main column of the worksheet.
        /// This name cannot contains any dots.
        /// </summary>
        [GenerateTypeScript(false)]
        public string MainColumn => Columns.First();

        /// <summary>
        /// This parameter is used to get rid of JOINs in some cases.
        /// </summary>
        [DataMember]
        public bool UseMainTableId { get; private set; }

        /// <summary>
        /// Columns enumerated here should always be loaded by Export.
        /// </summary>
        [DataMember]
        public string[] ColumnsToAlwaysLoad { get; set; }

        public bool Equals(ColumnsToLoadConfig other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // ColumnsToAlwaysLoad takes part in equality, although the constructor never sets it.
            return Columns.Compare(other.Columns) && ColumnsToAlwaysLoad.Compare(other.ColumnsToAlwaysLoad) && UseMainTableId == other.UseMainTableId;
        }
    }
}

namespace EvneNo.Console.Endpoints
{
    using System;
    using System.Runtime.Serialization;
    using Data;

    /// <summary>Data line processor that converts UTC times in a column into the local time.</summary>
    [DataContract(Namespace = "http://www.evneno.com")]
    public class LocalTimeDataProcessor : DataProcessor
    {
        /// <summary>Initializes a new instance of the <see cref="EvneNo.Console.Endpoints.LocalTimeDataProcessor" /> class.</summary>
        /// <param name="timestampColumn">The name of the processed timestamp column.</param>
        public LocalTimeDataProcessor(string timestampColumn)
        {
            this.TimestampColumn = timestampColumn;
        }

        /// <summary>Gets the name of the processed timestamp column.</summary>
        [DataMember]
        public string TimestampColumn { get; private set; }

        /// <summary>Gets the name of the processed column as specified in the database.</summary>
        protected override string ProcessedColumn
        {
            get { return this.TimestampColumn; }
        }

        /// <summary>Processes the read result of one row.</summary>
        /// <param name="row">The read result of one row.</param>
        protected override void ProcessInternal(RowNamedValues row)
        {
            if (row == null)
            {
                throw new ArgumentNullException(nameof(row));
            }

            // The column must hold a DateTime. ToLocalTime treats values of unspecified kind as
            // UTC, and processing the same row twice would shift it twice.
            row[this.TimestampColumn] = row.Get<DateTime>(this.TimestampColumn).ToLocalTime();
        }
    }
}

/*
 * Strips new-line characters from the Match column of each processed row, through the
 * DataProcessor hooks ProcessedColumn and ProcessInternal.
 */
namespace EvneNo.Console.Endpoints
{
    using System;
    using System.Runtime.Serialization;
    using Data;

    /// <summary>Data processor that removes new-line characters in the match.</summary>
    [DataContract(Namespace = "http://www.evneno.com")]
    public class NewLineRemovalProcessor : DataProcessor
    {
        private const string MatchColumn = "Match";

        protected override string ProcessedColumn
        {
            get { return MatchColumn; }
        }

        protected override void ProcessInternal(RowNamedValues row)
        {
            if (row == null)
            {
                throw new ArgumentNullException(nameof(row));
            }

            string match = row.Get<string>(MatchColumn);

            // Null or empty matches are left as they are, so the row is only rewritten when there
            // is text to clean.
            if (string.IsNullOrEmpty(match))
            {
                return;
            }

            row[MatchColumn] = StringUtility.RemoveNewLines(match);
        }
    }
}

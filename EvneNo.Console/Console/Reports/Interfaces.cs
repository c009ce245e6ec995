using EvneNo.Console.Reports.Entities;
using EvneNo.Data.SqlBuilder;
using System.Diagnostics.CodeAnalysis;

namespace EvneNo.Console.Reports
{
    /// <summary>
    /// Processes field values returned from a query.
    /// </summary>
    public interface IFieldDataProcessor
    {
        /// <summary>
        /// Do a process on a value before it is returned from the query.
        /// </summary>
        /// <param name="value">A value. If null, then object not available.</param>
        /// <returns>Returns the value to be sent back to the caller.</returns>
        object Process(object value);
    }

    /// <summary>
    /// A SQL clause statement with a placement order.
    /// </summary>
    internal interface IStatement : ISqlClause
    {
        /// <summary>
        /// Gets the element the statement was built for.
        /// </summary>
        object Element { get; }

        /// <summary>
        /// Gets or sets the placement order of the statement.
        /// </summary>
        StatementPlacement Placement { get; set; }
    }
}

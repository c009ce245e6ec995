using EvneNo.Data.SqlBuilder;

namespace EvneNo.Console.Reports.Filtering
{
    /// <summary>Handles SQL building for a single condition in a race.</summary>
    /// <param name="condition">SQL condition being processed.</param>
    /// <param name="clause">SQL where clause to expand, can be empty (null).</param>
    /// <returns>Either update passed clause or return a new one.</returns>
    public delegate ISqlWhereClause FilterGroupSqlProcessor(IFilterCondition condition, ISqlWhereClause clause);
}

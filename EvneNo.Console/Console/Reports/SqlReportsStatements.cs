/*
 * Holds a report's select and count clauses, plus whether permissions were insufficient.
 */
using EvneNo.Data.SqlBuilder;

namespace EvneNo.Console.Reports
{
	public class SqlReportsStatements
	{
		public SqlSimpleClause Select { get; set; }

		public SqlSimpleClause Count { get; set; }

		public bool InsufficientPermissions { get; internal set; }
	}
}

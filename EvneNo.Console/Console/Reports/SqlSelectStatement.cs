/*
 * Statement wrapping a SqlSelect; HasCte is true when that select's Cte is set.
 */
using EvneNo.Data.SqlBuilder;

namespace EvneNo.Console.Reports
{
	internal class SqlSelectStatement : Statement<SqlSelect>
	{
		public SqlSelectStatement(SqlSelect sql, StatementPlacement placement = StatementPlacement.AsProvided) : base(sql, placement)
		{
		}

		public bool HasCte => Element.Cte != null;
	}
}

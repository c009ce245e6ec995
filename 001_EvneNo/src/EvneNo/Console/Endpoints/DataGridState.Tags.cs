using System;
using EvneNo.Console.Reports;
using EvneNo.Console.Reports.Filtering;
using EvneNo.Console.Security;
using EvneNo.Data.SqlBuilder;

namespace EvneNo.Console.Endpoints
{
	/// <summary>The tags filter of the grids, as SQL over the endpoints the user may see (the part other filters use).</summary>
	public abstract partial class DataGridState
	{
		internal static Pair<ISqlWhereClause, SqlFieldName> CreateTagsEndpointsFilterCondition(IFilterCondition condition, SqlFieldName field, SqlStatementCollection statements, DataDestination destination, UserInfo user, bool isPurging = false)
		{
			if (user == null)
				throw new ArgumentNullException("user");
			
			// ReSharper disable once MergeConditionalExpression
			// Resharper's version suggestion ruins the code readability.
			var filter = condition as IntListFilterCondition;
			
			if (filter == null)
				throw new ApplicationException("The filter condition has an invalid type.");

			var op = filter.Operator;
			var safeIds = ServicesRegistry.TagsHierarchy.GetSafeIds(user.Permissions, op == ListConditionOperator.Contains || op == ListConditionOperator.DoesNotContain ? filter.Value : null, destination);
			var sqlData = EndpointsDataHandler.GenerateAllowedEndpointsSqlData(safeIds, field, destination, true, user, null, isPurging);
			// The allowed-endpoint statements must run before the condition that refers to them,
			// so they go at the start of the batch.
			statements.Insert(0, sqlData.Statements);

            return new Pair<ISqlWhereClause, SqlFieldName>(sqlData.CreateCondition(op), field);
		}
	}
}

using System.Collections.Generic;

namespace EvneNo.Data.SqlBuilder
{
    /// <summary>The joins of a statement (<see cref="SqlClauseWithWhere.Joins"/>): a join added here joins the statement.</summary>
    public sealed class DbJoins
    {
        readonly List<ISqlJoin> joins;

        DbJoins(List<ISqlJoin> joins)
        {
            this.joins = joins;
        }

        public void Add(ISqlJoin join) => joins.Add(join);

        public static implicit operator DbJoins(List<ISqlJoin> joins) => joins == null ? null : new DbJoins(joins);
    }

    /// <summary>The WHERE of a statement (<see cref="SqlClauseWithWhere.Where"/>): a condition added here filters the statement.</summary>
    public sealed class DbWhere
    {
        readonly SqlConditions conditions;

        DbWhere(SqlConditions conditions)
        {
            this.conditions = conditions;
        }

        public SqlCondition Add(string field, SqlComparisonOperator comparisonOperator, object value) => conditions.Add(field, comparisonOperator, value);

        public static implicit operator DbWhere(SqlConditions conditions) => conditions == null ? null : new DbWhere(conditions);
    }
}

/*
 * Describes a join in which a child table's primary key is compared for equality with a fixed
 * foreign-key field of the parent.
 */
using System;
using EvneNo.Console.Endpoints;
using EvneNo.Data.SqlBuilder;

namespace EvneNo.Console.Reports.Data
{
	public class SqlSimpleJoinInfo : SqlJoinInfo
	{
		public SqlSimpleJoinInfo(SqlTableInfo parent, SqlFieldName foreignKey,
		                         SqlJoinType childJoinType = SqlJoinType.Inner)
			: base(parent, childJoinType)
		{
			if (foreignKey == null)
			{
				throw new ArgumentNullException(nameof(foreignKey));
			}

			ForeignKey = foreignKey;
		}

		public SqlFieldName ForeignKey { get; }

		protected override ISqlWhereClause CreateJoinCondition(SqlTableInfo childTable)
		{
			if (childTable == null)
			{
				throw new ArgumentNullException(nameof(childTable));
			}

			// The condition is the child's primary key equal to ForeignKey, and ForeignKey is
			// passed in Parameter value mode.
			return new SqlCondition(childTable.PrimaryKey, SqlComparisonOperator.Equal,
				ValueMode.Parameter, ForeignKey);
		}
	}
}

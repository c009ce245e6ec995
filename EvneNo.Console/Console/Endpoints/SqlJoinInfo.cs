/*
 * Describes how a child table links to its parent table. Subclasses supply the join condition, and
 * CreateJoin turns it into a SqlJoin for walking the tree in either direction.
 */
namespace EvneNo.Console.Endpoints
{
  using System;

  using EvneNo.Data.SqlBuilder;

  public abstract class SqlJoinInfo
  {
    internal SqlJoin CreateJoin(SqlTableInfo childTable, bool topToBottom)
    {
      ISqlWhereClause condition = CreateJoinCondition(childTable);
      // Going down the tree joins the child table with the configured join type. Going up joins
      // the parent table, always as an inner join, with the same condition.
      return topToBottom ?
        new SqlJoin(ChildJoinType, childTable.TableName, condition)
        : new SqlJoin(SqlJoinType.Inner, Parent.TableName, condition);
    }

    protected abstract ISqlWhereClause CreateJoinCondition(SqlTableInfo childTable);

    protected SqlJoinInfo(SqlTableInfo parent, SqlJoinType childJoinType = SqlJoinType.Inner)
    {
      if (parent == null)
      {
        throw new ArgumentNullException(nameof(parent));
      }

      Parent = parent;
      ChildJoinType = childJoinType;
    }

    public SqlTableInfo Parent { get; }

    public SqlJoinType ChildJoinType { get; }
  }
}

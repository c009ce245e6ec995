/*
 * Join link whose condition is a where clause given by the caller, instead of one built from key
 * fields.
 */
namespace EvneNo.Console.Endpoints
{
  using System;
  
  using EvneNo.Data.SqlBuilder;

  public class SqlComplexJoinInfo : SqlJoinInfo
  {
    readonly ISqlWhereClause condition;

    public SqlComplexJoinInfo(SqlTableInfo parent, ISqlWhereClause condition
      , SqlJoinType childJoinType = SqlJoinType.Inner)
      : base(parent, childJoinType)
    {
      if (condition == null)
      {
        throw new ArgumentNullException(nameof(condition));
      }
      this.condition = condition;
    }

    /// <summary>
    /// The childTable argument is ignored. The same condition object is returned for every join
    /// built from this link.
    /// </summary>
    protected override ISqlWhereClause CreateJoinCondition(SqlTableInfo childTable)
    {
      return condition;
    }
  }
}

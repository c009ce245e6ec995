/*
 * Node of a table tree, identified by its primary key field. Creating a node with a parent join
 * appends it to that parent's Children, so the tree is built just by creating parents before their
 * children.
 */
namespace EvneNo.Console.Endpoints
{
  using System;
  using System.Collections.Generic;
  
  using EvneNo.Console.Reports.Data;
  using EvneNo.Data.SqlBuilder;

  public class SqlTableInfo
  {
    public SqlTableInfo(SqlFieldName primaryKey, SqlJoinInfo parentJoin = null)
    {
      if (primaryKey == null)
      {
        throw new ArgumentNullException(nameof(primaryKey));
      }

      PrimaryKey = primaryKey;
      ParentJoin = parentJoin;

      Children = new List<SqlTableInfo>();

      if (parentJoin != null)
      {
        // This is the only place Children is filled, so every node built with a join shows up
        // under its parent.
        parentJoin.Parent.Children.Add(this);
      }
    }

    /// <summary>
    /// Shorthand that links to the parent through the given foreign key field of this table.
    /// </summary>
    public SqlTableInfo(SqlFieldName primaryKey, SqlTableInfo parent, SqlFieldName foreignKey
      , SqlJoinType childJoinType = SqlJoinType.Inner)
      : this(primaryKey, new SqlSimpleJoinInfo(parent, foreignKey, childJoinType))
    {
    }

    public List<SqlTableInfo> Children { get; }

    public bool HasParent => ParentJoin != null;

    public SqlJoin CreateJoin(bool topToBottom)
    {
      // A root node has no join to its parent, so asking it for one throws.
      if (!HasParent)
      {
        throw new InvalidOperationException();
      }

      return ParentJoin.CreateJoin(this, topToBottom);
    }

    public SqlFieldName PrimaryKey { get; }

    public SqlJoinInfo ParentJoin { get; }

    public string TableName => PrimaryKey.TableName;
  }
}

/*
 * Exposes filter configuration, maps a filter id to an SQL field name, turns a filter condition
 * into a where-clause paired with a field, and builds the table hierarchy.
 */
using EvneNo.Console.Endpoints;
using EvneNo.Console.Reports.Filtering;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;
using System.Collections.Generic;

namespace EvneNo.Console.DataFiltering {
  public interface IFilterInfoProvider {
    List<FilterConfigInfo> FilterConfig { get; }

    SqlFieldName GetFilterInfo(string id);

    Pair<ISqlWhereClause, SqlFieldName> ProcessFilterSql(IFilterCondition condition, ISqlWhereClause clause, SqlStatementCollection statements);

    SqlTableInfoHierarchy CreateTablesHierarchy();
  }
}

/*
 * Extension methods turn an IFilterInfoProvider's filter configuration into SQL. GetFilterConfig
 * and GetDistinctValues delegate to FilterConfigInfo for visible items and list values, and
 * BuildFilter turns a grid filter into a FilterGroup. BuildFilterConditions maps each column the
 * group uses to the provider's definition and lets FilterConfigInfoConditionsCreator build the
 * clauses. Each clause passes through the provider's ProcessFilterSql, which may rewrite it into
 * an EXISTS subquery using the Convert helpers here. BuildFilterConditionsAndJoins then adds joins
 * for the tables of every used field and attaches the combined condition to a statement's WHERE
 * clause.
 */
using EvneNo.Console.Reports;
using EvneNo.Console.Reports.Filtering;
using EvneNo.Console.Security;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace EvneNo.Console.DataFiltering
{
    public static class FilterInfoProviderHelper
    {
        public static List<FilterItem> GetFilterConfig(this IFilterInfoProvider provider, ValuesListCache valuesListCache, UserInfo user, FilterDestination filterDestination)
        {
            if (provider == null) throw new ArgumentNullException(nameof(provider));

            return FilterConfigInfo.GetFilterConfig(provider.FilterConfig, valuesListCache, user, filterDestination);
        }

        /// <summary>
        /// Unlike the overload above, which takes the caller's cache (null gives every item
        /// unfiltered), this one uses a fresh ValuesListCache(false) per call and defaults to the
        /// Purging destination.
        /// </summary>
        public static List<FilterItem> GetFilterConfig(this IFilterInfoProvider provider, UserInfo user, FilterDestination filterDestination = FilterDestination.Purging)
        {
            if (provider == null) throw new ArgumentNullException(nameof(provider));

            return FilterConfigInfo.GetFilterConfig(provider.FilterConfig, new ValuesListCache(false), user, filterDestination);
        }

        public static List<NameValuePair<object>> GetDistinctValues(this IFilterInfoProvider provider, string filterId, UserInfo user = null)
        {
            if (provider == null) throw new ArgumentNullException(nameof(provider));

            var fi = provider.FilterConfig.FirstOrDefault(i => i.Item.Id == filterId);
            // A missing id leaves fi null, so the null-conditional comparison fails and null is
            // returned, the same as for a non-list item.
            if (fi?.Item.Type != FilterItemType.List)
            {
                return null;
            }

            using (var db = DbHelper.Create())
            {
                db.BeginTransaction(IsolationLevel.ReadUncommitted, false);
                // No reports definition is passed, so LoadData fetches one itself when the item
                // has no source yet.
                var values = fi.LoadData(db, new ValuesListCache(true), user);
                db.CommitTransaction(true);
                return values;
            }
        }

        public static FilterGroup BuildFilter(this IFilterInfoProvider provider, GridFilter filter)
        {
            if (provider == null) throw new ArgumentNullException(nameof(provider));

            if (filter == null || !filter.IsSet)
            {
                return null;
            }

            // A null cache selects the first overload, which returns every configured item with no
            // database access, permission check or Hidden filtering.
            var filterConfig = provider.GetFilterConfig(null, UserInfo.Create(UserInfoInitializeModes.Basic), FilterDestination.Data);

            // The resolver ignores the value and maps a field id to the configured item with that
            // id, or to null.
            return filter.BuildFilter(filterConfig, (field, itemValue) => provider.FilterConfig.FirstOrDefault(c => c.Item.Id == field)?.Item);
        }

        public static SqlStatementCollection BuildFilterConditionsAndJoins(this IFilterInfoProvider provider, FilterGroup filter, SqlClauseWithWhere sql, bool useMnemonics = true)
        {
            if (provider == null) throw new ArgumentNullException(nameof(provider));
            if (sql == null) throw new ArgumentNullException(nameof(sql));

            // Date conditions in the group are switched to mnemonics before any SQL is built from
            // it.
            if (useMnemonics)
            {
                DateFilterCondition.SetUseMnemonics(filter);
            }

            var result = new SqlStatementCollection(true);

            var statements = new SqlStatementCollection(true);
            // Joins go straight into sql.Joins, so the caller's statement gains them as a side
            // effect.
            var togetherResult = provider.BuildFilterConditionsAndJoins(filter, statements, sql.Joins);

            // Statements gathered while building conditions come first and sql itself last, so
            // those statements precede the main query in the returned collection.
            result.AddRange(statements);

            // When the filter yields no condition, sql is still added with its WHERE clause
            // unchanged.
            if (togetherResult != null)
            {
                sql.Where.Add(togetherResult.First);
            }
            
            result.Add(sql);

            return result;
        }

        public static Pair<SqlConditions, List<ISqlJoin>> BuildFilterConditionsAndJoins(this IFilterInfoProvider provider, FilterGroup filter, SqlStatementCollection statements, List<ISqlJoin> sqlJoins = null)
        {
            if (provider == null) throw new ArgumentNullException(nameof(provider));

            var conditions = provider.BuildFilterConditions(filter, statements);

            if (conditions?.First == null)
            {
                return null;
            }

            // A caller that passes no join list receives a new list holding only the joins added
            // here.
            if (sqlJoins == null)
            {
                sqlJoins = new List<ISqlJoin>();
            }

            // Tables come from every used field, including fields that ProcessFilterSql reported
            // while clauses were built.
            provider.CreateTablesHierarchy()
                .AddJoins(sqlJoins, conditions.Second.Select(f => f.TableName).ToList());

            return new Pair<SqlConditions, List<ISqlJoin>>(conditions.First, sqlJoins);
        }

        public static Pair<SqlConditions, List<SqlFieldName>> BuildFilterConditions(this IFilterInfoProvider provider, FilterGroup filter, SqlStatementCollection statements)
        {
            // This check runs before the provider check, so a null or empty filter returns null
            // even when provider is null.
            if (filter == null || !filter.IsSetAfterCleanUp())
            {
                return null;
            }

            if (provider == null) throw new ArgumentNullException(nameof(provider));

            var availableColumns = new Dictionary<string, string>();
            var usedFields = new List<SqlFieldName>();

            // Columns the provider has no definition for are dropped silently, and each definition
            // is recorded once as a used field.
            foreach (var column in filter.GetUsedColumns())
            {
                var filterInfo = provider.GetFilterInfo(column);
                if (filterInfo != null)
                {
                    availableColumns[column] = filterInfo;
                    usedFields.AddUnique(filterInfo);
                }
            }

            if (availableColumns.Count == 0)
            {
                return null;
            }

#pragma warning disable CC0021 // Use nameof
            // Every clause the creator builds goes through the provider's ProcessFilterSql, which
            // may replace it. Any extra field it reports joins usedFields, so that field's table
            // is joined too. The closure shares usedFields with the returned pair, and
            // CreateConditions runs before the pair is made, so these additions appear in the
            // result.
            var additionalProcessing = new Func<IFilterCondition, ISqlWhereClause, ISqlWhereClause>((condition, clause) =>
            {
                var result = provider.ProcessFilterSql(condition, clause, statements);
                if (result.Second != null)
                {
                    usedFields.AddUnique(result.Second);
                }
                return result.First;
            });
#pragma warning restore CC0021 // Use nameof

            var sqlConditions = filter.CreateConditions(new FilterConfigInfoConditionsCreator(availableColumns, additionalProcessing));
            return new Pair<SqlConditions, List<SqlFieldName>>(sqlConditions, usedFields);
        }

        /// <summary>
        /// Builds a correlated subquery over innerColumn's table with innerColumn equal to
        /// outerColumn. Contains gives EXISTS with filterColumn IN the listed values and
        /// DoesNotContain gives NOT EXISTS with the same IN. IsNotEmpty gives EXISTS with no IN,
        /// and any other operator gives NOT EXISTS with no IN. Only an IListFilterCondition is
        /// accepted.
        /// </summary>
        public static Pair<ISqlWhereClause, SqlFieldName> ConvertListConditionToExists(IFilterCondition condition,
            SqlFieldName innerColumn, SqlFieldName outerColumn, SqlFieldName filterColumn, string alias = null, Action<SqlSelect> processSql = null)
        {
            if (innerColumn == null) throw new ArgumentNullException(nameof(innerColumn));
            if (filterColumn == null) throw new ArgumentNullException(nameof(filterColumn));

            if (!(condition is IListFilterCondition listCondition))
            {
                throw new ApplicationException("The filter condition has an invalid type for the applied action filter.");
            }

            var subquery = new SqlSelect(innerColumn.Table)
            {
                FromAlias = alias
            };
            subquery.AddField("*", null);
            // With an alias, innerColumn is qualified by it so the correlation refers to the
            // aliased inner table rather than the outer row.
            subquery.Where.Add(alias.IsNullOrEmpty() ? innerColumn : SqlHelper.GetFieldName(alias, innerColumn), SqlComparisonOperator.Equal, ValueMode.AsFields, outerColumn);
            // processSql may adjust the subquery before the IN test is appended.
            processSql?.Invoke(subquery);

            if (listCondition.Operator == ListConditionOperator.Contains || listCondition.Operator == ListConditionOperator.DoesNotContain)
            {
                // filterColumn takes the alias only when it belongs to the same table object as
                // innerColumn; a column of another table stays unqualified.
                subquery.Where.Add(alias.IsNullOrEmpty() || !ReferenceEquals(filterColumn.Table, innerColumn.Table) ?
                        filterColumn : SqlHelper.GetFieldName(alias, filterColumn),
                    SqlComparisonOperator.In, listCondition.ValueMode, listCondition.Value);
            }

            var clause = new SqlCondition(subquery.ToString(),
                listCondition.Operator == ListConditionOperator.Contains ||
                listCondition.Operator == ListConditionOperator.IsNotEmpty ? SqlComparisonOperator.Exists : SqlComparisonOperator.NotExists);
            // The null second item reports no additional used field to BuildFilterConditions.
            return new Pair<ISqlWhereClause, SqlFieldName>(clause, null);
        }

        /// <summary>
        /// IS NULL becomes NOT EXISTS with only the correlation, meaning no related row exists. Any
        /// other operator is copied into the subquery under EXISTS, so Status = 3 becomes EXISTS
        /// (SELECT * FROM inner table WHERE inner = outer AND Status = 3).
        /// </summary>
        public static Pair<ISqlWhereClause, SqlFieldName> ConvertConditionToExists(SqlCondition condition, SqlFieldName innerColumn, SqlFieldName outerColumn, Action<SqlSelect> processSql = null)
        {
            if (condition == null) throw new ArgumentNullException(nameof(condition));
            if (innerColumn == null) throw new ArgumentNullException(nameof(innerColumn));
            if (outerColumn == null) throw new ArgumentNullException(nameof(outerColumn));

            var subquery = new SqlSelect(innerColumn.Table);
            subquery.AddField("*", null);
            subquery.Where.Add(innerColumn, SqlComparisonOperator.Equal, ValueMode.AsFields, outerColumn);
            processSql?.Invoke(subquery);
            if (condition.ComparisonOperator != SqlComparisonOperator.IsNull)
            {
                subquery.Where.Add(condition.Field, condition.ComparisonOperator, condition.ValueMode, condition.Values);
            }

            var clause = new SqlCondition(subquery.ToString(),
                condition.ComparisonOperator == SqlComparisonOperator.IsNull ?
                    SqlComparisonOperator.NotExists : SqlComparisonOperator.Exists);
            return new Pair<ISqlWhereClause, SqlFieldName>(clause, null);
        }

        /// <summary>
        /// Applies convert to a single condition, or to each member of a flat group while keeping
        /// the group's Aggregate and Top. A group holding anything but a plain SqlCondition throws
        /// an ApplicationException naming the filter. Other clause types are returned unchanged,
        /// and an empty filterName also throws ArgumentNullException.
        /// </summary>
        public static Pair<ISqlWhereClause, SqlFieldName> ProcessFilterClauseWithConvert(string filterName, ISqlWhereClause clause, Func<SqlCondition, ISqlWhereClause> convert)
        {
            if (filterName.IsNullOrEmpty())
            {
                throw new ArgumentNullException(nameof(filterName));
            }
            if (convert == null)
            {
                throw new ArgumentNullException(nameof(convert));
            }

            if (clause is SqlCondition condition)
            {
                return new Pair<ISqlWhereClause, SqlFieldName>(convert(condition), null);
            }

            if (clause is SqlConditions conditions)
            {
                var newConditions = new SqlConditions(conditions.Aggregate, conditions.Top);

                foreach (var c in conditions)
                {
                    if (!(c is SqlCondition newCondition))
                    {
                        throw new ApplicationException($@"Unexpected SQL clause type for {filterName} filter.");
                    }
                    newConditions.Add(convert(newCondition));
                }

                return new Pair<ISqlWhereClause, SqlFieldName>(newConditions, null);
            }

            return new Pair<ISqlWhereClause, SqlFieldName>(clause, null);
        }
    }

    /// <summary>
    /// Builds clauses for a FilterGroup from a map of condition names to column definitions and
    /// passes each clause to the processor.
    /// </summary>
    internal class FilterConfigInfoConditionsCreator : BaseConditionsCreator
    {
        private readonly Dictionary<string, string> columnsDefinitions;
        private readonly Func<IFilterCondition, ISqlWhereClause, ISqlWhereClause> processor;

        public FilterConfigInfoConditionsCreator(Dictionary<string, string> columnsDefinitions, Func<IFilterCondition, ISqlWhereClause, ISqlWhereClause> processor)
        {
            this.columnsDefinitions = columnsDefinitions ?? throw new ArgumentNullException(nameof(columnsDefinitions));
            this.processor = processor ?? throw new ArgumentNullException(nameof(processor));
        }

        protected override ISqlWhereClause CreateConditionInternal(IFilterCondition condition, FilterGroup topParent)
        {
            if (condition == null)
            {
                throw new ArgumentNullException(nameof(condition));

            }

            // A condition whose name was not among the mapped columns yields no clause.
            if (!columnsDefinitions.TryGetValue(condition.Name, out var columnDefinition))
            {
                return null;
            }
            // The condition renders its SQL against the mapped column definition, and the
            // processor may then replace that clause.
            var clause = condition.CreateCondition(columnDefinition);
            return processor == null ? clause : processor(condition, clause);
        }
    }
}

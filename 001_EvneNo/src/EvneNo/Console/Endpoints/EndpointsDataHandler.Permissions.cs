using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;
using EvneNo.Console.Security;
using EvneNo.Console.Data;
using EvneNo.Console.Reports.Filtering;
using EvneNo.Console.Reports;
using EvneNo.Console.DataFiltering;

namespace EvneNo.Console.Endpoints
{
    /// <summary>The endpoints a user may see or export, as SQL (the part of the handler that reports and filters use).</summary>
    public static partial class EndpointsDataHandler
    {
        public class AllowedEndpointsSqlData
        {
            public AllowedEndpointsSqlData(SqlStatementCollection statements, SqlJoin join, SqlTable table, string tableAlias)
            {
                this.Statements = statements;
                this.Join = join;
                this.Table = table;
                this.TableAlias = tableAlias;
            }

            public SqlStatementCollection Statements { get; private set; }
            public SqlJoin Join { get; }
            public SqlTable Table { get; private set; }
            public string TableAlias { get; private set; }

            public SqlCondition CreateCondition(ListConditionOperator conditionOperator)
            {
                // Builds a subquery over the joined temp table with the join conditions as its
                // WHERE; Contains and IsNotEmpty map to EXISTS, every other operator to NOT
                // EXISTS.
                SqlSelect ifNotExists = new SqlSelect(Join.TableName);
                ifNotExists.AddField("*");
                ifNotExists.Where.Add(Join.Conditions);
                string selectStatement = ifNotExists.ToString();

                return new SqlCondition(selectStatement, (conditionOperator == ListConditionOperator.Contains || conditionOperator == ListConditionOperator.IsNotEmpty) ? SqlComparisonOperator.Exists : SqlComparisonOperator.NotExists);
            }
        }

        /// <summary>
        /// Gets the endpoint permissions required for the data destination.
        /// </summary>
        /// <param name="destination">The data destination.</param>
        /// <returns>The required permissions.</returns>
        public static EndpointPermissions GetPermissionsByDestination(DataDestination destination)
        {
            // Every destination other than View requires the Export permission.
            if (destination != DataDestination.View)
                return EndpointPermissions.Export;

            return EndpointPermissions.View;
        }

        public static AllowedEndpointsSqlData GenerateAllowedEndpointsSqlData(IList<int> ids, string field, DataDestination destination = DataDestination.View, bool tags = true, UserInfo userInfo = null, string tableSuffix = null, bool handleEndpointsListFilter = false)
        {
            AssertionException.IfArgumentNull(ids, "ids");
            // Duplicate ids are removed so they neither repeat inserts into the primary-keyed temp
            // table nor repeat tag ids.
            ids = ids.Distinct().ToList();

            // Without a caller-supplied user, the current user's permissions are loaded.
            if (userInfo == null)
                userInfo = UserInfo.Create(UserInfoInitializeModes.Permissions);

            SqlStatementCollection statements = new SqlStatementCollection(true) { Nested = true };

            // A fresh GUID suffix, formatted with no dashes, keeps temp table names distinct when
            // no suffix is given; callers that pass a suffix must keep it unique within one batch.
            string inSuffix = tableSuffix ?? Guid.NewGuid().ToString("N");
            SqlTable table = new SqlTempTable("EndpointsIds" + inSuffix, false, true);
            // The Id column is the primary key, so each endpoint id can be inserted only once.
            table.Add(new SqlTableColumn(DbSchema.FuncConsoleGetAllowedEndpointsByTags.Id.FieldName, SqlDbType.Int) { PrimaryKey = true });
            statements.Add(table);

            EndpointPermissions requestedPermissions = GetPermissionsByDestination(destination);

            string tableAlias;
            // With tags, ids are tag ids and the permission filtering is done by the database
            // function; without tags, ids are endpoint ids filtered here against the user's
            // endpoint permissions.
            if (tags)
            {
                SqlStatementCollection tagsStatements = new SqlStatementCollection(true) { Nested = true };
                SqlTableVariable tagsIdsTable = SqlHelper.ToTable(ids).CreateStatements("TagsIds" + inSuffix, tagsStatements);

                SqlInsert insertIds = new SqlInsert(table);
                SqlFuncCall funcCall = new SqlFuncCall(
                    DbSchema.FuncConsoleGetAllowedEndpointsByTags.FuncName,
                    tagsIdsTable.TableName,
                    userInfo.Id.HasValue ? userInfo.Id.Value.ToString() : null,
                    userInfo.UsersService,
                    (int)requestedPermissions);
                // The first argument is the table variable's name and must be emitted as a field
                // reference, not as a quoted string value.
                funcCall.Values[0].Second = ValueMode.Field;

                SqlSelect select = new SqlSelect(funcCall.ToString());
                select.SetAsTableSource(insertIds);

                if (handleEndpointsListFilter)
                {
                    Pair<FilterItemValueGroup, string> endpointsListFilter = GetEndpointsListFilter();
                    if (endpointsListFilter != null)
                    {
                        // The filter needs the Endpoints table, so the select is narrowed to the
                        // Id column and joined to Endpoints under the function's table alias.
                        select.Fields.Clear();
                        select.Fields.Add(DbSchema.FuncConsoleGetAllowedEndpointsByTags.Id);
                        select.FromAlias = DbSchema.FuncConsoleGetAllowedEndpointsByTags.RawTableName;
                        select.Joins.Add(new SqlJoin(DbSchema.Endpoints, DbSchema.FuncConsoleGetAllowedEndpointsByTags.Id, DbSchema.Endpoints.Id));

                        SqlStatementCollection filterStatements = ApplyEndpointsListFilter(select, endpointsListFilter, userInfo);

                        if (!filterStatements.IsEmpty())
                        {
                            filterStatements.Nested = true;
                            // Statements produced by the filter must run before the insert that
                            // uses them, so they are placed at the front.
                            tagsStatements.Insert(0, filterStatements);
                        }
                    }
                }

                tagsStatements.Add(insertIds);
                statements.AddRange(tagsStatements);
            }
            else if (ids.Count > 0)
            {
                PermissionsDictionary<int, EndpointPermissions> dict = userInfo.Permissions.AsDictionary<EndpointPermissions>(PermissionType.Endpoint);

                foreach (int id in ids)
                {
                    EndpointPermissions? idPermissions = dict.Check(id);
                    // An endpoint with no explicit permission entry is allowed; one with an entry
                    // must include every requested flag.
                    if (!idPermissions.HasValue || idPermissions.Value.HasFlag(requestedPermissions))
                    {
                        SqlInsert insert = new SqlInsert(table.TableName);
                        insert.AddField(DbSchema.FuncConsoleGetAllowedEndpointsByTags.Id.FieldName, id);
                        statements.Add(insert);
                    }
                }
            }

            tableAlias = table.Name;
            // The join matches the temp table's Id column to the caller's field, restricting the
            // outer query to allowed endpoints.
            return new AllowedEndpointsSqlData(statements, new SqlJoin(table.GetWithAlias(tableAlias), SqlHelper.GetFieldName(tableAlias, DbSchema.FuncConsoleGetAllowedEndpointsByTags.Id), field), table, tableAlias);
        }

        public static bool HasEndpointsListFilter()
        {
            return GetEndpointsListFilter() != null;
        }

        private static Pair<FilterItemValueGroup, string> GetEndpointsListFilter()
        {
            // get the filter from the cache
            Pair<FilterItemValueGroup, string> filterCached = ServicesRegistry.Cache.GetUser<Pair<FilterItemValueGroup, string>>("EndpointsListFilter", () => new Pair<FilterItemValueGroup, string>());
            // The cache default is an empty pair, so both parts being null means no filter was
            // set.
            if (filterCached.First == null && filterCached.Second == null)
                return null;

            return filterCached;
        }

        private static SqlStatementCollection ApplyEndpointsListFilter(SqlSelect sqlSelect, Pair<FilterItemValueGroup, string> filter, UserInfo userInfo)
        {
            AssertionException.IfArgumentNull(sqlSelect, "sqlSelect");

            // empty filter check
            if (filter == null || (filter.First == null && string.IsNullOrEmpty(filter.Second)))
                return null;

            if (userInfo == null)
                userInfo = UserInfo.Create(UserInfoInitializeModes.Basic);

            // A structured filter group takes precedence over the plain text; the text is applied
            // as a LIKE on the endpoint name only when the group is empty.
            if (!filter.First.IsEmpty())
            {
                EndpointsFilterInfoProvider infoProvider = new EndpointsFilterInfoProvider(userInfo);
                FilterGroup queryFilter = filter.First.BuildFilter(FilterInfoProviderHelper.GetFilterConfig(infoProvider, null, userInfo, FilterDestination.Data));

                if (queryFilter != null)
                {
                    SqlStatementCollection filterStatements = FilterInfoProviderHelper.BuildFilterConditionsAndJoins(infoProvider, queryFilter, sqlSelect, true);
                    // The last built statement is dropped and the rest returned only when there
                    // are at least two; otherwise nothing is returned and only conditions added to
                    // the select remain.
                    if (filterStatements.Count > 1)
                    {
                        filterStatements.RemoveAt(filterStatements.Count - 1);
                        return filterStatements;
                    }
                }
            }
            else
            { 
                // apply simple text filtering
                sqlSelect.Where.Add(DbSchema.Endpoints.Name, SqlComparisonOperator.Like, filter.Second);
            }

            return null;
        }
    }
}

/*
 * List-of-integers filter condition with two extra behaviours: it expands special tokens in a
 * column definition into permission-based SQL, and it supports bit-flag columns. TokensReplacement
 * checks the definition for known tokens in a fixed order; when one matches, it adds setup
 * statements such as temporary id tables to the start of config.CurrentResult and returns an
 * EXISTS or NOT EXISTS style condition. When IsFlags is set, CreateCondition ORs the list into a
 * single mask and tests the column with a bitwise AND; otherwise it defers to the
 * ListFilterCondition base.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using EvneNo.Console.Data;
using EvneNo.Console.Endpoints;
using EvneNo.Console.Reports.Entities;
using EvneNo.Console.Security;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;
using System.Runtime.Serialization;

namespace EvneNo.Console.Reports.Filtering
{
    [DataContract(Name = "List", Namespace = "http://www.evneno.com")]
    public class IntListFilterCondition : ListFilterCondition<int>
    {
        /// <summary>
        /// Token names searched for in a filter's SQL definition; each one selects a different
        /// permission-based replacement in TokensReplacement.
        /// </summary>
        private const string AllowedEndpointsToken = "ALLOWED_ENDPOINTS";
        private const string AllowedEndpointsByTagsToken = "ALLOWED_ENDPOINTS_BY_TAGS";
        private const string LocationsPermissionsToken = "LOCATIONS_PERMISSIONS";
        private const string AllowedTagsToken = "ALLOWED_TAGS";
        private const string AllowedTopTagsToken = "ALLOWED_TOP_TAGS";

        public IntListFilterCondition()
            : base()
        {
        }

        public IntListFilterCondition(Filter filter)
            : base(filter)
        {
            if (filter == null)
            {
                throw new ArgumentNullException("filter");
            }

            // Without List metadata IsFlags stays false and the plain list logic applies.
            if (filter.List != null)
            {
                this.IsFlags = filter.List.IsEnumFlags;
            }
        }

        public IntListFilterCondition(string name)
            : base(name)
        {
        }

        protected override string TokensReplacement(RuntimeConfig config, string definition)
        {
            if (config == null)
            {
                throw new ArgumentNullException("config");
            }

            // Deferred so the field declaration is only built by the branches that need it.
            Func<string> filterFieldDeclaration = () => Filter.GetFieldDeclaration(config);

            // Checked before the plain endpoints token, so when a definition contains both, the
            // by-tags branch wins.
            if (SqlTokenHandler.HasToken(definition, AllowedEndpointsByTagsToken))
            {
                // The selected tag ids are passed on only for Contains and DoesNotContain; for the
                // other operators null is passed instead.
                var tagsIds = config.TagsHierarchy.GetSafeIds(config.User.Permissions, Operator == ListConditionOperator.Contains || Operator == ListConditionOperator.DoesNotContain
                                                                                           ? Value : null, config.Destination);
                // Don't use session tag for Agents And Domain Controllers report, because difference between Agents And Domain Controllers
                // from Unagented is that they have to have at least 1 file that came via Add Data
                if (ExtraValue is int)
                {
                    tagsIds.Remove((int)ExtraValue);
                }

                var data = EndpointsDataHandler.GenerateAllowedEndpointsSqlData(tagsIds, filterFieldDeclaration(), config.Destination, true, config.User,
                    config.GetNextTableRef().ToString(), false);

                // The generated statements go to the start of the current result so the tables
                // they fill exist before the returned condition runs.
                config.CurrentResult.Add(new Statement<SqlStatementCollection>(data.Statements, StatementPlacement.Begin));

                return data.CreateCondition(Operator).ToString();
            }

            if (SqlTokenHandler.HasToken(definition, AllowedEndpointsToken))
            {
                // For these tokens the list Value is not used; only the user's permissions and the
                // operator decide the result.
                return BuildAllowedByIdSqlCondition("AllowedEndpointsIds", DbSchema.FuncReportsGetEndpointsForUser.FuncName,
                    DbSchema.FuncReportsGetEndpointsForUser.Id, config);
            }

            if (SqlTokenHandler.HasToken(definition, AllowedTagsToken) || SqlTokenHandler.HasToken(definition, AllowedTopTagsToken))
            {
                return BuildAllowedByIdSqlCondition("AllowedTagsIds", DbSchema.FuncReportsGetTagIdsForUser.FuncName, DbSchema.FuncReportsGetTagIdsForUser.Id, config);
            }

            if (SqlTokenHandler.HasToken(definition, LocationsPermissionsToken))
            {
                return OwnerAssignmentsHelper.BuildSqlConditions(config.User.Id, filterFieldDeclaration()).ToString();
            }

            // A definition with no known token is returned unchanged.
            return definition;
        }

        private string BuildAllowedByIdSqlCondition(string idsTableName, string functionName, SqlFieldName idField, RuntimeConfig config)
        {
            if (StringUtility.IsNullOrEmpty(idsTableName))
            {
                throw new ArgumentNullException("idsTableName");
            }

            if (StringUtility.IsNullOrEmpty(functionName))
            {
                throw new ArgumentNullException("functionName");
            }

            if (idField == null)
            {
                throw new ArgumentNullException("idField");
            }

            // Each call names its temporary table idsTableName plus the next table reference from
            // config, so calls within one query get separate tables.
            var statements = new SqlStatementCollection(true) { Nested = true };
            string tableRef = config.GetNextTableRef().ToString();

            var filterTable = new SqlTempTable(idsTableName + tableRef, false, true);
            filterTable.Add(new SqlTableColumn(idField.FieldName, System.Data.SqlDbType.Int) { PrimaryKey = true });
            statements.Add(filterTable);

            var insertIds = new SqlInsert(filterTable);
            var userInfo = config.User;
            // The function receives the user id as text, or null if the user has none, plus the
            // users service and the numeric permission level for the destination.
            var allowedEndpointsSelect = new SqlSelect(new SqlFuncCall(functionName, userInfo.Id.HasValue ? userInfo.Id.Value.ToString() : null, userInfo.UsersService, (int)EndpointsDataHandler.GetPermissionsByDestination(config.Destination)).ToString());
            allowedEndpointsSelect.SetAsTableSource(insertIds);
            statements.Add(insertIds);

            var tableName = filterTable.Name;
            // Placed at Begin so the temp table is created and filled before the condition that
            // reads it.
            config.CurrentResult.Add(new Statement<SqlStatementCollection>(statements, StatementPlacement.Begin));

            // Implement the ListConditionOperator here based on the not null condition result. 
            var condition = new SqlSelect(filterTable.GetWithAlias(tableName));
            condition.AddField("*");
            // Correlates the temp table id with the filtered field, so for example Contains yields
            // EXISTS (SELECT * FROM temp WHERE temp.id = field), which is true when the row's id
            // is among the allowed ids.
            condition.Where.Add(SqlHelper.GetFieldName(tableName, idField), SqlComparisonOperator.Equal, ValueMode.Verbatim, Filter.GetFieldDeclaration(config));

            return new SqlCondition(condition.ToString(),
                    Operator == ListConditionOperator.Contains || Operator == ListConditionOperator.IsNotEmpty ? SqlComparisonOperator.Exists : SqlComparisonOperator.NotExists).ToString();
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="IntListFilterCondition"/> is flags filter.
        /// </summary>
        /// <value><c>true</c> if flags; otherwise, <c>false</c>.</value>
        [SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms", MessageId = "Flags")]
        public bool IsFlags { get; set; }

        public override ValueMode ValueMode
        {
            get { return ValueMode.Verbatim; }
        }

        public override IFilterCondition Clone()
        {
            // IsFlags is set in the initializer because UpdateCopy copies only Filter, Operator
            // and Value.
            return UpdateCopy(new IntListFilterCondition{IsFlags = IsFlags});
        }

        public override ISqlWhereClause CreateCondition(string columnDefinition)
        {
            if (IsFlags)
            {
                // The values are ORed into one mask; for example [1, 4] gives 5, and an empty list
                // gives 0.
                int flagsValue = Value.Aggregate(0, (current, element) => current | element);

                SqlConditions conditions;
                SqlComparisonOperator lastOperator;

                switch (Operator)
                {
                    case ListConditionOperator.Contains:
                        // An empty mask makes Contains mean the column is exactly 0.
                        if (flagsValue == 0)
                        {
                            return new SqlCondition(columnDefinition, SqlComparisonOperator.Equal, 0);
                        }

                        // With mask 5 this becomes (column & 5) <> 0, which matches when any
                        // selected flag is set.
                        conditions = new SqlConditions(SqlLogicalOperator.And);
                        lastOperator = SqlComparisonOperator.NotEqual;
                        break;
                    case ListConditionOperator.DoesNotContain:
                        // NULL columns always count as not containing the flags; with mask 5 the
                        // result is column IS NULL OR (column & 5) = 0.
                        conditions = new SqlConditions(SqlLogicalOperator.Or) { { columnDefinition, SqlComparisonOperator.IsNull } };

                        // An empty mask makes DoesNotContain match NULL or any nonzero column.
                        if (flagsValue == 0)
                        {
                            conditions.Add(columnDefinition, SqlComparisonOperator.NotEqual, 0);
                            return conditions;
                        }

                        lastOperator = SqlComparisonOperator.Equal;
                        break;
                    case ListConditionOperator.IsEmpty:
                        return new SqlCondition(columnDefinition, SqlComparisonOperator.IsNull);
                    case ListConditionOperator.IsNotEmpty:
                        return new SqlCondition(columnDefinition, SqlComparisonOperator.IsNotNull);
                    default:
                        throw new ApplicationException("The list condition's operator value is invalid.");
                }

                conditions.Add(new SqlCondition(SqlCondition.GetBinaryAnd(columnDefinition, flagsValue), lastOperator, 0));
                return conditions;
            }

            // Non-flag lists use the base list comparison.
            return base.CreateCondition(columnDefinition);
        }
    }
}

/*
 * Configures the results grid over matches, their locations and match history: which tables are
 * joined, which columns are shown (masked or not), which filters exist and how some of them become
 * SQL, and which statements purge results. The protected overrides supply this configuration to
 * the DataGridState base. IsHistoryFilter from the base switches the root table, the timestamp and
 * count columns and several filter mappings, and GetPurgeSqlsInternal sets it from the filters it
 * receives. Filter names are MatchesFilterId values turned into strings. CreateFilterMap binds
 * each name to a field, and ProcessFilterSql rewrites the names whose plain field comparison is
 * not enough. The owner/assignee restriction for non-admin users comes from one helper, shared by
 * the default filter and the AllowResultAction column.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.RegularExpressions;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;
using EvneNo.Console.Config;
using EvneNo.Console.Data;
using EvneNo.Console.DataFiltering;
using EvneNo.Console.Export;
using EvneNo.Console.Reports;
using EvneNo.Console.Reports.Entities;
using EvneNo.Console.Reports.Filtering;
using EvneNo.Console.Security;
using EvneNo.Security;
using EvneNo.Console.ServiceTasks;
using EvneNo.Console.Workflow;

namespace EvneNo.Console.Endpoints
{
    public class ResultsGridState : DataGridState
    {
        /// <summary>
        /// When true, the Match column is masked whatever the endpoint unmask permissions are.
        /// Masking still only happens for users who pass the MatchMatchesColumn check in
        /// CreateDataColumnsConfig. The Match filter in ProcessFilterSql does not read this flag.
        /// </summary>
        public bool AlwaysMask { get; set; }

        /// <summary>
        /// Switches the MatchActionsReason filter between purge mode and grid mode. It changes the
        /// filter's label in CreateFilterConfig, the subquery shape in ProcessFilterSql and the
        /// field it maps to in CreateFilterMap.
        /// </summary>
        public bool IsPurgeMatches { get; set; }

        /// <summary>
        /// Builds a DELETE of MatchLocations rows that no Matches row points to. It uses a NOT
        /// EXISTS subquery correlated on Matches.MatchLocationId = MatchLocations.Id. Locations
        /// that still have at least one match are kept.
        /// </summary>
        public static ISqlClause GetDeleteAbandonedLocationsSql()
        {
            var selectSql = new SqlSelect(DbSchema.Matches);
            selectSql.AddField("*");
            // ValueMode.Constant makes the right side the outer MatchLocations.Id column reference
            // rather than a parameter value, so the subquery is correlated to each location being
            // deleted.
            selectSql.Where.Add(DbSchema.Matches.MatchLocationId, SqlComparisonOperator.Equals, ValueMode.Constant, DbSchema.MatchLocations.Id);

            var deleteSql = new SqlDelete(DbSchema.MatchLocations);
            deleteSql.SetBatchSize(0);
            deleteSql.Where.Add(selectSql.ToString(), SqlComparisonOperator.NotExists);
            return deleteSql;
        }

        /// <summary>
        /// Wraps a field in a dbo.conv_IdentityType call, defaulting to Matches.MatchTypeId. The
        /// same expression serves as the MatchType display column and as the left side of the
        /// MatchTypeName text filter. This keeps both working on the converted value rather than
        /// the raw id.
        /// </summary>
        public static SqlFuncCall CreateIdentityTypeFuncCall(SqlFieldName field = null)
        {
            return new SqlFuncCall("dbo.conv_IdentityType", ValueMode.Constant, (field ?? DbSchema.Matches.MatchTypeId).ToString());
        }

        /// <summary>
        /// Wraps a field in dbo.conv_MatchActions, defaulting to MatchDataHistory.ActionType. It is
        /// used for the ActionName column and the LastActionName filter.
        /// </summary>
        public static SqlFuncCall CreateActionNameFuncCall(SqlFieldName field = null)
        {
            return new SqlFuncCall("dbo.conv_MatchActions", ValueMode.Constant, (field ?? DbSchema.MatchDataHistory.ActionType).ToString());
        }

        /// <summary>
        /// Wraps a field in dbo.conv_WorkflowStatus, defaulting to MatchLocations.WorkflowStatus.
        /// It is used for the WorkflowStatusName column.
        /// </summary>
        public static SqlFuncCall CreateWorkflowStatusFuncCall(SqlFieldName field = null)
        {
            return new SqlFuncCall("dbo.conv_WorkflowStatus", ValueMode.Constant, (field ?? DbSchema.MatchLocations.WorkflowStatus).ToString());
        }

        /// <summary>
        /// Calls dbo.func_Console_GetCustomTypeName with an id field and a name field. These
        /// default to Matches.CustomTypeId and Matches.CustomTypeName. The CustomTypeName column
        /// and the CustomTypeName filter both use it.
        /// </summary>
        public static SqlFuncCall CreateGetCustomTypeNameFuncCall(SqlFieldName idField = null, SqlFieldName nameField = null)
        {
            return new SqlFuncCall("dbo.func_Console_GetCustomTypeName", ValueMode.Constant, (idField ?? DbSchema.Matches.CustomTypeId).ToString(), (nameField ?? DbSchema.Matches.CustomTypeName).ToString());
        }

        /// <summary>
        /// Chains to the full constructor with null settings and user, leaving the base to deal
        /// with those nulls.
        /// </summary>
        public ResultsGridState(DataDestination destination) : this(destination, null, null)
        {
        }

        public ResultsGridState(DataDestination destination, UserSettings settings, Security.UserInfo user) : base(destination, settings, user)
        {
        }

        /// <summary>
        /// Lists the tables the grid query joins, each with its parent and join key. In history
        /// mode MatchDataHistory is created without a parent and goes first. Matches then hangs off
        /// it through a compound join on IsDefault = 1 and MatchId = Matches.Id, so each history
        /// row is paired with its match. Otherwise Matches has no parent and history joins through
        /// Matches.LastActionId, so only the latest action row of each match is reached.
        /// </summary>
        protected override List<SqlTableInfo> CreateTablesHierarchy()
        {
            var ret = new List<SqlTableInfo>();
            SqlTableInfo matchesTable;
            SqlTableInfo historyTable;
            if (IsHistoryFilter)
            {
                historyTable = new SqlTableInfo(DbSchema.MatchDataHistory.Id);
                // Top = false groups the two join predicates as one sub-clause of the join, rather
                // than as a top-level condition list.
                var historyJoinConds = new SqlConditions { Top = false };
                historyJoinConds.Add(DbSchema.MatchDataHistory.IsDefault, SqlComparisonOperator.Equals, 1);
                historyJoinConds.Add(DbSchema.MatchDataHistory.MatchId, SqlComparisonOperator.Equals, ValueMode.Constant, DbSchema.Matches.Id);
                matchesTable = new SqlTableInfo(DbSchema.Matches.Id, new SqlComplexJoinInfo(historyTable, historyJoinConds));
                // In history mode the history table must already be in the list before Matches,
                // which references it.
                ret.Add(historyTable);
            }
            else
            {
                matchesTable = new SqlTableInfo(DbSchema.Matches.Id);
                historyTable = new SqlTableInfo(DbSchema.MatchDataHistory.Id, matchesTable, DbSchema.Matches.LastActionId);
            }
            // Locations always hang off Matches, so every other location-level table below reaches
            // Matches through this entry.
            var locationsTable = new SqlTableInfo(DbSchema.MatchLocations.Id, matchesTable, DbSchema.Matches.MatchLocationId);
            // MatchLocationDetails, MatchLocationsAssignmentsTitles and both pending-action tables
            // use left joins, so locations without details, assignees or pending actions still
            // appear. The remaining joins use the default join type of SqlTableInfo.
            ret.AddRange(new[]
            {
                matchesTable, locationsTable,
                new SqlTableInfo(DbSchema.MatchLocationDetails.MatchLocationId, locationsTable, DbSchema.MatchLocations.Id, SqlJoinType.Left),
                new SqlTableInfo(DbSchema.Endpoints.Id, locationsTable, DbSchema.MatchLocations.EndpointId),
                new SqlTableInfo(DbSchema.SourceEndpoints.Id, locationsTable, DbSchema.MatchLocations.SourceEndpointId),
                new SqlTableInfo(DbSchema.Users.Id, locationsTable, DbSchema.MatchLocations.UserId),
                new SqlTableInfo(DbSchema.LocationFileTypes.Id, locationsTable, DbSchema.MatchLocations.LocationFileTypeId),
                new SqlTableInfo(DbSchema.MatchLocationsAssignmentsTitles.MatchLocationId, locationsTable, DbSchema.MatchLocations.Id, SqlJoinType.Left),
                new SqlTableInfo(DbSchema.MatchLocationsClassificationsData.Id, locationsTable, DbSchema.MatchLocations.Id),
                new SqlTableInfo(DbSchema.LocationsResultsActions.ResultId, locationsTable, DbSchema.MatchLocations.Id, SqlJoinType.Left),
                new SqlTableInfo(DbSchema.MatchesResultsActions.ResultId, matchesTable, DbSchema.Matches.Id, SqlJoinType.Left)
            });
            // In non-history mode history is a child of Matches, so it is appended after Matches.
            if (!IsHistoryFilter)
            {
                ret.Add(historyTable);
            }
            return ret;
        }

        /// <summary>
        /// Endpoint-scoped behaviour in the base class keys on the location's endpoint, not the
        /// source endpoint.
        /// </summary>
        protected override SqlFieldName EndpointIdColumn => DbSchema.MatchLocations.EndpointId;

        /// <summary>
        /// Carries the current non-admin user's name and owner-assignment GUIDs, plus optional SQL
        /// conditions built from them.
        /// </summary>
        private class RequireOwnerAssignmentData
        {
            public string UserName { get; set; }
            public List<Guid> AssignmentGuids { get; set; }
            public SqlConditions Conditions { get; set; }
        }

        /// <summary>
        /// Returns null when there is no current user or the user is in the admin role. Callers
        /// read null as "no restriction". Otherwise it fills the user name and the assignment
        /// GUIDs. When buildSqlConditions is true it also builds OwnerAssignmentsHelper conditions
        /// against MatchLocations.Id, which only CreateDataColumnsConfig asks for.
        /// </summary>
        private static RequireOwnerAssignmentData RequireOwnerAssignmentRestriction(bool buildSqlConditions = false)
        {
            var ret = new RequireOwnerAssignmentData();

            var user = MembershipHelper.GetSystemUsersService().GetUser();
            if (user == null)
            {
                return null;
            }

            if (ServicesRegistry.AuthProvider.IsUserInAdminRole(user.Id))
            {
                return null;
            }
            ret.UserName = user.Name;
            ret.AssignmentGuids = OwnerAssignmentsHelper.GetOwnerAssignmentGuids(user.Id);

            if (buildSqlConditions)
            {
                ret.Conditions = OwnerAssignmentsHelper.BuildSqlConditions(ret.UserName, ret.AssignmentGuids, DbSchema.MatchLocations.Id);
            }

            return ret;
        }

        /// <summary>
        /// In View restriction mode, a non-admin user's filter gets an extra OR group before the
        /// base initialises the filter. A row passes when the file owner equals the user name or
        /// the location's assignee is among the user's assignment GUIDs. Adding it here, before
        /// base.InitializeFilter, lets the base see it like any user-chosen condition.
        /// </summary>
        protected override void InitializeFilter()
        {
            if (GlobalSettings.Current.Endpoints.OwnerAssignmentRestriction == OwnerAssigneeRestrictionType.View)
            {
                var restrictions = RequireOwnerAssignmentRestriction();
                if (restrictions != null)
                {
                    // A missing filter is created, so the restriction applies even when the user
                    // has set no filter at all.
                    if (Filter == null)
                    {
                        Filter = new FilterGroup();
                    }
                    // The false second argument is passed to FilterGroup together with the Or
                    // operator. The group is then added next to the user's own groups, so the
                    // restriction narrows whatever else is selected.
                    var orGroup = new FilterGroup(SqlLogicalOperator.Or, false);
                    orGroup.Conditions.Add(new StringFilterCondition(MatchesFilterId.Owner.ToString()) { Value = restrictions.UserName });
                    orGroup.Conditions.Add(new GuidListFilterCondition(MatchesFilterId.Assignee.ToString()) { Value = restrictions.AssignmentGuids });
                    Filter.Groups.Add(orGroup);
                }
            }
            base.InitializeFilter();
        }

        /// <summary>
        /// Defines the grid columns: each has a key, a source field, optional text and list filter
        /// ids, a permission and an optional select expression. The visible columns carry export
        /// titles and widths. The columns after the Hidden marker have neither filter ids nor
        /// export settings. AllowResultAction is appended last, and MatchId is added only in
        /// history mode.
        /// </summary>
        protected override List<DataColumnConfig> CreateDataColumnsConfig()
        {
            // AllowResultAction is a CASE that yields the boolean when all of conds hold. A
            // location qualifies when its source endpoint has a RegisteredId and, under an owner
            // restriction, the non-admin user owns it or is assigned to it.
            var allowResultActionField = new SqlBoolCaseSelectField(null, true);
            var conds = new SqlConditions(SqlLogicalOperator.And, false) { { DbSchema.SourceEndpoints.RegisteredId, SqlComparisonOperator.IsNotNull } };
            // Unlike InitializeFilter, this runs for any restriction type other than None. So a
            // user may see rows under a non-View restriction but still not be allowed actions on
            // them.
            if (GlobalSettings.Current.Endpoints.OwnerAssignmentRestriction != OwnerAssigneeRestrictionType.None)
            {
                var restrictions = RequireOwnerAssignmentRestriction(true);
                if (restrictions != null)
                {
                    conds.Add(restrictions.Conditions);
                }
            }
            allowResultActionField.AddWhen(conds);
            // ExtraTablesNeeded makes SourceEndpoints part of the query even when the
            // SourceEndpoint column itself is not selected, because the CASE reads its
            // RegisteredId.
            var ret = new DataColumnConfig("AllowResultAction", DbSchema.MatchLocations.Id, null, null, null, allowResultActionField)
            {
                ExtraTablesNeeded = { DbSchema.SourceEndpoints }
            };

            // Starts from the decrypted Match value. It is replaced below by a dbo.func_MaskMatch
            // call over that value and the match type.
            SqlSelectField matchColRef = new SqlDecryptSelectField(DbSchema.Matches.Match);
            // The decrypted value is masked when AlwaysMask is set, when grid data is shown
            // without the UnmaskView permission, or when exporting without UnmaskExport. For
            // example, an export by a user whose minimum endpoint permissions lack UnmaskExport
            // gets the masked expression.
            if (AlwaysMask || (Destination == DataDestination.Data && !MinEndpointPermissions.Value.HasFlag(EndpointPermissions.UnmaskView)) ||
                (Destination == DataDestination.Export && !MinEndpointPermissions.Value.HasFlag(EndpointPermissions.UnmaskExport)))
            {
                // The masking call is only built when the user passes the MatchMatchesColumn
                // check.
                if (ServicesRegistry.Authorization.Check(Permission.MatchMatchesColumn))
                {
                    matchColRef = new SqlSelectFuncField(new SqlFuncCall("dbo.func_MaskMatch", ValueMode.Constant, matchColRef.ToString(), DbSchema.Matches.MatchTypeId.ToString()), false);
                }
            }

            // DataHashType is only reported when a DataHash exists. A location with a type but no
            // hash yields NULL.
            var dataHashTypeField = new SqlCaseSelectField();
            dataHashTypeField.AddWhen(DbSchema.MatchLocationDetails.DataHash, SqlComparisonOperator.IsNotNull, DbSchema.MatchLocationDetails.DataHashType);
            dataHashTypeField.ElseValue = "NULL";

            // Timestamp uses the HistoryTimestamp filter in history mode, and Count switches
            // between the history row's Count and the match's LastCount. Classifications shows
            // Info in the grid and Names elsewhere, sorted by the Sort field. Its export title
            // gets a GMT marker from UIHelper depending on DisplayLocalTime.
            var cols = new List<DataColumnConfig>()
            {
                new DataColumnConfig("Timestamp", GetTimestampColumn(), IsHistoryFilter ? MatchesFilterId.HistoryTimestamp.ToString() : MatchesFilterId.Timestamp.ToString(),
                            null, Permission.TimestampMatchesColumn) { ExportConfig = new ExportColumnConfig(UIHelper.AddGmtToDateColumnTitle(Settings.Data.DisplayLocalTime, "Date/Time"), 12) },
                new DataColumnConfig("Endpoint", DbSchema.Endpoints.Name, MatchesFilterId.EndpointName.ToString(), MatchesFilterId.Endpoints.ToString(),
                            Permission.EndpointMatchesColumn) { ExportConfig = new ExportColumnConfig("Endpoint", 10) },
                new DataColumnConfig("SourceEndpoint", DbSchema.SourceEndpoints.Name, MatchesFilterId.SourceEndpointName.ToString(), MatchesFilterId.SourceEndpoints.ToString(),
                            Permission.EndpointMatchesColumn) { ExportConfig = new ExportColumnConfig("Source Endpoint", 10) },
                new DataColumnConfig("FileOwner", DbSchema.MatchLocationDetails.FileOwner, MatchesFilterId.Owner.ToString(), null,
                            Permission.FileOwnerMatchesColumn) { ExportConfig = new ExportColumnConfig("Owner", 10) },
                new DataColumnConfig("User", DbSchema.Users.Name, MatchesFilterId.SearchUserName.ToString(), MatchesFilterId.SearchUsers.ToString(),
                            Permission.UserMatchesColumn) { ExportConfig = new ExportColumnConfig("Search User", 10) },
                new DataColumnConfig("MatchType", DbSchema.Matches.MatchTypeId, MatchesFilterId.MatchTypeName.ToString(), MatchesFilterId.MatchTypes.ToString(),
                            Permission.MatchTypeMatchesColumn, new SqlSelectFuncField(CreateIdentityTypeFuncCall(), false)) { ExportConfig = new ExportColumnConfig("Data Type", 10) },
                new DataColumnConfig("CustomTypeName", DbSchema.Matches.CustomTypeName, MatchesFilterId.CustomTypeName.ToString(), null,
                            Permission.MatchTypeMatchesColumn, new SqlSelectFuncField(CreateGetCustomTypeNameFuncCall(), true)) { ExportConfig = new ExportColumnConfig("Sensitive Data Type Name", 15) },
                new DataColumnConfig("Match", DbSchema.Matches.Match, MatchesFilterId.Match.ToString(), null,
                            Permission.MatchMatchesColumn, matchColRef) { ExportConfig = new ExportColumnConfig("Match", 15) },
                new DataColumnConfig("Count", IsHistoryFilter ? DbSchema.MatchDataHistory.Count : DbSchema.Matches.LastCount, MatchesFilterId.Count.ToString(), null,
                            Permission.CountMatchesColumn) { ExportConfig = new ExportColumnConfig("Match Quantity", 6) { Alignment = FieldAlignment.Center } },
                new DataColumnConfig("Location", DbSchema.MatchLocations.Location, MatchesFilterId.Location.ToString(), null,
                            Permission.LocationMatchesColumn) { ExportConfig = new ExportColumnConfig("Location", 20) },
                new DataColumnConfig("LocationFileType", DbSchema.LocationFileTypes.Name, MatchesFilterId.LocationTypeName.ToString(), MatchesFilterId.LocationType.ToString(),
                            Permission.LocationFileTypeMatchesColumn) { ExportConfig = new ExportColumnConfig("Location Type", 10) },
                new DataColumnConfig("ActionName", DbSchema.MatchDataHistory.ActionType, MatchesFilterId.LastActionName.ToString(), MatchesFilterId.LastAction.ToString(),
                            Permission.ActionMatchesColumn, new SqlSelectFuncField(CreateActionNameFuncCall(), false)) { ExportConfig = new ExportColumnConfig("Action", 10) },
                new DataColumnConfig("Assignee", DbSchema.MatchLocationsAssignmentsTitles.Name, null, MatchesFilterId.Assignee.ToString(),
                            Permission.AssigneeMatchesColumn) { ExportConfig = new ExportColumnConfig("Assignee", 10) },
                new DataColumnConfig("WorkflowStatusName", DbSchema.MatchLocations.WorkflowStatus, null, MatchesFilterId.WorkflowStatus.ToString(),
                            Permission.WorkflowStatusMatchesColumn, new SqlSelectFuncField(CreateWorkflowStatusFuncCall(), false)) { ExportConfig = new ExportColumnConfig("Workflow Status", 10) },
                new DataColumnConfig("Classifications", Destination == DataDestination.Data ? DbSchema.MatchLocationsClassificationsData.Info : DbSchema.MatchLocationsClassificationsData.Names,
                            MatchesFilterId.ClassificationName.ToString(), MatchesFilterId.Classifications.ToString(),
                            Permission.ClassificationMatchesColumn, null, $"{DbSchema.MatchLocationsClassificationsData.Sort}") { ExportConfig = new ExportColumnConfig("Classification Names", 10) },

                //Hidden
                new DataColumnConfig("LocationId", DbSchema.MatchLocations.Id),
                new DataColumnConfig("LocationType", DbSchema.MatchLocations.LocationType),
                new DataColumnConfig("InternalLocationType", DbSchema.MatchLocations.InternalLocationType),
                new DataColumnConfig("ActionType", DbSchema.MatchDataHistory.ActionType, null, null, Permission.ActionMatchesColumn),
                new DataColumnConfig("DataHashType", DbSchema.MatchLocationDetails.DataHashType, null, null, null, dataHashTypeField),
                new DataColumnConfig("MatchTypeId", DbSchema.Matches.MatchTypeId, null, null, Permission.MatchTypeMatchesColumn),
                new DataColumnConfig("CustomTypeId", DbSchema.Matches.CustomTypeId, null, null, Permission.MatchTypeMatchesColumn),
                new DataColumnConfig("SearchId", DbSchema.MatchDataHistory.SearchId),
                new DataColumnConfig("WorkflowStatus", DbSchema.MatchLocations.WorkflowStatus, null, null, Permission.WorkflowStatusMatchesColumn),
                ret
            };
            // In history mode several history rows can share a match, so the match id is exposed
            // separately.
            if (IsHistoryFilter)
            {
                cols.Add(new DataColumnConfig("MatchId", DbSchema.MatchDataHistory.MatchId));
            }
            return cols;
        }

        /// <summary>
        /// Declares every filter the UI can offer, with its permission and where it applies: Data,
        /// Purging or All. Action, AppliedAction, HistoryTimestamp and MatchActionsReason apply to
        /// purging only, while LastAction and the two pending-action lists apply to grid data only.
        /// Entries marked Hidden, such as the name-based twins of list filters and
        /// EndpointId/SearchId, exist for programmatic use without being shown.
        /// </summary>
        protected override List<FilterConfigInfo> CreateFilterConfig()
        {
            var filterActionConfigInfo = FilterConfigInfo.FromEnum<MatchActions>(MatchesFilterId.Action.ToString(), "Action", Permission.ActionMatchesColumn, FilterDestination.Purging);
            var filterAppliedActionConfigInfo = FilterConfigInfo.FromEnum<MatchActions>(MatchesFilterId.AppliedAction.ToString(), "Applied Action", Permission.ActionMatchesColumn, FilterDestination.Purging);
            // AppliedAction stays hidden but remains a valid purge filter, which ProcessFilterSql
            // turns into a history-based condition.
            filterAppliedActionConfigInfo.Hidden = true;

            var result = new List<FilterConfigInfo>
            {
                new FilterConfigInfo(new FilterItem(FilterItemType.Date, MatchesFilterId.Timestamp, "Date/Time"), null, Permission.TimestampMatchesColumn, FilterDestination.Data),
                new FilterConfigInfo(new FilterItem(FilterItemType.Date, MatchesFilterId.HistoryTimestamp, "Date/Time"), null, Permission.TimestampMatchesColumn, FilterDestination.Purging),
                new FilterConfigInfo(new FilterItem(FilterItemType.String, MatchesFilterId.Owner, "Owner"), Permission.FileOwnerMatchesColumn, FilterDestination.All),
                new FilterConfigInfo(new FilterItem(FilterItemType.String, MatchesFilterId.SearchUserName, "Search User Name"), Permission.UserMatchesColumn, FilterDestination.All),
                FilterConfigInfo.FromDbTable(MatchesFilterId.SearchUsers, "Search Users", DbSchema.Users, Permission.UserMatchesColumn, FilterDestination.All),
                FilterConfigInfo.FromDbTable(MatchesFilterId.Tags, "Tags", DbSchema.Tags),
                new FilterConfigInfo(new FilterItem(FilterItemType.String, MatchesFilterId.EndpointName, "Endpoint Name"), Permission.EndpointMatchesColumn, FilterDestination.All),
                FilterConfigInfo.FromDbTable(MatchesFilterId.Endpoints, "Endpoints", DbSchema.Endpoints, Permission.EndpointMatchesColumn, FilterDestination.All),
                new FilterConfigInfo(new FilterItem(FilterItemType.String, MatchesFilterId.SourceEndpointName, "Source Endpoint Name"), Permission.EndpointMatchesColumn, FilterDestination.All),
                FilterConfigInfo.FromDbTable(MatchesFilterId.SourceEndpoints, "Source Endpoints", DbSchema.SourceEndpoints, Permission.EndpointMatchesColumn, FilterDestination.All),
                new FilterConfigInfo(new FilterItem(FilterItemType.Int, MatchesFilterId.Count, "Match Quantity"), Permission.CountMatchesColumn, FilterDestination.All),
                new FilterConfigInfo(new FilterItem(FilterItemType.String, MatchesFilterId.Match, "Match"), Permission.MatchMatchesColumn, FilterDestination.All),
                FilterConfigInfo.FromValuesProvider<IdentityTypeHelper.ValuesListProvider>(MatchesFilterId.MatchTypes, "Data Types", Permission.MatchTypeMatchesColumn, FilterDestination.All),
                new FilterConfigInfo(new FilterItem(FilterItemType.String, MatchesFilterId.MatchTypeName, "Data Type Name"), Permission.MatchTypeMatchesColumn, FilterDestination.All) { Hidden = true },
                new FilterConfigInfo(new FilterItem(FilterItemType.String, MatchesFilterId.CustomTypeName, "Sensitive Data Type Name"), Permission.MatchTypeMatchesColumn, FilterDestination.All),
                new FilterConfigInfo(new FilterItem(FilterItemType.String, MatchesFilterId.Location, "Location"), Permission.LocationMatchesColumn, FilterDestination.All),
                FilterConfigInfo.FromDbTable(MatchesFilterId.LocationType, "Location Type", DbSchema.LocationFileTypes, Permission.LocationFileTypeMatchesColumn, FilterDestination.All),
                new FilterConfigInfo(new FilterItem(FilterItemType.String, MatchesFilterId.LocationTypeName, "Location Type Name"), Permission.LocationFileTypeMatchesColumn, FilterDestination.All) { Hidden = true },
                FilterConfigInfo.FromEnum<InternalLocationType>(MatchesFilterId.InternalLocationType, "Location Type General", Permission.LocationFileTypeMatchesColumn, FilterDestination.All),
                new FilterConfigInfo(new FilterItem(FilterItemType.Date, MatchesFilterId.CreateDate, "Location Create Date/Time"), null, FilterDestination.All),
                new FilterConfigInfo(new FilterItem(FilterItemType.Date, MatchesFilterId.ModifyDate, "Location Modify Date/Time"), null, FilterDestination.All),
                new FilterConfigInfo(new FilterItem(FilterItemType.Date, MatchesFilterId.AccessDate, "Location Access Date/Time"), null, FilterDestination.All),
                FilterConfigInfo.FromEnum<MatchActions>(MatchesFilterId.LastAction, "Last Action", Permission.ActionMatchesColumn, FilterDestination.Data, false),
                new FilterConfigInfo(new FilterItem(FilterItemType.String, MatchesFilterId.LastActionName, "Last Action Name"), Permission.ActionMatchesColumn, FilterDestination.All) { Hidden = true },
                filterActionConfigInfo,
                filterAppliedActionConfigInfo,

                new FilterConfigInfo(new FilterItem(FilterItemType.Int, MatchesFilterId.EndpointId, "Endpoint"), null, FilterDestination.All) { Hidden = true },
                new FilterConfigInfo(new FilterItem(FilterItemType.Int, MatchesFilterId.SearchId, "Search"), null, FilterDestination.All) { Hidden = true },
                FilterConfigInfo.FromGuidDbTable(MatchesFilterId.Assignee, "Assignee", DbSchema.ConsoleUsersAndRoles, Permission.AssigneeMatchesColumn, FilterDestination.All),
                FilterConfigInfo.FromEnum<WorkflowStatus>(MatchesFilterId.WorkflowStatus, "Workflow Status", Permission.WorkflowStatusMatchesColumn, FilterDestination.All),
                new FilterConfigInfo(new FilterItem(FilterItemType.String, MatchesFilterId.ClassificationName, "Classification Name"), Permission.ClassificationMatchesColumn, FilterDestination.All),
                FilterConfigInfo.FromGuidDbTable(MatchesFilterId.Classifications, "Classifications", DbSchema.Classifications, Permission.ClassificationMatchesColumn, FilterDestination.All),
                FilterConfigInfo.FromGuidDbTable(MatchesFilterId.ClassificationRules, "Classification Rules", DbSchema.ClassificationRules, Permission.ClassificationMatchesColumn, FilterDestination.All),
                new FilterConfigInfo(new FilterItem(FilterItemType.String, MatchesFilterId.MatchActionsReason, IsPurgeMatches ? "Applied Action Result" : "Action Result"), Permission.ActionMatchesColumn, FilterDestination.Purging),
                FilterConfigInfo.FromValuesProvider<LocationPendingActionValuesListProvider>(MatchesFilterId.LocationPendingAction, "Location Pending Action", Permission.ActionMatchesColumn, FilterDestination.Data, false),
                FilterConfigInfo.FromValuesProvider<MatchPendingActionValuesListProvider>(MatchesFilterId.MatchPendingAction, "Match Pending Action", Permission.ActionMatchesColumn, FilterDestination.Data, false)
            };

            return result;
        }

        /// <summary>
        /// Rewrites the generated WHERE clause for filters whose plain comparison against their
        /// mapped field would be wrong. It returns the clause and, when it changes, the field the
        /// condition depends on. Filters not handled below, and Match clauses of another clause
        /// type, fall through and are returned unchanged. A null condition throws
        /// ArgumentNullException.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1800:DoNotCastUnnecessarily", Justification = "Code Analysis bug.")]
        public override Pair<ISqlWhereClause, SqlFieldName> ProcessFilterSql(IFilterCondition condition, ISqlWhereClause clause, SqlStatementCollection statements)
        {
            if (condition == null)
            {
                throw new ArgumentNullException(nameof(condition));
            }
            var id = EnumUtility.Parse<MatchesFilterId>(condition.Name);

            if (id == MatchesFilterId.Match)
            {
                // Each Match sub-condition is re-pointed at the decrypted value. The value is
                // wrapped in dbo.func_MaskMatch when the destination's unmask permission is
                // missing, so the filter compares against the same form the column shows without
                // that permission. AlwaysMask is not read here.
                Func<SqlCondition, ISqlWhereClause> convertFunc = cond =>
                {
                    // MinEndpointPermissions is read just below, so EnsureMinEndpointPermissions
                    // runs first.
                    EnsureMinEndpointPermissions();

                    var matchColRef = SqlHelper.GetDecryptField(DbSchema.Matches.Match);
                    if ((Destination == DataDestination.Data && !MinEndpointPermissions.Value.HasFlag(EndpointPermissions.UnmaskView)) ||
                        (Destination == DataDestination.Export && !MinEndpointPermissions.Value.HasFlag(EndpointPermissions.UnmaskExport)))
                    {
                        matchColRef = new SqlSelectFuncField(new SqlFuncCall("dbo.func_MaskMatch", ValueMode.Constant, matchColRef.ToString(), DbSchema.Matches.MatchTypeId.ToString()), false).ToString();
                    }
                    // The constructor receives an empty value, which is cleared before the
                    // original values are copied. A condition with no values, such as IS NULL,
                    // keeps none. A condition with two or more values throws.
                    var retCond = new SqlCondition(matchColRef, cond.ComparisonOperator, string.Empty);
                    retCond.Values.Clear();
                    if (!cond.Values.IsEmpty())
                    {
                        if (cond.Values.Count != 1)
                        {
                            throw new ApplicationException("The SQL condition has an unexpected configuration for the Match filter.");
                        }
                        retCond.Values.AddRange(cond.Values);
                    }

                    return retCond;
                };
                var singleCondition = clause as SqlCondition;
                if (singleCondition != null)
                {
                    return new Pair<ISqlWhereClause, SqlFieldName>(convertFunc(singleCondition));
                }

                // A condition list is rebuilt with the same aggregate and Top flags. Each member
                // goes through convertFunc, and nested groups or other clause types throw.
                var conds = clause as SqlConditions;
                if (conds != null)
                {
                    var resConds = new SqlConditions(conds.Aggregate, conds.Top);
                    foreach (var obj in conds)
                    {
                        var condition2 = obj as SqlCondition;
                        if (condition2 == null)
                        {
                            throw new ApplicationException("Unexpected SQL clause type for Match filter.");
                        }
                        resConds.Add(convertFunc(condition2));
                    }
                    return new Pair<ISqlWhereClause, SqlFieldName>(resConds);
                }
            }
            else if (id == MatchesFilterId.LastAction)
            {
                // In history mode the clause stays on MatchDataHistory.ActionType of the joined
                // history row. Outside history mode the nullable Matches.LastActionId is also
                // tested.
                if (IsHistoryFilter)
                {
                    return new Pair<ISqlWhereClause, SqlFieldName>(clause);
                }
                var filterCondition = condition as IntListFilterCondition;
                if (filterCondition == null)
                {
                    throw new ApplicationException("The filter condition has an invalid type for the last action filter.");
                }
                // A 0 in the selected list stands for "no last action", that is a null
                // LastActionId. The XOR below picks how nulls are treated. Contains [3] gives
                // LastActionId IS NOT NULL AND clause. Contains [0, 3] gives IS NULL OR clause. A
                // non-Contains operator with [3] gives IS NULL OR clause, so matches without
                // actions still pass.
                var containsZero = filterCondition.Value.Any(value => value == 0);
                ISqlWhereClause conditionClause;
                // IsEmpty and IsNotEmpty ignore the list and only test whether LastActionId is
                // null.
                if (filterCondition.Operator == ListConditionOperator.IsEmpty || filterCondition.Operator == ListConditionOperator.IsNotEmpty)
                {
                    conditionClause = new SqlCondition(DbSchema.Matches.LastActionId, filterCondition.Operator == ListConditionOperator.IsEmpty
                                                                                          ? SqlComparisonOperator.IsNull
                                                                                          : SqlComparisonOperator.IsNotNull);
                }
                else
                {
                    SqlLogicalOperator logicOp;
                    SqlComparisonOperator compareOp;
                    if ((filterCondition.Operator == ListConditionOperator.Contains) ^ containsZero)
                    {
                        logicOp = SqlLogicalOperator.And;
                        compareOp = SqlComparisonOperator.IsNotNull;
                    }
                    else
                    {
                        logicOp = SqlLogicalOperator.Or;
                        compareOp = SqlComparisonOperator.IsNull;
                    }
                    var newConditions = new SqlConditions(logicOp, false);
                    newConditions.Add(new SqlCondition(DbSchema.Matches.LastActionId, compareOp));
                    newConditions.Add(clause);
                    conditionClause = newConditions;

                }
                return new Pair<ISqlWhereClause, SqlFieldName>(conditionClause, DbSchema.Matches.LastActionId);
            }
            else if (id == MatchesFilterId.AppliedAction)
            {
                // AppliedAction is delegated to
                // FilterInfoProviderHelper.ConvertListConditionToExists over MatchDataHistory,
                // keyed on MatchId and comparing ActionType, with "History" passed as the last
                // argument.
                return FilterInfoProviderHelper.ConvertListConditionToExists(condition, DbSchema.MatchDataHistory.MatchId, DbSchema.MatchDataHistory.MatchId, DbSchema.MatchDataHistory.ActionType, "History");
            }
            else if (id == MatchesFilterId.MatchTypeName)
            {
                // MatchTypeName compares the text from dbo.conv_IdentityType, keeping the original
                // operator, value mode and values. It only accepts a single SqlCondition and
                // throws for anything else.
                var origCond = clause as SqlCondition;
                if (origCond == null)
                {
                    throw new ApplicationException("The SQL clause object has an unexpected type for the last action filter.");
                }
                return new Pair<ISqlWhereClause, SqlFieldName>(new SqlCondition(CreateIdentityTypeFuncCall().ToString(), origCond.ComparisonOperator, origCond.ValueMode, origCond.Values), DbSchema.Matches.MatchTypeId);
            }
            else if (id == MatchesFilterId.LastActionName)
            {
                // LastActionName does the same through dbo.conv_MatchActions over the joined
                // history row's ActionType.
                var origCond = clause as SqlCondition;
                if (origCond == null)
                {
                    throw new ApplicationException("The SQL clause object has an unexpected type for the last action filter.");
                }
                return new Pair<ISqlWhereClause, SqlFieldName>(new SqlCondition(CreateActionNameFuncCall().ToString(), origCond.ComparisonOperator, origCond.ValueMode, origCond.Values), DbSchema.MatchDataHistory.ActionType);
            }
            else if (id == MatchesFilterId.Tags)
            {
                // Tags are resolved through endpoints: CreateTagsEndpointsFilterCondition works on
                // MatchLocations.EndpointId and may add statements to the collection.
                return CreateTagsEndpointsFilterCondition(condition, DbSchema.MatchLocations.EndpointId, statements);
            }
            else if (id == MatchesFilterId.Classifications)
            {
                // Classifications delegates to ConvertListConditionToExists over
                // MatchLocationsClassifications, correlated on MatchLocationId =
                // MatchLocations.Id. The extra predicate drops link rows whose ClassificationId is
                // null.
                return FilterInfoProviderHelper.ConvertListConditionToExists(condition, DbSchema.MatchLocationsClassifications.MatchLocationId, DbSchema.MatchLocations.Id, DbSchema.MatchLocationsClassifications.ClassificationId, null, sql =>
                {
                    sql.Where.Add(DbSchema.MatchLocationsClassifications.ClassificationId, SqlComparisonOperator.IsNotNull);
                });
            }
            else if (id == MatchesFilterId.ClassificationName)
            {
                // ClassificationName becomes an EXISTS subquery over the location's classification
                // links joined to Classifications. A location passes when at least one of its
                // classifications satisfies the name comparison.
                var classNamesSubQuery = new SqlSelect(DbSchema.MatchLocationsClassifications);
                classNamesSubQuery.AddField("*");
                classNamesSubQuery.Joins.Add(new SqlJoin(DbSchema.Classifications, DbSchema.Classifications.Id, DbSchema.MatchLocationsClassifications.ClassificationId));
                classNamesSubQuery.Where.Add(DbSchema.MatchLocationsClassifications.MatchLocationId, SqlComparisonOperator.Equals, ValueMode.Constant, DbSchema.MatchLocations.Id);

                var conditions = new List<SqlCondition>();
                var condition2 = clause as SqlCondition;
                if (condition2 != null)
                {
                    conditions.Add(condition2);
                }
                else
                {
                    // The clause is assumed to be either one SqlCondition or a list of them. A
                    // nested group makes the Cast throw InvalidCastException.
                    conditions.AddRange(((SqlConditions)clause).Cast<SqlCondition>());
                }
                foreach (var obj in conditions)
                {
                    // The incoming conditions were built against the mapped MatchLocations.Id.
                    // They are changed in place to compare Classifications.Name before the clause
                    // is placed inside the subquery.
                    obj.Field = DbSchema.Classifications.Name;
                }
                classNamesSubQuery.Where.Add(clause);
                return new Pair<ISqlWhereClause, SqlFieldName>(new SqlCondition(classNamesSubQuery.ToString(), SqlComparisonOperator.Exists));
            }
            else if (id == MatchesFilterId.ClassificationRules)
            {
                // ClassificationRules uses the same link table, matching on WorkflowRuleId and
                // skipping link rows where it is null.
                return FilterInfoProviderHelper.ConvertListConditionToExists(condition, DbSchema.MatchLocationsClassifications.MatchLocationId, DbSchema.MatchLocations.Id, DbSchema.MatchLocationsClassifications.WorkflowRuleId, null, sql =>
                {
                    sql.Where.Add(DbSchema.MatchLocationsClassifications.WorkflowRuleId, SqlComparisonOperator.IsNotNull);
                });
            }
            else if (id == MatchesFilterId.Assignee)
            {
                // Assignee checks MatchLocationsAssignmentsIds rows of the location, correlated on
                // MatchLocations.Id and matched on Id.
                return FilterInfoProviderHelper.ConvertListConditionToExists(condition, DbSchema.MatchLocationsAssignmentsIds.MatchLocationId, DbSchema.MatchLocations.Id, DbSchema.MatchLocationsAssignmentsIds.Id);
            }
            else if (id == MatchesFilterId.MatchActionsReason)
            {
                // MatchActionsReason compares the ActionResult column produced by
                // FuncConsoleGetMatchDataHistoryActionResult from a history row's Id, RemoteResult
                // and ReasonId. In purge mode every history row of the outer match is
                // cross-applied, so a match passes when any of its history rows gives a matching
                // result. Otherwise the function is selected directly over the history row already
                // in the query.
                Func<SqlCondition, ISqlWhereClause> convertFunc = cond =>
                {
                    var cc = new SqlFuncCall(DbSchema.FuncConsoleGetMatchDataHistoryActionResult, DbSchema.MatchDataHistory.Id, DbSchema.MatchDataHistory.RemoteResult, DbSchema.MatchDataHistory.ReasonId);
                    SqlSelect select;
                    if (IsPurgeMatches)
                    {
                        select = new SqlSelect(DbSchema.MatchDataHistory) { CrossApply = cc };
                        select.Fields.Add("*");
                        select.Where.Add(DbSchema.MatchDataHistory.MatchId, SqlComparisonOperator.Equals, DbSchema.Matches.Id);
                    }
                    else
                    {
                        select = new SqlSelectFunc(cc, true);
                    }

                    // The empty value passed to the constructor is cleared, so only the original
                    // values, if any, are compared.
                    var condition2 = new SqlCondition(DbSchema.FuncConsoleGetMatchDataHistoryActionResult.ActionResult, cond.ComparisonOperator, string.Empty);
                    condition2.Values.Clear();
                    if (!cond.Values.IsEmpty())
                    {
                        condition2.Values.AddRange(cond.Values);
                    }
                    select.Where.Add(condition2);
                    return new SqlCondition(select.ToString(), SqlComparisonOperator.Exists);
                };
                // ProcessFilterClauseWithConvert applies convertFunc to the clause for this filter
                // name. Each converted condition becomes its own EXISTS.
                return FilterInfoProviderHelper.ProcessFilterClauseWithConvert(condition.Name, clause, convertFunc);
            }
            else if (id == MatchesFilterId.CustomTypeName)
            {
                // CustomTypeName compares the output of func_Console_GetCustomTypeName, built from
                // the type id and stored name, rather than the raw CustomTypeName column it is
                // mapped to.
                Func<SqlCondition, ISqlWhereClause> convertFunc = cond =>
                {
                    var retCond = new SqlCondition(CreateGetCustomTypeNameFuncCall().ToString(), cond.ComparisonOperator, string.Empty);
                    retCond.Values.Clear();
                    if (!cond.Values.IsEmpty())
                    {
                        retCond.Values.AddRange(cond.Values);
                    }

                    return retCond;
                };
                return FilterInfoProviderHelper.ProcessFilterClauseWithConvert(condition.Name, clause, convertFunc);
            }

            return new Pair<ISqlWhereClause, SqlFieldName>(clause);
        }

        /// <summary>
        /// Names the Assignee and Classifications columns for the base hide configuration, each
        /// without a second string array.
        /// </summary>
        protected override List<Pair<string, string[]>> GetColumnsToHideConfig()
        {
            return new List<Pair<string, string[]>>
            {
                new Pair<string, string[]>("Assignee"),
                new Pair<string, string[]>("Classifications"),
            };
        }

        /// <summary>
        /// The date id follows history mode, so a global date range lands on the history timestamp
        /// when history rows are listed.
        /// </summary>
        protected override GlobalFilterIds GetGlobalFilterIds()
        {
            return new GlobalFilterIds
            {
                DateId = (IsHistoryFilter ? MatchesFilterId.HistoryTimestamp : MatchesFilterId.Timestamp).ToString(),
                Endpoints = MatchesFilterId.Endpoints.ToString(),
                EndpointId = MatchesFilterId.EndpointId.ToString(),
                SearchId = MatchesFilterId.SearchId.ToString(),
                Tags = MatchesFilterId.Tags.ToString()
            };
        }

        /// <summary>
        /// History rows always use their own timestamp. Otherwise UseFirstResultTime picks the
        /// match's first timestamp over its last one.
        /// </summary>
        private SqlFieldName GetTimestampColumn()
        {
            if (IsHistoryFilter)
            {
                return DbSchema.MatchDataHistory.Timestamp;
            }
            return Settings.Results.UseFirstResultTime ? DbSchema.Matches.Timestamp : DbSchema.Matches.LastTimestamp;
        }

        /// <summary>
        /// Binds every filter name to the field used to build its base condition.
        /// GetPurgeSqlsInternal also reads each field's table to decide which table a purge deletes
        /// from. The Timestamp, Count and MatchActionsReason entries are fixed from
        /// IsHistoryFilter, Settings and IsPurgeMatches at the time the map is built.
        /// </summary>
        protected override Dictionary<string, SqlFieldName> CreateFilterMap()
        {
            return new Dictionary<MatchesFilterId, SqlFieldName>
            {
                [MatchesFilterId.Timestamp] = GetTimestampColumn(),
                [MatchesFilterId.HistoryTimestamp] = DbSchema.MatchDataHistory.Timestamp,
                [MatchesFilterId.Owner] = DbSchema.MatchLocationDetails.FileOwner,
                [MatchesFilterId.SearchUserName] = DbSchema.Users.Name,
                [MatchesFilterId.SearchUsers] = DbSchema.MatchLocations.UserId,
                [MatchesFilterId.Tags] = DbSchema.MatchLocations.EndpointId,
                [MatchesFilterId.EndpointName] = DbSchema.Endpoints.Name,
                [MatchesFilterId.Endpoints] = DbSchema.MatchLocations.EndpointId,
                [MatchesFilterId.SourceEndpointName] = DbSchema.SourceEndpoints.Name,
                [MatchesFilterId.SourceEndpoints] = DbSchema.MatchLocations.SourceEndpointId,
                [MatchesFilterId.Count] = IsHistoryFilter ? DbSchema.MatchDataHistory.Count : DbSchema.Matches.LastCount,
                [MatchesFilterId.MatchTypes] = DbSchema.Matches.MatchTypeId,
                [MatchesFilterId.CustomTypeName] = DbSchema.Matches.CustomTypeName,
                [MatchesFilterId.Location] = DbSchema.MatchLocations.Location,
                [MatchesFilterId.LocationType] = DbSchema.MatchLocations.LocationFileTypeId,
                [MatchesFilterId.LocationTypeName] = DbSchema.LocationFileTypes.Name,
                [MatchesFilterId.InternalLocationType] = DbSchema.MatchLocations.InternalLocationType,
                [MatchesFilterId.CreateDate] = DbSchema.MatchLocationDetails.CreateDate,
                [MatchesFilterId.ModifyDate] = DbSchema.MatchLocationDetails.ModifyDate,
                [MatchesFilterId.AccessDate] = DbSchema.MatchLocationDetails.AccessDate,
                [MatchesFilterId.Action] = DbSchema.MatchDataHistory.ActionType,
                [MatchesFilterId.LastAction] = DbSchema.MatchDataHistory.ActionType,
                [MatchesFilterId.AppliedAction] = DbSchema.MatchDataHistory.ActionType,
                [MatchesFilterId.LocationPendingAction] = DbSchema.LocationsResultsActions.ActionType,
                [MatchesFilterId.MatchPendingAction] = DbSchema.MatchesResultsActions.ActionType,
                [MatchesFilterId.EndpointId] = DbSchema.MatchLocations.EndpointId,
                [MatchesFilterId.SearchId] = DbSchema.MatchDataHistory.SearchId,
                [MatchesFilterId.WorkflowStatus] = DbSchema.MatchLocations.WorkflowStatus,

                [MatchesFilterId.Match] = DbSchema.Matches.Match,
                [MatchesFilterId.MatchTypeName] = DbSchema.Matches.MatchTypeId,
                [MatchesFilterId.LastActionName] = DbSchema.MatchDataHistory.ActionType,
                [MatchesFilterId.Classifications] = DbSchema.MatchLocations.Id,
                [MatchesFilterId.ClassificationName] = DbSchema.MatchLocations.Id,
                [MatchesFilterId.ClassificationRules] = DbSchema.MatchLocations.Id,
                [MatchesFilterId.Assignee] = DbSchema.MatchLocations.Id,
                [MatchesFilterId.MatchActionsReason] = IsPurgeMatches ? DbSchema.Matches.Id : DbSchema.MatchDataHistory.Id
            }.ToDictionary(p => p.Key.ToString(), p => p.Value);
        }

        /// <summary>
        /// Chooses post-processors for loaded rows from permissions and destination. An export
        /// always gets FileOwnerDataProcessor(false), if FileOwner is permitted. Grid data gets
        /// FileOwnerDataProcessor(true) only when partial loading pulls parent rows and FileOwner
        /// is not already a master column. NewLineRemovalProcessor is added with Match column
        /// permission. LocalTimeDataProcessor converts the Timestamp column only when local time
        /// display is enabled and the timestamp is permitted.
        /// </summary>
        internal override List<IDataProcessor> CreateProcessors()
        {
            var processors = new List<IDataProcessor>();
            var authService = ServicesRegistry.Authorization;
            if (authService.Check(Permission.FileOwnerMatchesColumn))
            {
                if (Destination == DataDestination.Export)
                {
                    processors.Add(new FileOwnerDataProcessor(false));
                }
                else if (HasPartialDataConfig && PartialDataConfig.LoadParentRows && !PartialDataConfig.MasterColumns.Columns.Contains("FileOwner"))
                {
                    processors.Add(new FileOwnerDataProcessor(true));
                }
            }
            if (authService.Check(Permission.MatchMatchesColumn))
            {
                processors.Add(new NewLineRemovalProcessor());
            }
            if (Settings.Data.DisplayLocalTime && authService.Check(Permission.TimestampMatchesColumn))
            {
                processors.Add(new LocalTimeDataProcessor("Timestamp"));
            }
            return processors;
        }

        /// <summary>
        /// Builds the ordered SQL batch that purges results matching the filter. It picks a target
        /// table from the filtered fields' tables: history beats matches, and matches beat
        /// locations. It then deletes from that table, or records ids first, and calls
        /// dbo.Console_PurgeResultsFinalize with the batch size, the save flag and the filter type.
        /// With purgeEmptySearches, SearchDetails rows that no history row references are deleted
        /// last.
        /// </summary>
        protected override SqlStatementCollection GetPurgeSqlsInternal(FilterGroup filter, GlobalFilter globalFilter, PurgeDataTaskOptions taskOptions)
        {
            var resultsOptions = taskOptions as PurgeResultsTaskOptions;

            bool purgeEmptySearches;
            bool savePurgeMatchesData;
            // A non-results options object, or null, turns both flags off.
            if (resultsOptions != null)
            {
                purgeEmptySearches = resultsOptions.PurgeEmptySearches;
                // Saving purged match ids for search purging only applies when empty searches are
                // not being purged.
                savePurgeMatchesData = !purgeEmptySearches && resultsOptions.IncludeSearchesInPurge;
            }
            else
            {
                purgeEmptySearches = savePurgeMatchesData = false;
            }

            var ret = new SqlStatementCollection(true);

            // Defined as a delegate so both the no-filter exit and the normal end can append the
            // SearchDetails cleanup as the batch's final step.
            Action handlePurgeSearches = () =>
            {
                if (!purgeEmptySearches)
                {
                    return;
                }

                // delete obsolete Search Details.
                var selectSql = new SqlSelect(DbSchema.MatchDataHistory);
                selectSql.AddField("*");
                selectSql.Where.Add(DbSchema.MatchDataHistory.SearchId, SqlComparisonOperator.Equals, DbSchema.SearchDetails.Id);

                var deleteSql = new SqlDelete(DbSchema.SearchDetails);
                deleteSql.SetBatchSize(0);
                deleteSql.Where.Add(selectSql.ToString(), SqlComparisonOperator.NotExists);
                ret.Add(deleteSql);
            };

            // With no filter set and no global filter, nothing is deleted from results. At most
            // the empty-search cleanup runs.
            if (((filter == null) || !filter.IsSet) && (globalFilter == null))
            {
                handlePurgeSearches();
                return ret;
            }

            // The global filter is folded into filter here, before the conditions are gathered, so
            // its date, endpoint, search and tag conditions also decide the target table.
            AddGlobalFilter(globalFilter, filter);

            var allConditions = filter?.GetAllConditions().ToList();
            if (allConditions == null)
            {
                allConditions = new List<IFilterCondition>();
            }
            var realLastActionFilterId = MatchesFilterId.LastAction.ToString();
            var realLastActionNameFilterId = MatchesFilterId.LastActionName.ToString();
            // LastAction and LastActionName map to a history field, but count as Matches filters,
            // because outside history mode they are rewritten to Matches.LastActionId. Every other
            // name must exist in FilterMap or the lookup throws. For example, Owner
            // (MatchLocationDetails) plus MatchTypes (Matches) gives two tables, so the Match
            // branch below is taken.
            var filterTablesList = allConditions.Select(c => (c.Name == realLastActionFilterId || c.Name == realLastActionNameFilterId) ? DbSchema.Matches.RawTableName : FilterMap[c.Name].Table.RawTableName).Distinct().ToList();
            // When the conditions name no table, the batch is returned as it stands and the
            // SearchDetails cleanup is not appended.
            if (filterTablesList.Count == 0)
            {
                return ret;
            }

            PurgeFilterType filterType;
            DbTableWithId updateTable;
            if (filterTablesList.Contains(DbSchema.MatchDataHistory.RawTableName))
            {
                filterType = PurgeFilterType.History;
                updateTable = DbSchema.MatchDataHistory;
            }
            else if (filterTablesList.Contains(DbSchema.Matches.RawTableName))
            {
                filterType = PurgeFilterType.Match;
                updateTable = DbSchema.Matches;
            }
            else
            {
                filterType = PurgeFilterType.Location;
                updateTable = DbSchema.MatchLocations;
            }

            SqlClauseWithWhere mainSql;
            if (filterType == PurgeFilterType.History)
            {
                // IsHistoryFilter is set before PrepareSqlForPurge. Members of this class that
                // read it, such as CreateTablesHierarchy and ProcessFilterSql, then reflect the
                // purge target when consulted afterwards.
                IsHistoryFilter = true;
                // History rows are deleted with their MatchId and SearchId written through OUTPUT
                // into a temp table. The temp table is added to the batch before the DELETE, so it
                // exists when the DELETE runs.
                var sql = new SqlDelete(DbSchema.MatchDataHistory);
                sql.SetBatchSize(0);
                sql.Output.AddField(DbSchema.MatchDataHistory.MatchId.FieldName, true);
                sql.Output.AddField(DbSchema.MatchDataHistory.SearchId.FieldName, true);
                var tempTable = new SqlTempTable("PurgeResultsAffectedData", false, true);
                tempTable.Add(new SqlTableColumn("MatchId", SqlDbType.Int));
                tempTable.Add(new SqlTableColumn("SearchId", SqlDbType.Int));
                ret.Add(tempTable);
                sql.Output.TargetTable = tempTable;
                mainSql = sql;

                ret.Add(mainSql);
            }
            else
            {
                IsHistoryFilter = false;
                // When search data must be kept, the target ids are selected into a keyed temp
                // table through INSERT … SELECT. The filtered SELECT becomes mainSql, and no row
                // is deleted here.
                if (savePurgeMatchesData)
                {
                    var resTemptable = new SqlTempTable("PurgeResultsAffectedIds", false, true);
                    resTemptable.Add(new SqlTableColumn("Id", SqlDbType.Int)).PrimaryKey = true;
                    ret.Add(resTemptable);
                    var resQuery = new SqlSelect(updateTable);
                    resQuery.AddField(updateTable.Id);
                    mainSql = resQuery;
                    var sql = new SqlInsert(resTemptable.TableName);
                    sql.AddField(resTemptable.Columns[0].Name, null);
                    sql.TableSource = resQuery;
                    ret.Add(sql);
                }
                else
                {
                    // Otherwise the Matches or MatchLocations rows are deleted directly.
                    mainSql = new SqlDelete(updateTable);
                    mainSql.SetBatchSize(0);

                    ret.Add(mainSql);
                }
            }

            // PrepareSqlForPurge receives the filter, the main statement and its join list, and
            // can add statements to the batch. It runs after mainSql has been added to the batch.
            PrepareSqlForPurge(filter, mainSql, mainSql.Joins, ret);
            // Joins to the target table itself are dropped, since that table is the statement's
            // own table. Join entries that are not SqlJoin are dropped too.
            mainSql.Joins.RemoveAll(j =>
            {
                var join = j as SqlJoin;
                return join == null || join.TableName == updateTable.TableName;
            }
            );

            var callPurgeFinalize = new SqlProcCall("dbo.Console_PurgeResultsFinalize");
            callPurgeFinalize.AddParameter("@BatchSize", SqlHelper.GetBatchSize());
            // The same savePurgeMatchesData flag that chose the SELECT-into-temp path is passed as
            // @PurgeSearches. The filter type is passed as its integer value.
            callPurgeFinalize.AddParameter("@PurgeSearches", savePurgeMatchesData);
            callPurgeFinalize.AddParameter("@FilterType", (int)filterType);
            ret.Add(callPurgeFinalize);

            // Runs after the finalize call, so the SearchDetails check sees history as it stands
            // once every earlier statement in the batch has run.
            handlePurgeSearches();

            return ret;
        }

        protected override PurgeDataContract CreatePurgeDataContract(PurgeDataTaskOptions taskOptions)
        {
            // The options are cast directly, so any other PurgeDataTaskOptions subtype throws
            // InvalidCastException. The contract copies the user's UseFirstResultTime setting.
            return new PurgeResultsContract((PurgeResultsTaskOptions)taskOptions) { UseFirstResultTime = Settings.Results.UseFirstResultTime };
        }
    }
}

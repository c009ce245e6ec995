/*
 * Maps database objects to typed descriptors for the SqlBuilder layer. Each nested class stands
 * for one table, view or table-valued function and exposes its columns as SqlFieldName properties.
 * Constructors pass a column string to the inherited GetFieldName and store the result in a
 * get-only property, so a descriptor's column set is fixed once it is built. RawTableName gives
 * the bare object name, and the DbFuncTable classes that override FuncName add a dbo-qualified
 * func_<Area>_ name that ends in that same raw name. SQL-building code can use these properties
 * instead of repeating column text, so renaming a column means changing one string literal here.
 */
using System;
using EvneNo.Data.SqlBuilder;
using EvneNo.Data;

namespace EvneNo.Console.Data
{
    public static partial class DbSchema
    {
        public partial class FuncConsoleGetSearchesInProgressTable : DbFuncTable
        {
            public SqlFieldName LocationsSearched { get; }

            public SqlFieldName TotalMatchesFound { get; }

            public SqlFieldName UpdateTimestamp { get; }

            public SqlFieldName ChangeTimestamp { get; }

            public SqlFieldName ClientState { get; }

            public SqlFieldName TaskId { get; }

            public SqlFieldName TaskName { get; }

            public SqlFieldName TeamMemberName { get; }

            public SqlFieldName Targets { get; }

            public SqlFieldName IsActive { get; }
        }

        /// <summary>
        /// Describes the result columns of the tasks-status function for one endpoint. Like the
        /// other DbFuncTable classes that override both names, an instance carries the bare
        /// RawTableName and the schema-qualified FuncName side by side.
        /// </summary>
        public class FuncConsoleGetTasksStatusForEndpointTable : DbFuncTable
        {
            /// <summary>
            /// This body runs after the DbFuncTable constructor, so every GetFieldName call here
            /// sees a fully built base. Only the string literal reaches GetFieldName. Renaming a C#
            /// property leaves the column text unchanged, and editing a literal changes which
            /// column the property refers to.
            /// </summary>
            public FuncConsoleGetTasksStatusForEndpointTable()
            {
                Id = GetFieldName("Id");
                TaskName = GetFieldName("TaskName");
                TaskType = GetFieldName("TaskType");
                LastStateTime = GetFieldName("LastStateTime");
                LastState = GetFieldName("LastState");
                LastRunTime = GetFieldName("LastRunTime");
            }

            /// <summary>
            /// Returns a literal and reads no instance state, so it gives the same value even if
            /// the base type reads it during its own construction.
            /// </summary>
            public override string RawTableName => "GetTasksStatusForEndpoint";

            /// <summary>
            /// A worked example of the naming rule: removing the "dbo.func_Console_" prefix from
            /// this value leaves "GetTasksStatusForEndpoint", which is exactly the RawTableName
            /// above.
            /// </summary>
            public override string FuncName => "dbo.func_Console_GetTasksStatusForEndpoint";

            public SqlFieldName Id { get; }

            public SqlFieldName TaskName { get; }

            public SqlFieldName TaskType { get; }

            public SqlFieldName LastStateTime { get; }

            public SqlFieldName LastState { get; }

            public SqlFieldName LastRunTime { get; }
        }

        /// <summary>
        /// Result shape of the match-location assignments function: ElementId, Type and Title, plus
        /// an IsHidden flag column.
        /// </summary>
        public class FuncConsoleListMatchLocationAssignmentsTable : DbFuncTable
        {
            public FuncConsoleListMatchLocationAssignmentsTable()
            {
                // There are four literals, one more than in the workflow-rule counterpart below.
                // IsHidden is the only column the two shapes do not share.
                ElementId = GetFieldName("ElementId");
                Type = GetFieldName("Type");
                Title = GetFieldName("Title");
                IsHidden = GetFieldName("IsHidden");
            }

            public override string RawTableName => "ListMatchLocationAssignments";

            public override string FuncName => "dbo.func_Console_ListMatchLocationAssignments";

            public SqlFieldName ElementId { get; }

            public SqlFieldName Type { get; }

            public SqlFieldName Title { get; }

            public SqlFieldName IsHidden { get; }
        }

        /// <summary>
        /// Has the same ElementId, Type and Title columns as
        /// FuncConsoleListMatchLocationAssignmentsTable but no IsHidden. Code that handles both
        /// descriptors through their common columns cannot read a hidden flag from this one.
        /// </summary>
        public class FuncConsoleListWorkflowRuleAssignmentsTable : DbFuncTable
        {
            public FuncConsoleListWorkflowRuleAssignmentsTable()
            {
                ElementId = GetFieldName("ElementId");
                Type = GetFieldName("Type");
                Title = GetFieldName("Title");
            }

            public override string RawTableName => "ListWorkflowRuleAssignments";

            public override string FuncName => "dbo.func_Console_ListWorkflowRuleAssignments";

            public SqlFieldName ElementId { get; }

            public SqlFieldName Type { get; }

            public SqlFieldName Title { get; }
        }

        /// <summary>
        /// Three-column result pairing a UserId with a WorkflowRuleId and an Assigned column.
        /// Unlike the List* assignment functions, it has no ElementId, Type or Title.
        /// </summary>
        public class FuncConsoleWorkflowRulesLocationAssignmentsTable : DbFuncTable
        {
            public FuncConsoleWorkflowRulesLocationAssignmentsTable()
            {
                UserId = GetFieldName("UserId");
                WorkflowRuleId = GetFieldName("WorkflowRuleId");
                Assigned = GetFieldName("Assigned");
            }

            public override string RawTableName => "WorkflowRulesLocationAssignments";

            public override string FuncName => "dbo.func_Console_WorkflowRulesLocationAssignments";

            public SqlFieldName UserId { get; }

            public SqlFieldName WorkflowRuleId { get; }

            public SqlFieldName Assigned { get; }
        }

        /// <summary>
        /// One-column result. CustomTypeId is the only field exposed, so any other column the
        /// function returns has no typed name here.
        /// </summary>
        public class FuncDataGetCustomTypesForPolicyTable : DbFuncTable
        {
            public FuncDataGetCustomTypesForPolicyTable()
            {
                CustomTypeId = GetFieldName("CustomTypeId");
            }

            public override string RawTableName => "GetCustomTypesForPolicy";

            public override string FuncName => "dbo.func_Data_GetCustomTypesForPolicy";

            public SqlFieldName CustomTypeId { get; }
        }

        /// <summary>
        /// Two columns, Id and ReferenceId. Both are set in the constructor, and neither is
        /// inherited, because the base is DbFuncTable rather than an Id-bearing table base.
        /// </summary>
        public class FuncDataGetCustomTypesReferencesTable : DbFuncTable
        {
            public FuncDataGetCustomTypesReferencesTable()
            {
                Id = GetFieldName("Id");
                ReferenceId = GetFieldName("ReferenceId");
            }

            public override string RawTableName => "GetCustomTypesReferences";

            public override string FuncName => "dbo.func_Data_GetCustomTypesReferences";

            public SqlFieldName Id { get; }

            public SqlFieldName ReferenceId { get; }
        }

        /// <summary>
        /// One-column result exposing only EndpointId, named after the endpoint rather than the
        /// generic Id that several sibling functions use.
        /// </summary>
        public class FuncDataGetEndpointsForRuleTable : DbFuncTable
        {
            public FuncDataGetEndpointsForRuleTable()
            {
                EndpointId = GetFieldName("EndpointId");
            }

            public override string RawTableName => "GetEndpointsForRule";

            public override string FuncName => "dbo.func_Data_GetEndpointsForRule";

            public SqlFieldName EndpointId { get; }
        }

        /// <summary>
        /// The widest Data function shape in this file, with five columns. Type and Code are
        /// separate columns from Id and Name, so each must be read through its own property.
        /// </summary>
        public class FuncDataGetIdentityTypesTable : DbFuncTable
        {
            public FuncDataGetIdentityTypesTable()
            {
                Id = GetFieldName("Id");
                Type = GetFieldName("Type");
                Name = GetFieldName("Name");
                Code = GetFieldName("Code");
                IsAnyFind = GetFieldName("IsAnyFind");
            }

            public override string RawTableName => "GetIdentityTypes";

            public override string FuncName => "dbo.func_Data_GetIdentityTypes";

            public SqlFieldName Id { get; }

            public SqlFieldName Type { get; }

            public SqlFieldName Name { get; }

            public SqlFieldName Code { get; }

            public SqlFieldName IsAnyFind { get; }
        }

        /// <summary>
        /// MatchLocationId and Id are distinct columns in this result. Pick MatchLocationId for the
        /// location and Id for the user row when building a query over it.
        /// </summary>
        public class FuncDataGetMatchLocationsAssignmentsUsersTable : DbFuncTable
        {
            public FuncDataGetMatchLocationsAssignmentsUsersTable()
            {
                MatchLocationId = GetFieldName("MatchLocationId");
                Id = GetFieldName("Id");
                DisplayName = GetFieldName("DisplayName");
                Email = GetFieldName("Email");
            }

            public override string RawTableName => "GetMatchLocationsAssignmentsUsers";

            public override string FuncName => "dbo.func_Data_GetMatchLocationsAssignmentsUsers";

            public SqlFieldName MatchLocationId { get; }

            public SqlFieldName Id { get; }

            public SqlFieldName DisplayName { get; }

            public SqlFieldName Email { get; }
        }

        /// <summary>
        /// One-column result. The column is named TagId rather than Id, which matters when it is
        /// joined against descriptors whose key column is Id.
        /// </summary>
        public class FuncDataGetNestedTagsTable : DbFuncTable
        {
            public FuncDataGetNestedTagsTable()
            {
                TagId = GetFieldName("TagId");
            }

            public override string RawTableName => "GetNestedTags";

            public override string FuncName => "dbo.func_Data_GetNestedTags";

            public SqlFieldName TagId { get; }
        }

        /// <summary>
        /// One-column result whose only column is Id. It follows the RawTableName and FuncName
        /// naming rule with the Data area prefix.
        /// </summary>
        public class FuncDataGetPoliciesForEndpointTable : DbFuncTable
        {
            public FuncDataGetPoliciesForEndpointTable()
            {
                Id = GetFieldName("Id");
            }

            public override string RawTableName => "GetPoliciesForEndpoint";

            public override string FuncName => "dbo.func_Data_GetPoliciesForEndpoint";

            public SqlFieldName Id { get; }
        }

        /// <summary>
        /// Each row pairs an Id with a Permission column, both declared and set locally.
        /// </summary>
        public class FuncDataGetTagPermissionsForUserTable : DbFuncTable
        {
            public FuncDataGetTagPermissionsForUserTable()
            {
                Id = GetFieldName("Id");
                Permission = GetFieldName("Permission");
            }

            public override string RawTableName => "GetTagPermissionsForUser";

            public override string FuncName => "dbo.func_Data_GetTagPermissionsForUser";

            public SqlFieldName Id { get; }

            public SqlFieldName Permission { get; }
        }

        /// <summary>
        /// A single Value column. Its FuncName uses the Management area prefix, so the bare name
        /// follows "dbo.func_Management_".
        /// </summary>
        public class FuncManagementGetClientWorkflowRulesIntFilterValuesTable : DbFuncTable
        {
            public FuncManagementGetClientWorkflowRulesIntFilterValuesTable()
            {
                Value = GetFieldName("Value");
            }

            public override string RawTableName => "GetClientWorkflowRulesIntFilterValues";

            public override string FuncName => "dbo.func_Management_GetClientWorkflowRulesIntFilterValues";

            public SqlFieldName Value { get; }
        }

        /// <summary>
        /// Id plus RelationType. The second column distinguishes rows that would otherwise share an
        /// Id in this result.
        /// </summary>
        public class FuncManagementGetCustomTypesIdsForAttachmentTable : DbFuncTable
        {
            public FuncManagementGetCustomTypesIdsForAttachmentTable()
            {
                Id = GetFieldName("Id");
                RelationType = GetFieldName("RelationType");
            }

            public override string RawTableName => "GetCustomTypesIdsForAttachment";

            public override string FuncName => "dbo.func_Management_GetCustomTypesIdsForAttachment";

            public SqlFieldName Id { get; }

            public SqlFieldName RelationType { get; }
        }

        /// <summary>
        /// One-column result that exposes only Id.
        /// </summary>
        public class FuncManagementGetMembersForDiscoveryTeamTable : DbFuncTable
        {
            public FuncManagementGetMembersForDiscoveryTeamTable()
            {
                Id = GetFieldName("Id");
            }

            public override string RawTableName => "GetMembersForDiscoveryTeam";

            public override string FuncName => "dbo.func_Management_GetMembersForDiscoveryTeam";

            public SqlFieldName Id { get; }
        }

        /// <summary>
        /// One-column result that exposes only Id. It shares the Management prefix with the two
        /// functions above.
        /// </summary>
        public class FuncManagementGetWorkflowRulesForEndpointTable : DbFuncTable
        {
            public FuncManagementGetWorkflowRulesForEndpointTable()
            {
                Id = GetFieldName("Id");
            }

            public override string RawTableName => "GetWorkflowRulesForEndpoint";

            public override string FuncName => "dbo.func_Management_GetWorkflowRulesForEndpoint";

            public SqlFieldName Id { get; }
        }

        /// <summary>
        /// Id and Name pair under the Reports area prefix. The same two-column shape appears in
        /// FuncReportsGetPoliciesForUserTable and FuncReportsGetTagsForUserTable.
        /// </summary>
        public class FuncReportsGetEndpointsForUserTable : DbFuncTable
        {
            public FuncReportsGetEndpointsForUserTable()
            {
                Id = GetFieldName("Id");
                Name = GetFieldName("Name");
            }

            public override string RawTableName => "GetEndpointsForUser";

            public override string FuncName => "dbo.func_Reports_GetEndpointsForUser";

            public SqlFieldName Id { get; }

            public SqlFieldName Name { get; }
        }

        /// <summary>
        /// Plural "Hierarchies" form: one Names column per EndpointId. Compare the singular form
        /// below, which has a Name column and adds TagId.
        /// </summary>
        public class FuncReportsGetEndpointsWithTagsHierarchiesForUserTable : DbFuncTable
        {
            public FuncReportsGetEndpointsWithTagsHierarchiesForUserTable()
            {
                EndpointId = GetFieldName("EndpointId");
                Names = GetFieldName("Names");
            }

            public override string RawTableName => "GetEndpointsWithTagsHierarchiesForUser";

            public override string FuncName => "dbo.func_Reports_GetEndpointsWithTagsHierarchiesForUser";

            public SqlFieldName EndpointId { get; }

            public SqlFieldName Names { get; }
        }

        /// <summary>
        /// Singular "Hierarchy" form with three columns: EndpointId, Name and TagId. Using Names
        /// here, or TagId on the plural descriptor, would refer to a property that does not exist.
        /// </summary>
        public class FuncReportsGetEndpointsWithTagsHierarchyForUserTable : DbFuncTable
        {
            public FuncReportsGetEndpointsWithTagsHierarchyForUserTable()
            {
                EndpointId = GetFieldName("EndpointId");
                Name = GetFieldName("Name");
                TagId = GetFieldName("TagId");
            }

            public override string RawTableName => "GetEndpointsWithTagsHierarchyForUser";

            public override string FuncName => "dbo.func_Reports_GetEndpointsWithTagsHierarchyForUser";

            public SqlFieldName EndpointId { get; }

            public SqlFieldName Name { get; }

            public SqlFieldName TagId { get; }
        }

        public class FuncReportsGetPoliciesForUserTable : DbFuncTable
        {
            public FuncReportsGetPoliciesForUserTable()
            {
                Id = GetFieldName("Id");
                Name = GetFieldName("Name");
            }

            public override string RawTableName => "GetPoliciesForUser";

            public override string FuncName => "dbo.func_Reports_GetPoliciesForUser";

            public SqlFieldName Id { get; }

            public SqlFieldName Name { get; }
        }

        /// <summary>
        /// The whole result arrives in one column, Result. The raw name says it is XML, so callers
        /// read a single value rather than folder rows.
        /// </summary>
        public class FuncReportsGetReportFoldersInXmlTable : DbFuncTable
        {
            public FuncReportsGetReportFoldersInXmlTable()
            {
                Result = GetFieldName("Result");
            }

            public override string RawTableName => "GetReportFoldersInXml";

            public override string FuncName => "dbo.func_Reports_GetReportFoldersInXml";

            public SqlFieldName Result { get; }
        }

        /// <summary>
        /// Id and Definition columns under the Reports prefix.
        /// </summary>
        public class FuncReportsGetSchedulesTable : DbFuncTable
        {
            public FuncReportsGetSchedulesTable()
            {
                // Definition is a distinct column from Id and is set from its own literal, so each
                // of the two properties maps to exactly one result column.
                Id = GetFieldName("Id");
                Definition = GetFieldName("Definition");
            }

            public override string RawTableName => "GetSchedules";

            public override string FuncName => "dbo.func_Reports_GetSchedules";

            public SqlFieldName Id { get; }

            public SqlFieldName Definition { get; }
        }

        /// <summary>
        /// Returns only Id. For names alongside the ids, FuncReportsGetTagsForUserTable below adds
        /// a Name column.
        /// </summary>
        public class FuncReportsGetTagIdsForUserTable : DbFuncTable
        {
            public FuncReportsGetTagIdsForUserTable()
            {
                Id = GetFieldName("Id");
            }

            public override string RawTableName => "GetTagIdsForUser";

            public override string FuncName => "dbo.func_Reports_GetTagIdsForUser";

            public SqlFieldName Id { get; }
        }

        /// <summary>
        /// Has the same Id column as FuncReportsGetTagIdsForUserTable plus Name.
        /// </summary>
        public class FuncReportsGetTagsForUserTable : DbFuncTable
        {
            public FuncReportsGetTagsForUserTable()
            {
                Id = GetFieldName("Id");
                Name = GetFieldName("Name");
            }

            public override string RawTableName => "GetTagsForUser";

            public override string FuncName => "dbo.func_Reports_GetTagsForUser";

            public SqlFieldName Id { get; }

            public SqlFieldName Name { get; }
        }

        /// <summary>
        /// One-column result under the Sec area prefix that exposes only Id.
        /// </summary>
        public class FuncSecGetRolesForUserTable : DbFuncTable
        {
            public FuncSecGetRolesForUserTable()
            {
                Id = GetFieldName("Id");
            }

            public override string RawTableName => "GetRolesForUser";

            public override string FuncName => "dbo.func_Sec_GetRolesForUser";

            public SqlFieldName Id { get; }
        }

        /// <summary>
        /// Its ElementId and Value columns are the same as in FuncSecGetUserUIdPermissionsTable
        /// below. The two descriptors differ only in RawTableName and FuncName.
        /// </summary>
        public class FuncSecGetUserPermissionsTable : DbFuncTable
        {
            public FuncSecGetUserPermissionsTable()
            {
                ElementId = GetFieldName("ElementId");
                Value = GetFieldName("Value");
            }

            public override string RawTableName => "GetUserPermissions";

            public override string FuncName => "dbo.func_Sec_GetUserPermissions";

            public SqlFieldName ElementId { get; }

            public SqlFieldName Value { get; }
        }

        /// <summary>
        /// Has the same two columns as FuncSecGetUserPermissionsTable. Choosing between the
        /// descriptors selects which function is named, not which columns are available.
        /// </summary>
        public class FuncSecGetUserUIdPermissionsTable : DbFuncTable
        {
            public FuncSecGetUserUIdPermissionsTable()
            {
                ElementId = GetFieldName("ElementId");
                Value = GetFieldName("Value");
            }

            public override string RawTableName => "GetUserUIdPermissions";

            public override string FuncName => "dbo.func_Sec_GetUserUIdPermissions";

            public SqlFieldName ElementId { get; }

            public SqlFieldName Value { get; }
        }

        /// <summary>
        /// A plain table descriptor: it derives from DbTable and defines no FuncName. Name is
        /// declared here because DbTable is not the name-and-id base.
        /// </summary>
        public class GlobalSettingsTable : DbTable
        {
            public GlobalSettingsTable()
            {
                Name = GetFieldName("Name");
                Value = GetFieldName("Value");
                // Encrypted is a column like the others. This descriptor only names it and does
                // nothing to the stored Value.
                Encrypted = GetFieldName("Encrypted");
            }

            public override string RawTableName => "GlobalSettings";

            public SqlFieldName Name { get; }

            public SqlFieldName Value { get; }

            public SqlFieldName Encrypted { get; }
        }

        /// <summary>
        /// Builds on DbTableWithNameAndId, so it adds only Type and IsLogicStatementType here. As
        /// with every descriptor in this file, the Table or View suffix of the class name is absent
        /// from RawTableName, which is "IdentityTypesSelector".
        /// </summary>
        public class IdentityTypesSelectorView : DbTableWithNameAndId
        {
            public IdentityTypesSelectorView()
            {
                Type = GetFieldName("Type");
                IsLogicStatementType = GetFieldName("IsLogicStatementType");
            }

            public override string RawTableName => "IdentityTypesSelector";

            public SqlFieldName Type { get; }

            public SqlFieldName IsLogicStatementType { get; }
        }

        /// <summary>
        /// One of three Ignore*Data tables that each carry PolicyListId. Here the ignored value is
        /// split into Hash and HashType columns, plus FileName.
        /// </summary>
        public class IgnoreHashesDataTable : DbTableWithId
        {
            public IgnoreHashesDataTable()
            {
                PolicyListId = GetFieldName("PolicyListId");
                Hash = GetFieldName("Hash");
                HashType = GetFieldName("HashType");
                FileName = GetFieldName("FileName");
            }

            public override string RawTableName => "IgnoreHashesData";

            public SqlFieldName PolicyListId { get; }

            public SqlFieldName Hash { get; }

            public SqlFieldName HashType { get; }

            public SqlFieldName FileName { get; }
        }

        /// <summary>
        /// Same PolicyListId column as the hash and match ignore tables. The ignored value is a
        /// Location qualified by a LocationType column.
        /// </summary>
        public class IgnoreLocationsDataTable : DbTableWithId
        {
            public IgnoreLocationsDataTable()
            {
                PolicyListId = GetFieldName("PolicyListId");
                Location = GetFieldName("Location");
                LocationType = GetFieldName("LocationType");
            }

            public override string RawTableName => "IgnoreLocationsData";

            public SqlFieldName PolicyListId { get; }

            public SqlFieldName Location { get; }

            public SqlFieldName LocationType { get; }
        }

        /// <summary>
        /// Match and MatchType parallel Location and LocationType in IgnoreLocationsDataTable.
        /// IsPattern is an extra column that only this ignore table has.
        /// </summary>
        public class IgnoreMatchesDataTable : DbTableWithId
        {
            public IgnoreMatchesDataTable()
            {
                PolicyListId = GetFieldName("PolicyListId");
                Match = GetFieldName("Match");
                MatchType = GetFieldName("MatchType");
                IsPattern = GetFieldName("IsPattern");
            }

            public override string RawTableName => "IgnoreMatchesData";

            public SqlFieldName PolicyListId { get; }

            public SqlFieldName Match { get; }

            public SqlFieldName MatchType { get; }

            public SqlFieldName IsPattern { get; }
        }

        /// <summary>
        /// Derives from DbTable, not DbTableWithId, so it has no inherited Id. Each row is
        /// described only by SearchId and EndpointId.
        /// </summary>
        public class LastSearchesByEndpointView : DbTable
        {
            public LastSearchesByEndpointView()
            {
                SearchId = GetFieldName("SearchId");
                EndpointId = GetFieldName("EndpointId");
            }

            public override string RawTableName => "LastSearchesByEndpoint";

            public SqlFieldName SearchId { get; }

            public SqlFieldName EndpointId { get; }
        }

        /// <summary>
        /// Adds LocationFileTypeId and Active to the columns that DbTableWithNameAndId provides.
        /// </summary>
        public class LocationFileTypeMappingsTable : DbTableWithNameAndId
        {
            public LocationFileTypeMappingsTable()
            {
                LocationFileTypeId = GetFieldName("LocationFileTypeId");
                Active = GetFieldName("Active");
            }

            public override string RawTableName => "LocationFileTypeMappings";

            public SqlFieldName LocationFileTypeId { get; }

            public SqlFieldName Active { get; }
        }

        /// <summary>
        /// Has no constructor and declares no columns. Every field it exposes comes from
        /// DbTableWithNameAndId, and only the object name is set here.
        /// </summary>
        public class LocationFileTypesTable : DbTableWithNameAndId
        {
            public override string RawTableName => "LocationFileTypes";
        }

        /// <summary>
        /// Derives from plain DbTable, so ResultId is declared as an ordinary column here rather
        /// than an inherited key.
        /// </summary>
        public class LocationsResultsActionsView : DbTable
        {
            public LocationsResultsActionsView()
            {
                ResultId = GetFieldName("ResultId");
                ActionType = GetFieldName("ActionType");
                PolicyListId = GetFieldName("PolicyListId");
                ReasonId = GetFieldName("ReasonId");
                ReasonText = GetFieldName("ReasonText");
                // This is the sixth and last GetFieldName call. Each property is get-only, so one
                // left out of this constructor would stay at its default value.
                Confirmed = GetFieldName("Confirmed");
            }

            public override string RawTableName => "LocationsResultsActions";

            public SqlFieldName ResultId { get; }

            public SqlFieldName ActionType { get; }

            public SqlFieldName PolicyListId { get; }

            public SqlFieldName ReasonId { get; }

            public SqlFieldName ReasonText { get; }

            public SqlFieldName Confirmed { get; }
        }

        /// <summary>
        /// Adds five columns to the Id from DbTableWithId. LogTypeId sits next to LogTypesTable
        /// below, which contributes only its raw name and inherited columns.
        /// </summary>
        public class LogDataTable : DbTableWithId
        {
            public LogDataTable()
            {
                Timestamp = GetFieldName("Timestamp");
                EndpointId = GetFieldName("EndpointId");
                UserId = GetFieldName("UserId");
                LogTypeId = GetFieldName("LogTypeId");
                Message = GetFieldName("Message");
            }

            public override string RawTableName => "LogData";

            public SqlFieldName Timestamp { get; }

            public SqlFieldName EndpointId { get; }

            public SqlFieldName UserId { get; }

            public SqlFieldName LogTypeId { get; }

            public SqlFieldName Message { get; }
        }

        /// <summary>
        /// Has a single Message column beside the inherited Id. The name matches
        /// LogDataTable.Message, but the two are separate SqlFieldName instances from separate
        /// descriptors.
        /// </summary>
        public class LogDataImportExcludeTable : DbTableWithId
        {
            public LogDataImportExcludeTable()
            {
                Message = GetFieldName("Message");
            }

            public override string RawTableName => "LogDataImportExclude";

            public SqlFieldName Message { get; }
        }

        /// <summary>
        /// Like LocationFileTypesTable, it defines only RawTableName, so its columns come entirely
        /// from DbTableWithNameAndId.
        /// </summary>
        public class LogTypesTable : DbTableWithNameAndId
        {
            public override string RawTableName => "LogTypes";
        }

        /// <summary>
        /// Reason and Type columns on top of the inherited Id.
        /// </summary>
        public class MatchActionsReasonsTable : DbTableWithId
        {
            public MatchActionsReasonsTable()
            {
                Reason = GetFieldName("Reason");
                Type = GetFieldName("Type");
            }

            public override string RawTableName => "MatchActionsReasons";

            public SqlFieldName Reason { get; }

            public SqlFieldName Type { get; }
        }

        /// <summary>
        /// The widest descriptor in this file, with eleven local columns beside the inherited Id.
        /// </summary>
        public class MatchDataHistoryTable : DbTableWithId
        {
            public MatchDataHistoryTable()
            {
                // All eleven literals match their property names one to one. Keep that order and
                // pairing when adding a column, since each property can be assigned only here.
                MatchId = GetFieldName("MatchId");
                Timestamp = GetFieldName("Timestamp");
                ActionTime = GetFieldName("ActionTime");
                ActionType = GetFieldName("ActionType");
                Count = GetFieldName("Count");
                SearchId = GetFieldName("SearchId");
                IsDefault = GetFieldName("IsDefault");
                IsLast = GetFieldName("IsLast");
                IsLocationAction = GetFieldName("IsLocationAction");
                RemoteResult = GetFieldName("RemoteResult");
                ReasonId = GetFieldName("ReasonId");
            }

            public override string RawTableName => "MatchDataHistory";

            public SqlFieldName MatchId { get; }

            public SqlFieldName Timestamp { get; }

            public SqlFieldName ActionTime { get; }

            public SqlFieldName ActionType { get; }

            public SqlFieldName Count { get; }

            public SqlFieldName SearchId { get; }

            public SqlFieldName IsDefault { get; }

            public SqlFieldName IsLast { get; }

            public SqlFieldName IsLocationAction { get; }

            public SqlFieldName RemoteResult { get; }

            public SqlFieldName ReasonId { get; }
        }

        /// <summary>
        /// Derives from DbTable, so unlike MatchDataHistoryTable it has no inherited Id. It is
        /// described only by these three id-style columns.
        /// </summary>
        public class MatchDataHistoryErrorsTable : DbTable
        {
            public MatchDataHistoryErrorsTable()
            {
                MatchDataHistoryId = GetFieldName("MatchDataHistoryId");
                ClientErrorMapId = GetFieldName("ClientErrorMapId");
                DestinationId = GetFieldName("DestinationId");
            }

            public override string RawTableName => "MatchDataHistoryErrors";

            public SqlFieldName MatchDataHistoryId { get; }

            public SqlFieldName ClientErrorMapId { get; }

            public SqlFieldName DestinationId { get; }
        }

        /// <summary>
        /// Has an inherited Id plus a single Destination text column.
        /// </summary>
        public class MatchDataHistoryErrorsDestinationsTable : DbTableWithId
        {
            public MatchDataHistoryErrorsDestinationsTable()
            {
                Destination = GetFieldName("Destination");
            }

            public override string RawTableName => "MatchDataHistoryErrorsDestinations";

            public SqlFieldName Destination { get; }
        }

        public partial class MatchDataImportExcludeTable : DbTableWithId
        {
            public MatchDataImportExcludeTable()
            {
                Match = GetFieldName("Match");
                MatchType = GetFieldName("MatchType");
                Location = GetFieldName("Location");
                LocationType = GetFieldName("LocationType");
            }

            /// <summary>
            /// The raw name carries no Table suffix, following the same rule as every other
            /// descriptor here.
            /// </summary>
            public override string RawTableName => "MatchDataImportExclude";

            /// <summary>
            /// Match and MatchType are declared in the same pairing as in IgnoreMatchesDataTable,
            /// but without that table's PolicyListId and IsPattern columns.
            /// </summary>
            public SqlFieldName Match { get; }

            public SqlFieldName MatchType { get; }
        }
    }
}

/*
 * Describes database tables and two table types as typed column handles. Each nested table class
 * returns its table name from RawTableName. In a public parameterless constructor it passes each
 * column's literal name to the inherited GetFieldName and keeps the returned SqlFieldName in a
 * get-only property, so a column is reached through a table instance, for example a
 * RemoteSearchesPartsTable's Retries. The two DbTableType classes instead build SqlMetaData
 * descriptors, keep each one in a property, and append the same objects to the inherited columns
 * collection in a fixed order, with TypeName giving the type's name.
 */
using System;
using EvneNo.Data.SqlBuilder;
using System.ComponentModel;
using System.Data;
using Microsoft.SqlServer.Server;
using EvneNo.Data;

namespace EvneNo.Console.Data
{
    public static partial class DbSchema
    {
        public partial class ProfileSettingsTable : DbTable
        {
            /// <summary>
            /// The table name is the only value this class body computes. The five get-only
            /// auto-properties below can be assigned only from a constructor or an initializer of
            /// this partial class.
            /// </summary>
            public override string RawTableName => "ProfileSettings";

            /// <summary>
            /// Name, Value and Encrypted repeat the column set of ReplicationSettingsTable. UserId
            /// and AdminDefault are the two columns this table adds.
            /// </summary>
            public SqlFieldName UserId { get; }
            public SqlFieldName Name { get; }
            public SqlFieldName Value { get; }
            public SqlFieldName Encrypted { get; }
            public SqlFieldName AdminDefault { get; }
        }

        public partial class RemoteSearchesTable : DbTableWithId
        {
            /// <summary>
            /// Assigns all three handles, one call each. The literal passed always matches the
            /// property name, so PolicyId receives GetFieldName("PolicyId"). Keep that pairing when
            /// adding a column: declare the property, assign it here, and spell the literal as the
            /// column, because the string goes to GetFieldName unchanged.
            /// </summary>
            public RemoteSearchesTable()
            {
                PolicyId = GetFieldName("PolicyId");
                ClientTaskId = GetFieldName("ClientTaskId");
                IsReady = GetFieldName("IsReady");
            }


            /// <summary>
            /// Used as the table name for the three handles above. Changing this string does not
            /// change the column literals in the constructor.
            /// </summary>
            public override string RawTableName => "RemoteSearches";

            public SqlFieldName PolicyId { get; }
            public SqlFieldName ClientTaskId { get; }
            public SqlFieldName IsReady { get; }
        }

        public partial class RemoteSearchesPartsTable : DbTableWithId
        {
            /// <summary>
            /// Sets all seven handles in the order they are declared below. None is computed from
            /// another, so adding or removing one touches only its own property and its own line
            /// here.
            /// </summary>
            public RemoteSearchesPartsTable()
            {
                RemoteSearchId = GetFieldName("RemoteSearchId");
                AssignedEndpointId = GetFieldName("AssignedEndpointId");
                PolicyId = GetFieldName("PolicyId");
                IsAnalysis = GetFieldName("IsAnalysis");
                Timestamp = GetFieldName("Timestamp");
                State = GetFieldName("State");
                Retries = GetFieldName("Retries");
            }


            public override string RawTableName => "RemoteSearchesParts";

            /// <summary>
            /// PolicyId also exists on RemoteSearchesTable, but each is a separate property of a
            /// separate class. A query must take it from the instance of the table it means.
            /// </summary>
            public SqlFieldName RemoteSearchId { get; }
            public SqlFieldName AssignedEndpointId { get; }
            public SqlFieldName PolicyId { get; }
            public SqlFieldName IsAnalysis { get; }
            public SqlFieldName Timestamp { get; }
            public SqlFieldName State { get; }
            public SqlFieldName Retries { get; }
        }

        public partial class RemoteSearchesPartsTargetsTable : DbTable
        {
            /// <summary>
            /// Four handles. The literal "Index" is passed unchanged, like every other name here,
            /// and this class applies no quoting to it.
            /// </summary>
            public RemoteSearchesPartsTargetsTable()
            {
                RemoteSearchPartId = GetFieldName("RemoteSearchPartId");
                Index = GetFieldName("Index");
                TargetId = GetFieldName("TargetId");
                TargetName = GetFieldName("TargetName");
            }


            public override string RawTableName => "RemoteSearchesPartsTargets";

            public SqlFieldName RemoteSearchPartId { get; }
            public SqlFieldName Index { get; }
            public SqlFieldName TargetId { get; }
            public SqlFieldName TargetName { get; }
        }

        public partial class ReplicationSettingsTable : DbTable
        {
            /// <summary>
            /// Same three column names as the matching handles of ProfileSettingsTable. Each class
            /// calls GetFieldName on its own, so the handles are not shared between the two table
            /// objects.
            /// </summary>
            public ReplicationSettingsTable()
            {
                Name = GetFieldName("Name");
                Value = GetFieldName("Value");
                Encrypted = GetFieldName("Encrypted");
            }


            public override string RawTableName => "ReplicationSettings";

            public SqlFieldName Name { get; }
            public SqlFieldName Value { get; }
            public SqlFieldName Encrypted { get; }
        }

        public partial class ReportsTable : DbTableWithId
        {
            /// <summary>
            /// Sets all ten handles, one GetFieldName call per column. Title, FolderId and Priority
            /// also appear on ReportsFoldersTable, each through its own instance.
            /// </summary>
            public ReportsTable()
            {
                Title = GetFieldName("Title");
                Definition = GetFieldName("Definition");
                Flags = GetFieldName("Flags");
                TuneFlags = GetFieldName("TuneFlags");
                UsedReports = GetFieldName("UsedReports");
                FolderId = GetFieldName("FolderId");
                OwnerId = GetFieldName("OwnerId");
                Priority = GetFieldName("Priority");
                Description = GetFieldName("Description");
                DesignNotes = GetFieldName("DesignNotes");
            }


            /// <summary>
            /// Ten handles above go with this name. Definition, Flags and TuneFlags are only column
            /// handles here, and no values are read or parsed in this class.
            /// </summary>
            public override string RawTableName => "Reports";

            public SqlFieldName Title { get; }
            public SqlFieldName Definition { get; }
            public SqlFieldName Flags { get; }
            public SqlFieldName TuneFlags { get; }
            public SqlFieldName UsedReports { get; }
            public SqlFieldName FolderId { get; }
            public SqlFieldName OwnerId { get; }
            public SqlFieldName Priority { get; }
            public SqlFieldName Description { get; }
            public SqlFieldName DesignNotes { get; }
        }

        public partial class ReportsFoldersTable : DbTableWithId
        {
            /// <summary>
            /// Three handles. FolderId exists both here and on ReportsTable, so the two tables
            /// expose a column of the same spelling.
            /// </summary>
            public ReportsFoldersTable()
            {
                Title = GetFieldName("Title");
                FolderId = GetFieldName("FolderId");
                Priority = GetFieldName("Priority");
            }


            public override string RawTableName => "ReportsFolders";

            public SqlFieldName Title { get; }
            public SqlFieldName FolderId { get; }
            public SqlFieldName Priority { get; }
        }

        public partial class ResultsActionsTable : DbTable
        {
            /// <summary>
            /// Sets all seven handles. IsMatch, ReasonId, ReasonText and Confirmed are plain column
            /// handles, and this class attaches no type or default to them.
            /// </summary>
            public ResultsActionsTable()
            {
                ResultId = GetFieldName("ResultId");
                IsMatch = GetFieldName("IsMatch");
                ActionType = GetFieldName("ActionType");
                PolicyListId = GetFieldName("PolicyListId");
                ReasonId = GetFieldName("ReasonId");
                ReasonText = GetFieldName("ReasonText");
                Confirmed = GetFieldName("Confirmed");
            }


            public override string RawTableName => "ResultsActions";

            public SqlFieldName ResultId { get; }
            public SqlFieldName IsMatch { get; }
            public SqlFieldName ActionType { get; }
            public SqlFieldName PolicyListId { get; }
            public SqlFieldName ReasonId { get; }
            public SqlFieldName ReasonText { get; }
            public SqlFieldName Confirmed { get; }
        }

        public partial class RolesTable : DbTableWithNameAndId
        {
            /// <summary>
            /// Sets only the five handles declared below. Members that come from the
            /// DbTableWithNameAndId base are not assigned in this constructor. ADGroups and ADRoots
            /// are passed with the same capitals as the property names.
            /// </summary>
            public RolesTable()
            {
                UsersServiceKey = GetFieldName("UsersServiceKey");
                OwnerId = GetFieldName("OwnerId");
                ADGroups = GetFieldName("ADGroups");
                ADRoots = GetFieldName("ADRoots");
                Template = GetFieldName("Template");
            }


            public override string RawTableName => "Roles";

            public SqlFieldName UsersServiceKey { get; }
            public SqlFieldName OwnerId { get; }
            public SqlFieldName ADGroups { get; }
            public SqlFieldName ADRoots { get; }
            public SqlFieldName Template { get; }
        }

        public partial class RolesPermissionsTable : DbTable
        {
            /// <summary>
            /// Same four columns as RolesUidPermissionsTable, in the same order. Only RawTableName
            /// tells the two classes apart.
            /// </summary>
            public RolesPermissionsTable()
            {
                RoleId = GetFieldName("RoleId");
                ElementId = GetFieldName("ElementId");
                Type = GetFieldName("Type");
                Value = GetFieldName("Value");
            }


            /// <summary>
            /// Differs from RolesUidPermissionsTable only by this returned string.
            /// </summary>
            public override string RawTableName => "RolesPermissions";

            public SqlFieldName RoleId { get; }
            public SqlFieldName ElementId { get; }
            public SqlFieldName Type { get; }
            public SqlFieldName Value { get; }
        }

        public partial class RolesUidPermissionsTable : DbTable
        {
            /// <summary>
            /// Same four handles as RolesPermissionsTable. Code that builds a query from RoleId,
            /// ElementId, Type and Value works with either instance, because both classes expose
            /// these properties with the same names.
            /// </summary>
            public RolesUidPermissionsTable()
            {
                RoleId = GetFieldName("RoleId");
                ElementId = GetFieldName("ElementId");
                Type = GetFieldName("Type");
                Value = GetFieldName("Value");
            }


            /// <summary>
            /// Differs from RolesPermissionsTable only by this returned string.
            /// </summary>
            public override string RawTableName => "RolesUidPermissions";

            public SqlFieldName RoleId { get; }
            public SqlFieldName ElementId { get; }
            public SqlFieldName Type { get; }
            public SqlFieldName Value { get; }
        }

        public partial class SearchDetailsTable : DbTableWithId
        {
            /// <summary>
            /// Sets all ten handles. The four count columns, from LocationsCount through
            /// SecureSkippedCount, are separate handles, and nothing here relates or sums them.
            /// </summary>
            public SearchDetailsTable()
            {
                UserId = GetFieldName("UserId");
                SearchStart = GetFieldName("SearchStart");
                SearchEnd = GetFieldName("SearchEnd");
                Origin = GetFieldName("Origin");
                TaskId = GetFieldName("TaskId");
                TaskName = GetFieldName("TaskName");
                LocationsCount = GetFieldName("LocationsCount");
                MatchLocationsCount = GetFieldName("MatchLocationsCount");
                MatchesCount = GetFieldName("MatchesCount");
                SecureSkippedCount = GetFieldName("SecureSkippedCount");
            }


            public override string RawTableName => "SearchDetails";

            public SqlFieldName UserId { get; }
            public SqlFieldName SearchStart { get; }
            public SqlFieldName SearchEnd { get; }
            public SqlFieldName Origin { get; }
            public SqlFieldName TaskId { get; }
            public SqlFieldName TaskName { get; }
            public SqlFieldName LocationsCount { get; }
            public SqlFieldName MatchLocationsCount { get; }
            public SqlFieldName MatchesCount { get; }
            public SqlFieldName SecureSkippedCount { get; }
        }

        public partial class SearchesProgressTable : DbTable
        {
            /// <summary>
            /// Sets twelve handles, the most of any class in this file. UpdateTimestamp and
            /// ChangeTimestamp are distinct columns with distinct handles, so code must pick the
            /// one it means.
            /// </summary>
            public SearchesProgressTable()
            {
                EndpointId = GetFieldName("EndpointId");
                IsActive = GetFieldName("IsActive");
                TaskId = GetFieldName("TaskId");
                GlobalCurrent = GetFieldName("GlobalCurrent");
                GlobalTotal = GetFieldName("GlobalTotal");
                AreaProgress = GetFieldName("AreaProgress");
                LocationsWithMatches = GetFieldName("LocationsWithMatches");
                LocationsSearched = GetFieldName("LocationsSearched");
                TotalMatchesFound = GetFieldName("TotalMatchesFound");
                UpdateTimestamp = GetFieldName("UpdateTimestamp");
                ChangeTimestamp = GetFieldName("ChangeTimestamp");
                State = GetFieldName("State");
            }


            /// <summary>
            /// Derives from DbTable, and all twelve of its handles are declared in this body.
            /// </summary>
            public override string RawTableName => "SearchesProgress";

            public SqlFieldName EndpointId { get; }
            public SqlFieldName IsActive { get; }
            public SqlFieldName TaskId { get; }
            public SqlFieldName GlobalCurrent { get; }
            public SqlFieldName GlobalTotal { get; }
            public SqlFieldName AreaProgress { get; }
            public SqlFieldName LocationsWithMatches { get; }
            public SqlFieldName LocationsSearched { get; }
            public SqlFieldName TotalMatchesFound { get; }
            public SqlFieldName UpdateTimestamp { get; }
            public SqlFieldName ChangeTimestamp { get; }
            public SqlFieldName State { get; }
        }

        public partial class SearchHistoryTable : DbTableWithId
        {
            /// <summary>
            /// Four handles. EndpointId, SourceEndpointId and EnsuredSourceEndpointId differ only
            /// by prefix, and each maps to its own literal, so a mix-up here would point a query at
            /// the wrong column.
            /// </summary>
            public SearchHistoryTable()
            {
                SearchId = GetFieldName("SearchId");
                EndpointId = GetFieldName("EndpointId");
                SourceEndpointId = GetFieldName("SourceEndpointId");
                EnsuredSourceEndpointId = GetFieldName("EnsuredSourceEndpointId");
            }


            public override string RawTableName => "SearchHistory";

            public SqlFieldName SearchId { get; }
            public SqlFieldName EndpointId { get; }
            public SqlFieldName SourceEndpointId { get; }
            public SqlFieldName EnsuredSourceEndpointId { get; }
        }

        public partial class ServiceTasksTable : DbTableWithId
        {
            /// <summary>
            /// Sets all ten handles. Timestamp, StartRun and LastRun are three separate columns,
            /// and Definition, Schedule and Info are only handles, with no parsing in this class.
            /// </summary>
            public ServiceTasksTable()
            {
                Timestamp = GetFieldName("Timestamp");
                Enabled = GetFieldName("Enabled");
                Type = GetFieldName("Type");
                Flags = GetFieldName("Flags");
                Definition = GetFieldName("Definition");
                Schedule = GetFieldName("Schedule");
                StartRun = GetFieldName("StartRun");
                LastRun = GetFieldName("LastRun");
                Info = GetFieldName("Info");
                OwnerId = GetFieldName("OwnerId");
            }


            public override string RawTableName => "ServiceTasks";

            public SqlFieldName Timestamp { get; }
            public SqlFieldName Enabled { get; }
            public SqlFieldName Type { get; }
            public SqlFieldName Flags { get; }
            public SqlFieldName Definition { get; }
            public SqlFieldName Schedule { get; }
            public SqlFieldName StartRun { get; }
            public SqlFieldName LastRun { get; }
            public SqlFieldName Info { get; }
            public SqlFieldName OwnerId { get; }
        }

        public partial class SessionsTable : DbTableWithId
        {
            /// <summary>
            /// Two handles, UserId and Expiration. No expiry logic is present, only the column
            /// names.
            /// </summary>
            public SessionsTable()
            {
                UserId = GetFieldName("UserId");
                Expiration = GetFieldName("Expiration");
            }


            public override string RawTableName => "Sessions";

            public SqlFieldName UserId { get; }
            public SqlFieldName Expiration { get; }
        }

        public partial class SourceEndpointsView : DbTableWithNameAndId
        {
            /// <summary>
            /// Sets the nine handles below. ActiveDirectoryId and ActiveDirectoryPath are separate
            /// literals, as are Platform and PlatformType.
            /// </summary>
            public SourceEndpointsView()
            {
                OriginalName = GetFieldName("OriginalName");
                Type = GetFieldName("Type");
                RegisteredId = GetFieldName("RegisteredId");
                State = GetFieldName("State");
                Email = GetFieldName("Email");
                Platform = GetFieldName("Platform");
                PlatformType = GetFieldName("PlatformType");
                ActiveDirectoryId = GetFieldName("ActiveDirectoryId");
                ActiveDirectoryPath = GetFieldName("ActiveDirectoryPath");
            }


            /// <summary>
            /// This string, not the class name, is the name this class returns. It has no suffix.
            /// </summary>
            public override string RawTableName => "SourceEndpoints";

            public SqlFieldName OriginalName { get; }
            public SqlFieldName Type { get; }
            public SqlFieldName RegisteredId { get; }
            public SqlFieldName State { get; }
            public SqlFieldName Email { get; }
            public SqlFieldName Platform { get; }
            public SqlFieldName PlatformType { get; }
            public SqlFieldName ActiveDirectoryId { get; }
            public SqlFieldName ActiveDirectoryPath { get; }
        }

        public partial class SystemUsersTable : DbTableWithNameAndId
        {
            /// <summary>
            /// Sets all seven handles. Password and PasswordSalt are column handles only, and this
            /// class reads, writes or transforms no values.
            /// </summary>
            public SystemUsersTable()
            {
                DisplayName = GetFieldName("DisplayName");
                Email = GetFieldName("Email");
                Password = GetFieldName("Password");
                PasswordSalt = GetFieldName("PasswordSalt");
                IsLocked = GetFieldName("IsLocked");
                FailedLogOnCount = GetFieldName("FailedLogOnCount");
                LastLogOnTime = GetFieldName("LastLogOnTime");
            }


            public override string RawTableName => "SystemUsers";

            public SqlFieldName DisplayName { get; }
            public SqlFieldName Email { get; }
            public SqlFieldName Password { get; }
            public SqlFieldName PasswordSalt { get; }
            public SqlFieldName IsLocked { get; }
            public SqlFieldName FailedLogOnCount { get; }
            public SqlFieldName LastLogOnTime { get; }
        }

        public partial class SystemUsersInRolesTable : DbTable
        {
            /// <summary>
            /// Two handles and nothing else. Neither column is marked as a key in this class.
            /// </summary>
            public SystemUsersInRolesTable()
            {
                UserId = GetFieldName("UserId");
                RoleId = GetFieldName("RoleId");
            }

            public override string RawTableName => "SystemUsersInRoles";

            public SqlFieldName UserId { get; }
            public SqlFieldName RoleId { get; }
        }

        public partial class TagsTable : DbTableWithNameAndId
        {
            /// <summary>
            /// Sets five handles, including ParentId, which names a column of the same table family
            /// as its own Id handle's base. No tree walk is done here.
            /// </summary>
            public TagsTable()
            {
                Type = GetFieldName("Type");
                Query = GetFieldName("Query");
                ParentId = GetFieldName("ParentId");
                OwnerId = GetFieldName("OwnerId");
                ActiveDirectoryId = GetFieldName("ActiveDirectoryId");
            }

            public override string RawTableName => "Tags";

            public SqlFieldName Type { get; }
            public SqlFieldName Query { get; }
            public SqlFieldName ParentId { get; }
            public SqlFieldName OwnerId { get; }
            public SqlFieldName ActiveDirectoryId { get; }
        }

        public partial class TagsEndpointsTable : DbTable
        {
            /// <summary>
            /// Two handles, TagId and EndpointId, each from its literal.
            /// </summary>
            public TagsEndpointsTable()
            {
                TagId = GetFieldName("TagId");
                EndpointId = GetFieldName("EndpointId");
            }

            public override string RawTableName => "TagsEndpoints";

            public SqlFieldName TagId { get; }
            public SqlFieldName EndpointId { get; }
        }

        public partial class UploadsTable : DbTableWithId
        {
            /// <summary>
            /// Sets all eight handles. Timestamp and ImportTimestamp are distinct columns, as are
            /// State and ResumeState.
            /// </summary>
            public UploadsTable()
            {
                Type = GetFieldName("Type");
                Flags = GetFieldName("Flags");
                Timestamp = GetFieldName("Timestamp");
                State = GetFieldName("State");
                EndpointGuid = GetFieldName("EndpointGuid");
                ResumeState = GetFieldName("ResumeState");
                Config = GetFieldName("Config");
                ImportTimestamp = GetFieldName("ImportTimestamp");
            }

            public override string RawTableName => "Uploads";

            public SqlFieldName Type { get; }
            public SqlFieldName Flags { get; }
            public SqlFieldName Timestamp { get; }
            public SqlFieldName State { get; }
            public SqlFieldName EndpointGuid { get; }
            public SqlFieldName ResumeState { get; }
            public SqlFieldName Config { get; }
            public SqlFieldName ImportTimestamp { get; }
        }


        public partial class UsersTable : DbTableWithNameAndId
        {
            /// <summary>
            /// Overrides only RawTableName and declares no column handles in this body, unlike
            /// every other table class here.
            /// </summary>
            public override string RawTableName => "Users";
        }


        public partial class WorkflowClientConfigurationTable : DbTable
        {
            /// <summary>
            /// Three handles. Key and Value are passed as plain literals like every other column
            /// name.
            /// </summary>
            public WorkflowClientConfigurationTable()
            {
                Key = GetFieldName("Key");
                Value = GetFieldName("Value");
                IsOutlook = GetFieldName("IsOutlook");
            }


            public override string RawTableName => "WorkflowClientConfiguration";

            public SqlFieldName Key { get; }
            public SqlFieldName Value { get; }
            public SqlFieldName IsOutlook { get; }
        }

        public partial class WorkflowRepeatNotificationsTable : DbTableWithId
        {
            /// <summary>
            /// Sets four handles. LastNotificationDate and LocationAssigned are only column names
            /// here, and no notification timing is computed.
            /// </summary>
            public WorkflowRepeatNotificationsTable()
            {
                NotificationId = GetFieldName("NotificationId");
                UserId = GetFieldName("UserId");
                LocationAssigned = GetFieldName("LocationAssigned");
                LastNotificationDate = GetFieldName("LastNotificationDate");
            }


            public override string RawTableName => "WorkflowRepeatNotifications";

            public SqlFieldName NotificationId { get; }
            public SqlFieldName UserId { get; }
            public SqlFieldName LocationAssigned { get; }
            public SqlFieldName LastNotificationDate { get; }
        }

        public partial class WorkflowRuleAssignmentsTable : DbTable
        {
            /// <summary>
            /// Same three columns as WorkflowRuleAssociationsTable. Only the returned table name
            /// differs.
            /// </summary>
            public WorkflowRuleAssignmentsTable()
            {
                WorkflowRuleId = GetFieldName("WorkflowRuleId");
                ElementId = GetFieldName("ElementId");
                Type = GetFieldName("Type");
            }


            /// <summary>
            /// Differs from WorkflowRuleAssociationsTable only by this string.
            /// </summary>
            public override string RawTableName => "WorkflowRuleAssignments";

            public SqlFieldName WorkflowRuleId { get; }
            public SqlFieldName ElementId { get; }
            public SqlFieldName Type { get; }
        }

        public partial class WorkflowRuleAssociationsTable : DbTable
        {
            /// <summary>
            /// Same three handles as WorkflowRuleAssignmentsTable. Code reading WorkflowRuleId,
            /// ElementId and Type can use either class's instance.
            /// </summary>
            public WorkflowRuleAssociationsTable()
            {
                WorkflowRuleId = GetFieldName("WorkflowRuleId");
                ElementId = GetFieldName("ElementId");
                Type = GetFieldName("Type");
            }


            /// <summary>
            /// Differs from WorkflowRuleAssignmentsTable only by this string.
            /// </summary>
            public override string RawTableName => "WorkflowRuleAssociations";

            public SqlFieldName WorkflowRuleId { get; }
            public SqlFieldName ElementId { get; }
            public SqlFieldName Type { get; }
        }

        public partial class WorkflowRuleNotificationsTable : DbTable
        {
            /// <summary>
            /// Four handles. NotificationId also appears on WorkflowRepeatNotificationsTable as a
            /// separate property of that class.
            /// </summary>
            public WorkflowRuleNotificationsTable()
            {
                NotificationId = GetFieldName("NotificationId");
                WorkflowRuleId = GetFieldName("WorkflowRuleId");
                EventType = GetFieldName("EventType");
                Repeating = GetFieldName("Repeating");
            }


            public override string RawTableName => "WorkflowRuleNotifications";

            public SqlFieldName NotificationId { get; }
            public SqlFieldName WorkflowRuleId { get; }
            public SqlFieldName EventType { get; }
            public SqlFieldName Repeating { get; }
        }

        public partial class WorkflowRulesTable : DbTableWithNameAndId
        {
            /// <summary>
            /// Sets eleven handles. ClassifyOnClient, SendToClient and RunScriptInUserContext are
            /// three separate column literals, and Script and Definition are handles only, with no
            /// content handled here.
            /// </summary>
            public WorkflowRulesTable()
            {
                Version = GetFieldName("Version");
                ClassificationId = GetFieldName("ClassificationId");
                ResultsAction = GetFieldName("ResultsAction");
                Definition = GetFieldName("Definition");
                Description = GetFieldName("Description");
                OwnerId = GetFieldName("OwnerId");
                ClassifyOnClient = GetFieldName("ClassifyOnClient");
                SendToClient = GetFieldName("SendToClient");
                NotificationsToSendAlways = GetFieldName("NotificationsToSendAlways");
                RunScriptInUserContext = GetFieldName("RunScriptInUserContext");
                Script = GetFieldName("Script");
            }


            public override string RawTableName => "WorkflowRules";

            public SqlFieldName Version { get; }
            public SqlFieldName ClassificationId { get; }
            public SqlFieldName ResultsAction { get; }
            public SqlFieldName Definition { get; }
            public SqlFieldName Description { get; }
            public SqlFieldName OwnerId { get; }
            public SqlFieldName ClassifyOnClient { get; }
            public SqlFieldName SendToClient { get; }
            public SqlFieldName NotificationsToSendAlways { get; }
            public SqlFieldName RunScriptInUserContext { get; }
            public SqlFieldName Script { get; }
        }


        public partial class AclsTableDbType : DbTableType
        {
            /// <summary>
            /// Each property holds the same SqlMetaData object that the constructor adds to
            /// columns. A column's metadata can therefore be reached by name through the property
            /// or by position through columns.
            /// </summary>
            public SqlMetaData AceId { get; }
            public SqlMetaData Who { get; }
            public SqlMetaData AceType { get; }
            public SqlMetaData AceRights { get; }
            public SqlMetaData AceFlags { get; }

            /// <summary>
            /// All five descriptors are created before any Add call, so columns.Add receives set
            /// references. Adding first would add the properties' default null.
            /// </summary>
            public AclsTableDbType()
            {
                AceId = new SqlMetaData("AceId", SqlDbType.Int);
                // NVarChar needs a maximum length. SqlMetaData.Max, which is -1, declares an
                // unbounded nvarchar(max) column.
                Who = new SqlMetaData("Who", SqlDbType.NVarChar, SqlMetaData.Max);
                AceType = new SqlMetaData("AceType", SqlDbType.Int);
                // BigInt is 64-bit, so it holds values the Int columns cannot. For example,
                // 4294967296 (2 to the 32nd) fits here but exceeds int's 2147483647.
                AceRights = new SqlMetaData("AceRights", SqlDbType.BigInt);
                AceFlags = new SqlMetaData("AceFlags", SqlDbType.Int);

                // The order of these calls fixes each column's position in columns, with AceId
                // first and AceFlags fifth. Reordering them moves every later column.
                columns.Add(AceId);
                columns.Add(Who);
                columns.Add(AceType);
                columns.Add(AceRights);
                columns.Add(AceFlags);
            }


            /// <summary>
            /// Returns "AclsTable" as this type's name. The five descriptors above describe its
            /// columns.
            /// </summary>
            public override string TypeName => "AclsTable";
        }

        public partial class ActionsTableDbType : DbTableType
        {
            /// <summary>
            /// Like AclsTableDbType, each property holds the same descriptor the constructor adds
            /// to columns.
            /// </summary>
            public SqlMetaData Type { get; }
            public SqlMetaData Timestamp { get; }
            public SqlMetaData IsLocationAction { get; }

            /// <summary>
            /// Builds all three descriptors before adding any, so no null reaches columns.
            /// </summary>
            public ActionsTableDbType()
            {
                Type = new SqlMetaData("Type", SqlDbType.Int);
                // SqlDbType.DateTime is SQL Server's datetime, which stores times in steps of
                // about 3.33 milliseconds. Finer parts of a .NET DateTime are rounded.
                Timestamp = new SqlMetaData("Timestamp", SqlDbType.DateTime);
                // Bit holds 0 or 1 and pairs with a .NET bool.
                IsLocationAction = new SqlMetaData("IsLocationAction", SqlDbType.Bit);

                // Positions follow this order: Type first, Timestamp second, IsLocationAction
                // third.
                columns.Add(Type);
                columns.Add(Timestamp);
                columns.Add(IsLocationAction);
            }

            /// <summary>
            /// Returns "ActionsTable" as this type's name. The three columns above describe it.
            /// </summary>
            public override string TypeName => "ActionsTable";
        }

    } // class
} // ns

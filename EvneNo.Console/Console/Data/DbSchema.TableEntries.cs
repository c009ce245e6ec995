/*
 * Declares the shared schema objects for the console's database: one static readonly instance per
 * table, view, function result and table type, all created when DbSchema's static fields are
 * initialized. Each table class written out here passes every column name as a string literal to
 * the inherited GetFieldName in its constructor. It stores the returned SqlFieldName in a property
 * whose setter is private, and overrides RawTableName with the database object's name. Callers
 * reach a column through these instances, as in DbSchema.Acls.AceId, rather than spelling column
 * names themselves. Since every instance lives in a static field, each caller is handed the same
 * object for the life of the process.
 */
using System;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;
namespace EvneNo.Console.Data {
	public static partial class DbSchema {
		/// <summary>
		/// Static field initializers in this class run in textual order as part of DbSchema's type
		/// initializer. The runtime runs that initializer once, at or before the first access to
		/// any static field, so every caller shares this one AclsTable. If any constructor in this
		/// chain throws, the runtime wraps the exception in a TypeInitializationException, and
		/// every later access to DbSchema fails the same way. A single bad entry therefore breaks
		/// all schema access, not only the table it belongs to.
		/// </summary>
		public static readonly AclsTable Acls = new AclsTable();
		/// <summary>
		/// Derives from plain DbTable, like ActiveDirectoryUsersInGroupsTable, rather than
		/// DbTableWithNameAndId. Its constructor resolves eight columns.
		/// </summary>
		public class AclsTable : DbTable {
			/// <summary>
			/// Each column is resolved once, here, and the result is kept for the object's
			/// lifetime. What reaches GetFieldName is the string literal, not the property name.
			/// Renaming a property therefore leaves the column it points to unchanged, while
			/// editing a literal changes the column used by every query built from that property.
			/// </summary>
			public AclsTable() {
				MatchLocationId = GetFieldName("MatchLocationId");
				AceId = GetFieldName("AceId");
				Who = GetFieldName("Who");
				AceType = GetFieldName("AceType");
				AceRights = GetFieldName("AceRights");
				AceFlags = GetFieldName("AceFlags");
				WhoId = GetFieldName("WhoId");
				// The order of these calls has no effect on the properties, since each call sets
				// its own property, so new columns can be added anywhere in the constructor.
				WhoType = GetFieldName("WhoType");
			}
			/// <summary>
			/// The name is a fixed literal, returned unchanged on every read, and it must match the
			/// database object's name exactly.
			/// </summary>
			public override string RawTableName {
				get { return "Acls"; }
			}
			/// <summary>
			/// The setters are private, so once the constructor has run, only code inside this
			/// class can replace a column. The values assigned above are what every caller of
			/// DbSchema.Acls sees.
			/// </summary>
			public SqlFieldName MatchLocationId { get; private set; }
			public SqlFieldName AceId { get; private set; }
			public SqlFieldName Who { get; private set; }
			public SqlFieldName AceType { get; private set; }
			public SqlFieldName AceRights { get; private set; }
			public SqlFieldName AceFlags { get; private set; }
			public SqlFieldName WhoId { get; private set; }
			public SqlFieldName WhoType { get; private set; }
		}
		/// <summary>
		/// One shared ActiveDirectoryGroupsTable, created when the type initializer reaches this
		/// line, after Acls.
		/// </summary>
		public static readonly ActiveDirectoryGroupsTable ActiveDirectoryGroups = new ActiveDirectoryGroupsTable();
		/// <summary>
		/// Derives from DbTableWithNameAndId and resolves only Sync, Domain and FullName in its own
		/// constructor.
		/// </summary>
		public class ActiveDirectoryGroupsTable : DbTableWithNameAndId {
			/// <summary>
			/// The base class constructor runs before this body, so anything it sets up is in place
			/// when these GetFieldName calls are made.
			/// </summary>
			public ActiveDirectoryGroupsTable() {
				Sync = GetFieldName("Sync");
				Domain = GetFieldName("Domain");
				FullName = GetFieldName("FullName");
			}
			/// <summary>
			/// The returned name matches the class name without its Table suffix. Queries take it
			/// from here, not from the class name.
			/// </summary>
			public override string RawTableName {
				get { return "ActiveDirectoryGroups"; }
			}
			/// <summary>
			/// Sync, Domain and FullName also appear on other classes in this file. Each class
			/// stores the result of its own GetFieldName call, so ActiveDirectoryGroups.Domain and
			/// ActiveDirectoryUsers.Domain are held by different objects.
			/// </summary>
			public SqlFieldName Sync { get; private set; }
			public SqlFieldName Domain { get; private set; }
			public SqlFieldName FullName { get; private set; }
		}
		public static readonly ActiveDirectoryUsersTable ActiveDirectoryUsers = new ActiveDirectoryUsersTable();
		/// <summary>
		/// The widest class written out here, with twelve columns of its own. ManagerId is the only
		/// other one, besides AllUsersView, that carries a column of that name.
		/// </summary>
		public class ActiveDirectoryUsersTable : DbTableWithNameAndId {
			/// <summary>
			/// The twelve literals each equal the property they are stored in. Keeping the two
			/// spelled alike lets a reader map property to column by sight, though only the literal
			/// counts.
			/// </summary>
			public ActiveDirectoryUsersTable() {
				DisplayName = GetFieldName("DisplayName");
				Domain = GetFieldName("Domain");
				FullName = GetFieldName("FullName");
				Path = GetFieldName("Path");
				Email = GetFieldName("Email");
				NotFound = GetFieldName("NotFound");
				IsLocked = GetFieldName("IsLocked");
				Sync = GetFieldName("Sync");
				ConsoleUser = GetFieldName("ConsoleUser");
				LastLogOnTime = GetFieldName("LastLogOnTime");
				IsHidden = GetFieldName("IsHidden");
				// ManagerId is resolved like any other column; nothing here ties it to another
				// table or row.
				ManagerId = GetFieldName("ManagerId");
			}
			public override string RawTableName {
				get { return "ActiveDirectoryUsers"; }
			}
			public SqlFieldName DisplayName { get; private set; }
			public SqlFieldName Domain { get; private set; }
			public SqlFieldName FullName { get; private set; }
			public SqlFieldName Path { get; private set; }
			public SqlFieldName Email { get; private set; }
			public SqlFieldName NotFound { get; private set; }
			public SqlFieldName IsLocked { get; private set; }
			/// <summary>
			/// Sync is shared by the groups table, this table and the users-in-groups table, each
			/// resolved separately in its own constructor.
			/// </summary>
			public SqlFieldName Sync { get; private set; }
			public SqlFieldName ConsoleUser { get; private set; }
			public SqlFieldName LastLogOnTime { get; private set; }
			public SqlFieldName IsHidden { get; private set; }
			public SqlFieldName ManagerId { get; private set; }
		}
		/// <summary>
		/// Created after the two tables it is named after. Its constructor does not read them, so
		/// the order of these three lines has no effect on it.
		/// </summary>
		public static readonly ActiveDirectoryUsersInGroupsTable ActiveDirectoryUsersInGroups = new ActiveDirectoryUsersInGroupsTable();
		/// <summary>
		/// Unlike the two tables before it, it derives from DbTable, not DbTableWithNameAndId. Its
		/// three columns are all resolved below.
		/// </summary>
		public class ActiveDirectoryUsersInGroupsTable : DbTable {
			public ActiveDirectoryUsersInGroupsTable() {
				UserId = GetFieldName("UserId");
				GroupId = GetFieldName("GroupId");
				Sync = GetFieldName("Sync");
			}
			public override string RawTableName {
				get { return "ActiveDirectoryUsersInGroups"; }
			}
			/// <summary>
			/// UserId and GroupId are plain SqlFieldName values. Their names alone do not bind them
			/// to the Id columns of the other tables.
			/// </summary>
			public SqlFieldName UserId { get; private set; }
			public SqlFieldName GroupId { get; private set; }
			public SqlFieldName Sync { get; private set; }
		}
		/// <summary>
		/// Named View, yet declared and created exactly like the table entries, as a single shared
		/// instance.
		/// </summary>
		public static readonly AdminActiveDirectoryUsersView AdminActiveDirectoryUsers = new AdminActiveDirectoryUsersView();
		/// <summary>
		/// Derives from DbTableWithNameAndId, the same base as the user and group tables.
		/// </summary>
		public class AdminActiveDirectoryUsersView : DbTableWithNameAndId {
			/// <summary>
			/// Seven columns are resolved here. The same column names also appear on
			/// ActiveDirectoryUsersTable, but this class keeps its own copies from its own
			/// GetFieldName calls.
			/// </summary>
			public AdminActiveDirectoryUsersView() {
				IsLocked = GetFieldName("IsLocked");
				DisplayName = GetFieldName("DisplayName");
				Email = GetFieldName("Email");
				LastLogOnTime = GetFieldName("LastLogOnTime");
				Path = GetFieldName("Path");
				// IsLoggedOn appears on this view and on AdminSystemUsersView, but not on
				// ActiveDirectoryUsersTable or AllUsersView.
				IsLoggedOn = GetFieldName("IsLoggedOn");
				IsHidden = GetFieldName("IsHidden");
			}
			/// <summary>
			/// The class name ends in View, but the returned name is AdminActiveDirectoryUsers with
			/// no suffix. Queries use only this returned string.
			/// </summary>
			public override string RawTableName {
				get { return "AdminActiveDirectoryUsers"; }
			}
			public SqlFieldName IsLocked { get; private set; }
			public SqlFieldName DisplayName { get; private set; }
			public SqlFieldName Email { get; private set; }
			public SqlFieldName LastLogOnTime { get; private set; }
			public SqlFieldName Path { get; private set; }
			public SqlFieldName IsLoggedOn { get; private set; }
			public SqlFieldName IsHidden { get; private set; }
		}
		/// <summary>
		/// Shared instance for the system-user counterpart of the view above.
		/// </summary>
		public static readonly AdminSystemUsersView AdminSystemUsers = new AdminSystemUsersView();
		/// <summary>
		/// Holds the same columns as AdminActiveDirectoryUsersView except Path and IsHidden, five
		/// columns in all, in the same relative order.
		/// </summary>
		public class AdminSystemUsersView : DbTableWithNameAndId {
			public AdminSystemUsersView() {
				IsLocked = GetFieldName("IsLocked");
				DisplayName = GetFieldName("DisplayName");
				Email = GetFieldName("Email");
				LastLogOnTime = GetFieldName("LastLogOnTime");
				// IsLoggedOn is resolved last, after LastLogOnTime, just as in the view above
				// minus the Path entry between them.
				IsLoggedOn = GetFieldName("IsLoggedOn");
			}
			public override string RawTableName {
				get { return "AdminSystemUsers"; }
			}
			public SqlFieldName IsLocked { get; private set; }
			public SqlFieldName DisplayName { get; private set; }
			public SqlFieldName Email { get; private set; }
			public SqlFieldName LastLogOnTime { get; private set; }
			public SqlFieldName IsLoggedOn { get; private set; }
		}
		/// <summary>
		/// Shared instance of the AllUsers view, created in textual order after AdminSystemUsers.
		/// </summary>
		public static readonly AllUsersView AllUsers = new AllUsersView();
		/// <summary>
		/// Compared with ActiveDirectoryUsersTable, it has no Domain, FullName, NotFound or Sync
		/// column, and adds Title. Title appears on no other class written out in this file.
		/// </summary>
		public class AllUsersView : DbTableWithNameAndId {
			/// <summary>
			/// Nine columns are resolved here, starting with Title. The order of calls does not
			/// change which property holds which column.
			/// </summary>
			public AllUsersView() {
				Title = GetFieldName("Title");
				DisplayName = GetFieldName("DisplayName");
				Path = GetFieldName("Path");
				Email = GetFieldName("Email");
				ManagerId = GetFieldName("ManagerId");
				IsLocked = GetFieldName("IsLocked");
				ConsoleUser = GetFieldName("ConsoleUser");
				LastLogOnTime = GetFieldName("LastLogOnTime");
				IsHidden = GetFieldName("IsHidden");
			}
			/// <summary>
			/// Returns AllUsers, the class name minus its View suffix.
			/// </summary>
			public override string RawTableName {
				get { return "AllUsers"; }
			}
			public SqlFieldName Title { get; private set; }
			public SqlFieldName DisplayName { get; private set; }
			public SqlFieldName Path { get; private set; }
			public SqlFieldName Email { get; private set; }
			public SqlFieldName ManagerId { get; private set; }
			public SqlFieldName IsLocked { get; private set; }
			public SqlFieldName ConsoleUser { get; private set; }
			public SqlFieldName LastLogOnTime { get; private set; }
			public SqlFieldName IsHidden { get; private set; }
		}
		/// <summary>
		/// Shared instance of the audit log class, which, unlike the classes above, derives from
		/// DbTableWithId and is declared partial.
		/// </summary>
		public static readonly AuditLogTable AuditLog = new AuditLogTable();
		public partial class AuditLogTable : DbTableWithId {
			/// <summary>
			/// Resolves six columns, in the same way as the other constructors, and stores each one
			/// in the property of the same name.
			/// </summary>
			public AuditLogTable() {
				// Type and User are column names here, passed as literals. They are unrelated to
				// System.Type or any user class in scope.
				Timestamp = GetFieldName("Timestamp");
				Type = GetFieldName("Type");
				User = GetFieldName("User");
				Host = GetFieldName("Host");
				IPAddress = GetFieldName("IPAddress");
				Information = GetFieldName("Information");
			}
		}
		/// <summary>
		/// From here on, each field only creates the shared instance of a schema class, under the
		/// same once-per-process, textual-order initialization described for Acls. Because
		/// initializers run top to bottom, a constructor that read a DbSchema field declared
		/// further down would still see null there.
		/// </summary>
		public static readonly ClassificationRulesView ClassificationRules = new ClassificationRulesView();
		/// <summary>
		/// Each entry follows the same pattern: the field name is the class name minus its Table or
		/// View suffix, and the field holds the only instance this class creates.
		/// </summary>
		public static readonly ClassificationsTable Classifications = new ClassificationsTable();
		public static readonly ClientActivityTable ClientActivity = new ClientActivityTable();
		public static readonly ClientErrorsMapTable ClientErrorsMap = new ClientErrorsMapTable();
		public static readonly ClientLogTable ClientLog = new ClientLogTable();
		public static readonly ClientPasswordHashesTable ClientPasswordHashes = new ClientPasswordHashesTable();
		public static readonly ClientTasksTable ClientTasks = new ClientTasksTable();
		public static readonly ClientTasksDataTable ClientTasksData = new ClientTasksDataTable();
		public static readonly CloudAuthenticationTable CloudAuthentication = new CloudAuthenticationTable();
		public static readonly CloudDataTable CloudData = new CloudDataTable();
		public static readonly CloudUsersTable CloudUsers = new CloudUsersTable();
		/// <summary>
		/// Console users and roles are exposed through three separate view entries, each with its
		/// own instance.
		/// </summary>
		public static readonly ConsoleRolesView ConsoleRoles = new ConsoleRolesView();
		public static readonly ConsoleUsersView ConsoleUsers = new ConsoleUsersView();
		public static readonly ConsoleUsersAndRolesView ConsoleUsersAndRoles = new ConsoleUsersAndRolesView();
		public static readonly CustomTypesTable CustomTypes = new CustomTypesTable();
		public static readonly DiscoveryTeamAssociationsTable DiscoveryTeamAssociations = new DiscoveryTeamAssociationsTable();
		public static readonly DiscoveryTeamsTable DiscoveryTeams = new DiscoveryTeamsTable();
		public static readonly EndpointDetailsTable EndpointDetails = new EndpointDetailsTable();
		public static readonly EndpointsTable Endpoints = new EndpointsTable();
		public static readonly EndpointsIpsTable EndpointsIps = new EndpointsIpsTable();
		public static readonly EndpointsMacsTable EndpointsMacs = new EndpointsMacsTable();
		public static readonly EndpointsMappingsTable EndpointsMappings = new EndpointsMappingsTable();
		public static readonly EndpointsOwnersTable EndpointsOwners = new EndpointsOwnersTable();
		public static readonly ExchangeServersTable ExchangeServers = new ExchangeServersTable();
		public static readonly ExtraFilesDataTable ExtraFilesData = new ExtraFilesDataTable();
		public static readonly FilesTable Files = new FilesTable();
		/// <summary>
		/// Entries whose names begin with Func are held the same way as tables and views, as one
		/// shared, read-only instance each.
		/// </summary>
		public static readonly FuncConsoleGetAllowedEndpointsByTagsTable FuncConsoleGetAllowedEndpointsByTags = new FuncConsoleGetAllowedEndpointsByTagsTable();
		public static readonly FuncConsoleGetEndpointsForPolicyTable FuncConsoleGetEndpointsForPolicy = new FuncConsoleGetEndpointsForPolicyTable();
		public static readonly FuncConsoleGetEndpointsLastClientActivityStateTable FuncConsoleGetEndpointsLastClientActivityState = new FuncConsoleGetEndpointsLastClientActivityStateTable();
		public static readonly FuncConsoleGetMatchDataHistoryActionResultTable FuncConsoleGetMatchDataHistoryActionResult = new FuncConsoleGetMatchDataHistoryActionResultTable();
		public static readonly FuncConsoleGetPoliciesStateForEndpointTable FuncConsoleGetPoliciesStateForEndpoint = new FuncConsoleGetPoliciesStateForEndpointTable();
		public static readonly FuncConsoleGetPolicyIgnoreListsForUserTable FuncConsoleGetPolicyIgnoreListsForUser = new FuncConsoleGetPolicyIgnoreListsForUserTable();
		public static readonly FuncConsoleGetScheduledSearchesTable FuncConsoleGetScheduledSearches = new FuncConsoleGetScheduledSearchesTable();
		public static readonly FuncConsoleGetSearchesInProgressTable FuncConsoleGetSearchesInProgress = new FuncConsoleGetSearchesInProgressTable();
		public static readonly FuncConsoleGetTasksStatusForEndpointTable FuncConsoleGetTasksStatusForEndpoint = new FuncConsoleGetTasksStatusForEndpointTable();
		public static readonly FuncConsoleListMatchLocationAssignmentsTable FuncConsoleListMatchLocationAssignments = new FuncConsoleListMatchLocationAssignmentsTable();
		public static readonly FuncConsoleListWorkflowRuleAssignmentsTable FuncConsoleListWorkflowRuleAssignments = new FuncConsoleListWorkflowRuleAssignmentsTable();
		public static readonly FuncConsoleWorkflowRulesLocationAssignmentsTable FuncConsoleWorkflowRulesLocationAssignments = new FuncConsoleWorkflowRulesLocationAssignmentsTable();
		public static readonly FuncDataGetCustomTypesForPolicyTable FuncDataGetCustomTypesForPolicy = new FuncDataGetCustomTypesForPolicyTable();
		public static readonly FuncDataGetCustomTypesReferencesTable FuncDataGetCustomTypesReferences = new FuncDataGetCustomTypesReferencesTable();
		public static readonly FuncDataGetEndpointsForRuleTable FuncDataGetEndpointsForRule = new FuncDataGetEndpointsForRuleTable();
		public static readonly FuncDataGetIdentityTypesTable FuncDataGetIdentityTypes = new FuncDataGetIdentityTypesTable();
		public static readonly FuncDataGetMatchLocationsAssignmentsUsersTable FuncDataGetMatchLocationsAssignmentsUsers = new FuncDataGetMatchLocationsAssignmentsUsersTable();
		public static readonly FuncDataGetNestedTagsTable FuncDataGetNestedTags = new FuncDataGetNestedTagsTable();
		public static readonly FuncDataGetPoliciesForEndpointTable FuncDataGetPoliciesForEndpoint = new FuncDataGetPoliciesForEndpointTable();
		public static readonly FuncDataGetTagPermissionsForUserTable FuncDataGetTagPermissionsForUser = new FuncDataGetTagPermissionsForUserTable();
		/// <summary>
		/// Entries are grouped by name prefix, here Management after Data and Console, each group
		/// in name order.
		/// </summary>
		public static readonly FuncManagementGetClientWorkflowRulesIntFilterValuesTable FuncManagementGetClientWorkflowRulesIntFilterValues = new FuncManagementGetClientWorkflowRulesIntFilterValuesTable();
		public static readonly FuncManagementGetCustomTypesIdsForAttachmentTable FuncManagementGetCustomTypesIdsForAttachment = new FuncManagementGetCustomTypesIdsForAttachmentTable();
		public static readonly FuncManagementGetMembersForDiscoveryTeamTable FuncManagementGetMembersForDiscoveryTeam = new FuncManagementGetMembersForDiscoveryTeamTable();
		public static readonly FuncManagementGetWorkflowRulesForEndpointTable FuncManagementGetWorkflowRulesForEndpoint = new FuncManagementGetWorkflowRulesForEndpointTable();
		public static readonly FuncReportsGetEndpointsForUserTable FuncReportsGetEndpointsForUser = new FuncReportsGetEndpointsForUserTable();
		public static readonly FuncReportsGetEndpointsWithTagsHierarchiesForUserTable FuncReportsGetEndpointsWithTagsHierarchiesForUser = new FuncReportsGetEndpointsWithTagsHierarchiesForUserTable();
		public static readonly FuncReportsGetEndpointsWithTagsHierarchyForUserTable FuncReportsGetEndpointsWithTagsHierarchyForUser = new FuncReportsGetEndpointsWithTagsHierarchyForUserTable();
		public static readonly FuncReportsGetPoliciesForUserTable FuncReportsGetPoliciesForUser = new FuncReportsGetPoliciesForUserTable();
		public static readonly FuncReportsGetReportFoldersInXmlTable FuncReportsGetReportFoldersInXml = new FuncReportsGetReportFoldersInXmlTable();
		public static readonly FuncReportsGetSchedulesTable FuncReportsGetSchedules = new FuncReportsGetSchedulesTable();
		public static readonly FuncReportsGetTagIdsForUserTable FuncReportsGetTagIdsForUser = new FuncReportsGetTagIdsForUserTable();
		public static readonly FuncReportsGetTagsForUserTable FuncReportsGetTagsForUser = new FuncReportsGetTagsForUserTable();
		/// <summary>
		/// The FuncSec entries sit with the other function entries and are initialized before
		/// GlobalSettings.
		/// </summary>
		public static readonly FuncSecGetRolesForUserTable FuncSecGetRolesForUser = new FuncSecGetRolesForUserTable();
		public static readonly FuncSecGetUserPermissionsTable FuncSecGetUserPermissions = new FuncSecGetUserPermissionsTable();
		public static readonly FuncSecGetUserUIdPermissionsTable FuncSecGetUserUIdPermissions = new FuncSecGetUserUIdPermissionsTable();
		/// <summary>
		/// The remaining table and view entries resume here and are initialized after every Func
		/// entry above.
		/// </summary>
		public static readonly GlobalSettingsTable GlobalSettings = new GlobalSettingsTable();
		public static readonly IdentityTypesSelectorView IdentityTypesSelector = new IdentityTypesSelectorView();
		public static readonly IgnoreHashesDataTable IgnoreHashesData = new IgnoreHashesDataTable();
		public static readonly IgnoreLocationsDataTable IgnoreLocationsData = new IgnoreLocationsDataTable();
		public static readonly IgnoreMatchesDataTable IgnoreMatchesData = new IgnoreMatchesDataTable();
		public static readonly LastSearchesByEndpointView LastSearchesByEndpoint = new LastSearchesByEndpointView();
		public static readonly LocationFileTypeMappingsTable LocationFileTypeMappings = new LocationFileTypeMappingsTable();
		public static readonly LocationFileTypesTable LocationFileTypes = new LocationFileTypesTable();
		public static readonly LocationsResultsActionsView LocationsResultsActions = new LocationsResultsActionsView();
		public static readonly LogDataTable LogData = new LogDataTable();
		public static readonly LogDataImportExcludeTable LogDataImportExclude = new LogDataImportExcludeTable();
		public static readonly LogTypesTable LogTypes = new LogTypesTable();
		public static readonly MatchActionsReasonsTable MatchActionsReasons = new MatchActionsReasonsTable();
		public static readonly MatchDataHistoryTable MatchDataHistory = new MatchDataHistoryTable();
		public static readonly MatchDataHistoryErrorsTable MatchDataHistoryErrors = new MatchDataHistoryErrorsTable();
		public static readonly MatchDataHistoryErrorsDestinationsTable MatchDataHistoryErrorsDestinations = new MatchDataHistoryErrorsDestinationsTable();
		public static readonly MatchDataImportExcludeTable MatchDataImportExclude = new MatchDataImportExcludeTable();
		public static readonly MatchesTable Matches = new MatchesTable();
		public static readonly MatchesResultsActionsView MatchesResultsActions = new MatchesResultsActionsView();
		public static readonly MatchLocationDetailsTable MatchLocationDetails = new MatchLocationDetailsTable();
		public static readonly MatchLocationsTable MatchLocations = new MatchLocationsTable();
		public static readonly MatchLocationsAssignmentsTable MatchLocationsAssignments = new MatchLocationsAssignmentsTable();
		public static readonly MatchLocationsAssignmentsIdsView MatchLocationsAssignmentsIds = new MatchLocationsAssignmentsIdsView();
		public static readonly MatchLocationsAssignmentsNamesView MatchLocationsAssignmentsNames = new MatchLocationsAssignmentsNamesView();
		public static readonly MatchLocationsAssignmentsTitlesView MatchLocationsAssignmentsTitles = new MatchLocationsAssignmentsTitlesView();
		public static readonly MatchLocationsClassificationsTable MatchLocationsClassifications = new MatchLocationsClassificationsTable();
		public static readonly MatchLocationsClassificationsDataView MatchLocationsClassificationsData = new MatchLocationsClassificationsDataView();
		public static readonly MatchLocationsToCheckTable MatchLocationsToCheck = new MatchLocationsToCheckTable();
		public static readonly MatchLocationsWorkflowRulesTable MatchLocationsWorkflowRules = new MatchLocationsWorkflowRulesTable();
		public static readonly MatchPreviewsTable MatchPreviews = new MatchPreviewsTable();
		public static readonly NotificationAssociationsTable NotificationAssociations = new NotificationAssociationsTable();
		public static readonly NotificationsTable Notifications = new NotificationsTable();
		public static readonly NotificationsQueueTable NotificationsQueue = new NotificationsQueueTable();
		public static readonly NotificationsQueueRecipientsTable NotificationsQueueRecipients = new NotificationsQueueRecipientsTable();
		/// <summary>
		/// The Policy entries are grouped together by name and created one after another in this
		/// order.
		/// </summary>
		public static readonly PoliciesTable Policies = new PoliciesTable();
		public static readonly PoliciesAppliedTable PoliciesApplied = new PoliciesAppliedTable();
		public static readonly PolicyAssociationsTable PolicyAssociations = new PolicyAssociationsTable();
		public static readonly PolicyAttachmentsTable PolicyAttachments = new PolicyAttachmentsTable();
		public static readonly PolicyCloudStorageTable PolicyCloudStorage = new PolicyCloudStorageTable();
		public static readonly PolicyCustomFoldersTable PolicyCustomFolders = new PolicyCustomFoldersTable();
		public static readonly PolicyCustomTypesTable PolicyCustomTypes = new PolicyCustomTypesTable();
		public static readonly PolicyDatabasesTable PolicyDatabases = new PolicyDatabasesTable();
		public static readonly PolicyElementsTable PolicyElements = new PolicyElementsTable();
		public static readonly PolicyExchangeServersTable PolicyExchangeServers = new PolicyExchangeServersTable();
		public static readonly PolicyFileHashesTable PolicyFileHashes = new PolicyFileHashesTable();
		public static readonly PolicyListsTable PolicyLists = new PolicyListsTable();
		public static readonly PolicyRemoteComputersTable PolicyRemoteComputers = new PolicyRemoteComputersTable();
		public static readonly PolicySharePointSitesTable PolicySharePointSites = new PolicySharePointSitesTable();
		public static readonly PolicyTemplatesTable PolicyTemplates = new PolicyTemplatesTable();
		public static readonly PolicyWebSitesTable PolicyWebSites = new PolicyWebSitesTable();
		public static readonly ProfileSettingsTable ProfileSettings = new ProfileSettingsTable();
		public static readonly RemoteSearchesTable RemoteSearches = new RemoteSearchesTable();
		public static readonly RemoteSearchesPartsTable RemoteSearchesParts = new RemoteSearchesPartsTable();
		public static readonly RemoteSearchesPartsTargetsTable RemoteSearchesPartsTargets = new RemoteSearchesPartsTargetsTable();
		public static readonly ReplicationSettingsTable ReplicationSettings = new ReplicationSettingsTable();
		public static readonly ReportsTable Reports = new ReportsTable();
		public static readonly ReportsFoldersTable ReportsFolders = new ReportsFoldersTable();
		public static readonly ResultsActionsTable ResultsActions = new ResultsActionsTable();
		public static readonly RolesTable Roles = new RolesTable();
		public static readonly RolesPermissionsTable RolesPermissions = new RolesPermissionsTable();
		public static readonly RolesUidPermissionsTable RolesUidPermissions = new RolesUidPermissionsTable();
		public static readonly SearchDetailsTable SearchDetails = new SearchDetailsTable();
		public static readonly SearchesProgressTable SearchesProgress = new SearchesProgressTable();
		public static readonly SearchHistoryTable SearchHistory = new SearchHistoryTable();
		public static readonly ServiceTasksTable ServiceTasks = new ServiceTasksTable();
		public static readonly SessionsTable Sessions = new SessionsTable();
		public static readonly SourceEndpointsView SourceEndpoints = new SourceEndpointsView();
		public static readonly SystemUsersTable SystemUsers = new SystemUsersTable();
		public static readonly SystemUsersInRolesTable SystemUsersInRoles = new SystemUsersInRolesTable();
		public static readonly TagsTable Tags = new TagsTable();
		public static readonly TagsEndpointsTable TagsEndpoints = new TagsEndpointsTable();
		public static readonly UploadsTable Uploads = new UploadsTable();
		/// <summary>
		/// Users and AllUsers are separate entries holding separate instances, each with its own
		/// RawTableName.
		/// </summary>
		public static readonly UsersTable Users = new UsersTable();
		public static readonly WorkflowClientConfigurationTable WorkflowClientConfiguration = new WorkflowClientConfigurationTable();
		public static readonly WorkflowRepeatNotificationsTable WorkflowRepeatNotifications = new WorkflowRepeatNotificationsTable();
		public static readonly WorkflowRuleAssignmentsTable WorkflowRuleAssignments = new WorkflowRuleAssignmentsTable();
		public static readonly WorkflowRuleAssociationsTable WorkflowRuleAssociations = new WorkflowRuleAssociationsTable();
		public static readonly WorkflowRuleNotificationsTable WorkflowRuleNotifications = new WorkflowRuleNotificationsTable();
		/// <summary>
		/// The last table or view entry, initialized before any of the TableType entries below.
		/// </summary>
		public static readonly WorkflowRulesTable WorkflowRules = new WorkflowRulesTable();
		/// <summary>
		/// The TableType fields hold instances of a second family of classes, named with a DbType
		/// suffix rather than Table. They are created by the same static initializer, after every
		/// entry above.
		/// </summary>
		public static readonly AclsTableDbType AclsTableType = new AclsTableDbType();
		public static readonly ActionsTableDbType ActionsTableType = new ActionsTableDbType();
		public static readonly ActiveDirectoryGroupsTableDbType ActiveDirectoryGroupsTableType = new ActiveDirectoryGroupsTableDbType();
		public static readonly ActiveDirectoryUsersTableDbType ActiveDirectoryUsersTableType = new ActiveDirectoryUsersTableDbType();
		public static readonly AuditLogTableDbType AuditLogTableType = new AuditLogTableDbType();
		/// <summary>
		/// The field name ends in TableType and the class name in TableDbType. The field keeps the
		/// class name's ClassificationsRules spelling, which differs from the ClassificationRules
		/// view entry.
		/// </summary>
		public static readonly ClassificationsRulesTableDbType ClassificationsRulesTableType = new ClassificationsRulesTableDbType();
		public static readonly CloudDataTableDbType CloudDataTableType = new CloudDataTableDbType();
		public static readonly ExchangeServersTableDbType ExchangeServersTableType = new ExchangeServersTableDbType();
		public static readonly IPsTableDbType IPsTableType = new IPsTableDbType();
		public static readonly MatchPreviewsTableDbType MatchPreviewsTableType = new MatchPreviewsTableDbType();
		public static readonly NotificationsTableDbType NotificationsTableType = new NotificationsTableDbType();
		/// <summary>
		/// The last static field, so its initializer is the final step of DbSchema's type
		/// initialization in this file.
		/// </summary>
		public static readonly RecipientsTableDbType RecipientsTableType = new RecipientsTableDbType();
	}
}

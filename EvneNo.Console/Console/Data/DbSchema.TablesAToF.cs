/*
 * Maps database tables, views and dbo functions onto C# classes, one nested class per object, so
 * other code can refer to their columns through SqlFieldName properties instead of repeating
 * column names. Each class overrides RawTableName with the object's fixed name. Most classes also
 * have a constructor that fills their column properties by passing each exact column name to the
 * inherited GetFieldName. The classes deriving from DbFuncTable also override FuncName with the
 * dbo-qualified function name. Beyond these names, the base type each class picks (DbTable,
 * DbTableWithId, DbTableWithNameAndId or DbFuncTable) is the only difference between them.
 */
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;

namespace EvneNo.Console.Data
{
    /// <summary>
    /// Database schema
    /// </summary>
    public static partial class DbSchema
    {
        /// <summary>
        /// Table AuditLog
        /// </summary>
        public partial class AuditLogTable : DbTableWithId
        {
            /// <summary>
            /// Returns a constant and reads no fields, so it gives the same answer whenever it is
            /// called, even from a base constructor before this class's own constructor body has
            /// run.
            /// </summary>
            public override string RawTableName
            {
                // A verbatim literal with no quotes or backslashes inside, so it is identical to
                // the plain literal of the same text.
                get { return @"AuditLog"; }
            }


            /// <summary>
            /// The private setters let code outside AuditLogTable read these field names but not
            /// replace them, so every reader of one instance sees the same values.
            /// </summary>
            public SqlFieldName Timestamp { get; private set; }
            public SqlFieldName Type { get; private set; }
            public SqlFieldName User { get; private set; }
            public SqlFieldName Host { get; private set; }
            public SqlFieldName IPAddress { get; private set; }
            public SqlFieldName Information { get; private set; }
        }


        /// <summary>
        /// Table ClassificationRules
        /// </summary>
        public class ClassificationRulesView : DbTableWithNameAndId
        {
            /// <summary>
            /// Each line passes the column's exact database name to the inherited GetFieldName. To
            /// add a column, add both a property and a line here: an auto-property that is never
            /// assigned keeps its type's default value.
            /// </summary>
            public ClassificationRulesView()
            {
                // The literal, not the property name, is what GetFieldName receives. If the column
                // is renamed in the database, this string changes, while the property can keep its
                // old name.
                this.Version = this.GetFieldName("Version");
                this.ClassificationId = this.GetFieldName("ClassificationId");
                this.ResultsAction = this.GetFieldName("ResultsAction");
                this.Definition = this.GetFieldName("Definition");
                this.Description = this.GetFieldName("Description");
                this.OwnerId = this.GetFieldName("OwnerId");
                this.ClassifyOnClient = this.GetFieldName("ClassifyOnClient");
                this.SendToClient = this.GetFieldName("SendToClient");
                // A long column name is passed unchanged, so the literal must match the column's
                // spelling exactly, letter for letter.
                this.NotificationsToSendAlways = this.GetFieldName("NotificationsToSendAlways");
                this.RunScriptInUserContext = this.GetFieldName("RunScriptInUserContext");
                this.Script = this.GetFieldName("Script");
            }
            /// <summary>
            /// The returned name is ClassificationRules even though the class is called
            /// ClassificationRulesView; code that builds SQL from this class gets this value, not
            /// the class name.
            /// </summary>
            public override string RawTableName
            {
                get { return @"ClassificationRules"; }
            }


            /// <summary>
            /// Every property below is assigned once in the constructor above, and each is typed
            /// SqlFieldName rather than string.
            /// </summary>
            public SqlFieldName Version { get; private set; }
            public SqlFieldName ClassificationId { get; private set; }
            public SqlFieldName ResultsAction { get; private set; }
            public SqlFieldName Definition { get; private set; }
            public SqlFieldName Description { get; private set; }
            public SqlFieldName OwnerId { get; private set; }
            public SqlFieldName ClassifyOnClient { get; private set; }
            public SqlFieldName SendToClient { get; private set; }
            public SqlFieldName NotificationsToSendAlways { get; private set; }
            public SqlFieldName RunScriptInUserContext { get; private set; }
            public SqlFieldName Script { get; private set; }
        }


        /// <summary>
        /// Table Classifications
        /// </summary>
        public class ClassificationsTable : DbTableWithNameAndId
        {
            /// <summary>
            /// Five lookups, one for each property declared below. Like the other constructors, it
            /// fills the properties in one pass and keeps no other state.
            /// </summary>
            public ClassificationsTable()
            {
                this.Priority = this.GetFieldName("Priority");
                this.Color = this.GetFieldName("Color");
                this.Icon = this.GetFieldName("Icon");
                this.OverlayShapeType = this.GetFieldName("OverlayShapeType");
                this.AttachmentAction = this.GetFieldName("AttachmentAction");
            }
            /// <summary>
            /// Plain table name with no schema prefix, unlike the FuncName values further down,
            /// which carry dbo.
            /// </summary>
            public override string RawTableName
            {
                get { return @"Classifications"; }
            }


            /// <summary>
            /// Priority and Color only name columns here; nothing in this class checks or limits
            /// the values those columns hold.
            /// </summary>
            public SqlFieldName Priority { get; private set; }
            public SqlFieldName Color { get; private set; }
            public SqlFieldName Icon { get; private set; }
            public SqlFieldName OverlayShapeType { get; private set; }
            public SqlFieldName AttachmentAction { get; private set; }
        }


        /// <summary>
        /// Table ClientActivity
        /// </summary>
        public class ClientActivityTable : DbTableWithId
        {
            /// <summary>
            /// Six lookups, matching the six properties below. Timestamp, State and Information
            /// reuse names that other classes here also pass to GetFieldName.
            /// </summary>
            public ClientActivityTable()
            {
                this.EndpointId = this.GetFieldName("EndpointId");
                this.Timestamp = this.GetFieldName("Timestamp");
                this.State = this.GetFieldName("State");
                this.ClientTaskId = this.GetFieldName("ClientTaskId");
                // Code is also the name of a column in ClientErrorsMapTable. Each instance gets
                // its own value from its own GetFieldName, so use the one from the table the query
                // actually names.
                this.Code = this.GetFieldName("Code");
                this.Information = this.GetFieldName("Information");
            }
            public override string RawTableName
            {
                get { return @"ClientActivity"; }
            }


            /// <summary>
            /// The order of these declarations does not affect the values; each property gets
            /// exactly what its matching constructor line assigns.
            /// </summary>
            public SqlFieldName EndpointId { get; private set; }
            public SqlFieldName Timestamp { get; private set; }
            public SqlFieldName State { get; private set; }
            public SqlFieldName ClientTaskId { get; private set; }
            public SqlFieldName Code { get; private set; }
            public SqlFieldName Information { get; private set; }
        }


        /// <summary>
        /// Table ClientErrorsMap
        /// </summary>
        public class ClientErrorsMapTable : DbTableWithId
        {
            /// <summary>
            /// One lookup per property. Nothing here ties the Code column to ClientActivityTable's
            /// Code column.
            /// </summary>
            public ClientErrorsMapTable()
            {
                this.Platform = this.GetFieldName("Platform");
                this.Code = this.GetFieldName("Code");
                this.Message = this.GetFieldName("Message");
            }
            public override string RawTableName
            {
                get { return @"ClientErrorsMap"; }
            }


            /// <summary>
            /// Read-only from outside, like every column property in this file.
            /// </summary>
            public SqlFieldName Platform { get; private set; }
            public SqlFieldName Code { get; private set; }
            public SqlFieldName Message { get; private set; }
        }


        /// <summary>
        /// Table ClientLog
        /// </summary>
        public class ClientLogTable : DbTableWithId
        {
            /// <summary>
            /// Four lookups. Each literal matches its property name exactly, so
            /// GetFieldName("Type") fills Type.
            /// </summary>
            public ClientLogTable()
            {
                this.EndpointId = this.GetFieldName("EndpointId");
                this.Timestamp = this.GetFieldName("Timestamp");
                this.Type = this.GetFieldName("Type");
                this.Information = this.GetFieldName("Information");
            }
            public override string RawTableName
            {
                get { return @"ClientLog"; }
            }


            /// <summary>
            /// EndpointId here is this table's own field name, distinct from the EndpointId values
            /// held by the other endpoint-related classes.
            /// </summary>
            public SqlFieldName EndpointId { get; private set; }
            public SqlFieldName Timestamp { get; private set; }
            public SqlFieldName Type { get; private set; }
            public SqlFieldName Information { get; private set; }
        }


        /// <summary>
        /// Table ClientPasswordHashes
        /// </summary>
        public class ClientPasswordHashesTable : DbTableWithId
        {
            /// <summary>
            /// Both lookups run on every construction, so each new instance holds its own pair of
            /// field names.
            /// </summary>
            public ClientPasswordHashesTable()
            {
                this.EndpointId = this.GetFieldName("EndpointId");
                this.Password = this.GetFieldName("Password");
            }
            public override string RawTableName
            {
                get { return @"ClientPasswordHashes"; }
            }


            /// <summary>
            /// Only these two column properties are declared by this class.
            /// </summary>
            public SqlFieldName EndpointId { get; private set; }
            public SqlFieldName Password { get; private set; }
        }


        /// <summary>
        /// Table ClientTasks
        /// </summary>
        public class ClientTasksTable : DbTableWithNameAndId
        {
            /// <summary>
            /// Five lookups. DiscoveryTeamId is looked up by name only; no reference to
            /// DiscoveryTeamsTable is made.
            /// </summary>
            public ClientTasksTable()
            {
                this.Type = this.GetFieldName("Type");
                this.Definition = this.GetFieldName("Definition");
                this.PolicyLink = this.GetFieldName("PolicyLink");
                this.DiscoveryTeamId = this.GetFieldName("DiscoveryTeamId");
                this.DistributedSearchType = this.GetFieldName("DistributedSearchType");
            }
            public override string RawTableName
            {
                get { return @"ClientTasks"; }
            }


            /// <summary>
            /// Column properties for ClientTasks, each assigned exactly once in the constructor
            /// above.
            /// </summary>
            public SqlFieldName Type { get; private set; }
            public SqlFieldName Definition { get; private set; }
            public SqlFieldName PolicyLink { get; private set; }
            public SqlFieldName DiscoveryTeamId { get; private set; }
            public SqlFieldName DistributedSearchType { get; private set; }
        }


        /// <summary>
        /// Table ClientTasksData
        /// </summary>
        public class ClientTasksDataTable : DbTable
        {
            /// <summary>
            /// The four lookups fill ClientTaskId, LastRun, NextRun and ExecuteNow in the order
            /// listed.
            /// </summary>
            public ClientTasksDataTable()
            {
                this.ClientTaskId = this.GetFieldName("ClientTaskId");
                this.LastRun = this.GetFieldName("LastRun");
                this.NextRun = this.GetFieldName("NextRun");
                this.ExecuteNow = this.GetFieldName("ExecuteNow");
            }
            public override string RawTableName
            {
                // The table name shares the ClientTasks prefix but is a different literal, so the
                // two classes never return the same RawTableName.
                get { return @"ClientTasksData"; }
            }


            /// <summary>
            /// Column properties for ClientTasksData; none of them is computed, and each simply
            /// holds what GetFieldName returned.
            /// </summary>
            public SqlFieldName ClientTaskId { get; private set; }
            public SqlFieldName LastRun { get; private set; }
            public SqlFieldName NextRun { get; private set; }
            public SqlFieldName ExecuteNow { get; private set; }
        }


        /// <summary>
        /// Table CloudAuthentication
        /// </summary>
        public class CloudAuthenticationTable : DbTableWithId
        {
            /// <summary>
            /// One lookup per property. LastUpdateDate is looked up like any other column, and
            /// nothing here reads or sets a date.
            /// </summary>
            public CloudAuthenticationTable()
            {
                this.Type = this.GetFieldName("Type");
                this.AccountName = this.GetFieldName("AccountName");
                this.AccessToken = this.GetFieldName("AccessToken");
                this.RefreshToken = this.GetFieldName("RefreshToken");
                this.LastUpdateDate = this.GetFieldName("LastUpdateDate");
            }
            public override string RawTableName
            {
                get { return @"CloudAuthentication"; }
            }


            /// <summary>
            /// Read-only from outside the class; only the constructor above assigns them.
            /// </summary>
            public SqlFieldName Type { get; private set; }
            public SqlFieldName AccountName { get; private set; }
            public SqlFieldName AccessToken { get; private set; }
            public SqlFieldName RefreshToken { get; private set; }
            public SqlFieldName LastUpdateDate { get; private set; }
        }


        /// <summary>
        /// Table CloudData
        /// </summary>
        public class CloudDataTable : DbTableWithId
        {
            /// <summary>
            /// Both lookups go through the inherited GetFieldName, like every other constructor in
            /// this file.
            /// </summary>
            public CloudDataTable()
            {
                this.Type = this.GetFieldName("Type");
                this.Admin = this.GetFieldName("Admin");
            }
            public override string RawTableName
            {
                get { return @"CloudData"; }
            }


            /// <summary>
            /// These are the only column properties CloudDataTable declares itself.
            /// </summary>
            public SqlFieldName Type { get; private set; }
            public SqlFieldName Admin { get; private set; }
        }


        /// <summary>
        /// Table CloudUsers
        /// </summary>
        public class CloudUsersTable : DbTableWithId
        {
            /// <summary>
            /// One lookup. User is also a column name in AuditLogTable and ExchangeServersTable,
            /// but this instance resolves its own.
            /// </summary>
            public CloudUsersTable()
            {
                this.User = this.GetFieldName("User");
            }
            public override string RawTableName
            {
                get { return @"CloudUsers"; }
            }


            /// <summary>
            /// Assigned only by the constructor above.
            /// </summary>
            public SqlFieldName User { get; private set; }
        }


        /// <summary>
        /// Table ConsoleRoles
        /// </summary>
        public class ConsoleRolesView : DbTableWithNameAndId
        {
            /// <summary>
            /// This override is the only member the class adds.
            /// </summary>
            public override string RawTableName
            {
                get { return @"ConsoleRoles"; }
            }
        }


        /// <summary>
        /// Table ConsoleUsers
        /// </summary>
        public class ConsoleUsersView : DbTableWithNameAndId
        {
            /// <summary>
            /// Eight lookups, each literal identical to its property name; for example,
            /// GetFieldName("IsLocked") fills IsLocked.
            /// </summary>
            public ConsoleUsersView()
            {
                this.Title = this.GetFieldName("Title");
                this.DisplayName = this.GetFieldName("DisplayName");
                this.Path = this.GetFieldName("Path");
                this.Email = this.GetFieldName("Email");
                this.ManagerId = this.GetFieldName("ManagerId");
                this.IsLocked = this.GetFieldName("IsLocked");
                this.LastLogOnTime = this.GetFieldName("LastLogOnTime");
                // IsHidden is looked up last, but the order here only decides which property is
                // filled when.
                this.IsHidden = this.GetFieldName("IsHidden");
            }
            public override string RawTableName
            {
                get { return @"ConsoleUsers"; }
            }


            /// <summary>
            /// Column properties for ConsoleUsers; each keeps the value set in the constructor for
            /// the life of the instance.
            /// </summary>
            public SqlFieldName Title { get; private set; }
            public SqlFieldName DisplayName { get; private set; }
            public SqlFieldName Path { get; private set; }
            public SqlFieldName Email { get; private set; }
            public SqlFieldName ManagerId { get; private set; }
            public SqlFieldName IsLocked { get; private set; }
            public SqlFieldName LastLogOnTime { get; private set; }
            public SqlFieldName IsHidden { get; private set; }
        }


        /// <summary>
        /// Table ConsoleUsersAndRoles
        /// </summary>
        public class ConsoleUsersAndRolesView : DbTableWithNameAndId
        {
            /// <summary>
            /// The only member declared in this class.
            /// </summary>
            public override string RawTableName
            {
                get { return @"ConsoleUsersAndRoles"; }
            }
        }


        /// <summary>
        /// Table CustomTypes
        /// </summary>
        public class CustomTypesTable : DbTableWithNameAndId
        {
            /// <summary>
            /// Nine lookups in the order of the declarations below. IsLogicStatementType and
            /// IsCustomDllType are two separate columns, not one combined value.
            /// </summary>
            public CustomTypesTable()
            {
                this.Type = this.GetFieldName("Type");
                this.Icon = this.GetFieldName("Icon");
                this.Value = this.GetFieldName("Value");
                this.ExtraData = this.GetFieldName("ExtraData");
                this.FileName = this.GetFieldName("FileName");
                this.UniqueName = this.GetFieldName("UniqueName");
                this.UsedTypes = this.GetFieldName("UsedTypes");
                this.IsLogicStatementType = this.GetFieldName("IsLogicStatementType");
                this.IsCustomDllType = this.GetFieldName("IsCustomDllType");
            }
            public override string RawTableName
            {
                get { return @"CustomTypes"; }
            }


            /// <summary>
            /// Each of these is filled once in the constructor and never reassigned, since the
            /// setters are private.
            /// </summary>
            public SqlFieldName Type { get; private set; }
            public SqlFieldName Icon { get; private set; }
            public SqlFieldName Value { get; private set; }
            public SqlFieldName ExtraData { get; private set; }
            public SqlFieldName FileName { get; private set; }
            public SqlFieldName UniqueName { get; private set; }
            public SqlFieldName UsedTypes { get; private set; }
            public SqlFieldName IsLogicStatementType { get; private set; }
            public SqlFieldName IsCustomDllType { get; private set; }
        }


        /// <summary>
        /// Table DiscoveryTeamAssociations
        /// </summary>
        public class DiscoveryTeamAssociationsTable : DbTable
        {
            /// <summary>
            /// Three lookups. Nothing here restricts which kind of element ElementId may name.
            /// </summary>
            public DiscoveryTeamAssociationsTable()
            {
                this.DiscoveryTeamId = this.GetFieldName("DiscoveryTeamId");
                this.ElementId = this.GetFieldName("ElementId");
                this.Type = this.GetFieldName("Type");
            }
            public override string RawTableName
            {
                get { return @"DiscoveryTeamAssociations"; }
            }


            /// <summary>
            /// DiscoveryTeamId here and in ClientTasksTable are separate values, each produced by
            /// its own instance's GetFieldName.
            /// </summary>
            public SqlFieldName DiscoveryTeamId { get; private set; }
            public SqlFieldName ElementId { get; private set; }

            public SqlFieldName Type { get; private set; }
        }


        /// <summary>
        /// Table DiscoveryTeams
        /// </summary>
        public class DiscoveryTeamsTable : DbTableWithNameAndId
        {
            /// <summary>
            /// Four lookups, one per property below.
            /// </summary>
            public DiscoveryTeamsTable()
            {
                this.Description = this.GetFieldName("Description");
                this.IPRange = this.GetFieldName("IPRange");
                this.LdapPaths = this.GetFieldName("LdapPaths");
                this.Filter = this.GetFieldName("Filter");
            }
            public override string RawTableName
            {
                get { return @"DiscoveryTeams"; }
            }


            /// <summary>
            /// Read-only from outside; only the constructor above assigns them.
            /// </summary>
            public SqlFieldName Description { get; private set; }
            public SqlFieldName IPRange { get; private set; }
            public SqlFieldName LdapPaths { get; private set; }
            public SqlFieldName Filter { get; private set; }
        }


        /// <summary>
        /// Table EndpointDetails
        /// </summary>
        public class EndpointDetailsTable : DbTable
        {
            /// <summary>
            /// Five lookups. ProfilePassword is only a column name, like Password in
            /// ClientPasswordHashesTable.
            /// </summary>
            public EndpointDetailsTable()
            {
                this.RegisteredId = this.GetFieldName("RegisteredId");
                this.LastPoll = this.GetFieldName("LastPoll");
                this.ClientVersion = this.GetFieldName("ClientVersion");
                this.ProfilePassword = this.GetFieldName("ProfilePassword");
                this.DefaultTag = this.GetFieldName("DefaultTag");
            }
            public override string RawTableName
            {
                get { return @"EndpointDetails"; }
            }


            /// <summary>
            /// Column properties for EndpointDetails, each holding what GetFieldName returned.
            /// </summary>
            public SqlFieldName RegisteredId { get; private set; }
            public SqlFieldName LastPoll { get; private set; }
            public SqlFieldName ClientVersion { get; private set; }
            public SqlFieldName ProfilePassword { get; private set; }
            public SqlFieldName DefaultTag { get; private set; }
        }


        /// <summary>
        /// Table Endpoints
        /// </summary>
        public class EndpointsTable : DbTableWithNameAndId
        {
            /// <summary>
            /// Nine lookups. Platform and PlatformType are two distinct columns, each looked up by
            /// its own literal.
            /// </summary>
            public EndpointsTable()
            {
                this.OriginalName = this.GetFieldName("OriginalName");
                this.Type = this.GetFieldName("Type");
                this.RegisteredId = this.GetFieldName("RegisteredId");
                this.State = this.GetFieldName("State");
                this.Email = this.GetFieldName("Email");
                this.Platform = this.GetFieldName("Platform");
                this.PlatformType = this.GetFieldName("PlatformType");
                // ActiveDirectoryId and ActiveDirectoryPath are passed as plain column names;
                // nothing here contacts a directory.
                this.ActiveDirectoryId = this.GetFieldName("ActiveDirectoryId");
                this.ActiveDirectoryPath = this.GetFieldName("ActiveDirectoryPath");
            }
            public override string RawTableName
            {
                get { return @"Endpoints"; }
            }


            /// <summary>
            /// Each property is assigned exactly once in the constructor above.
            /// </summary>
            public SqlFieldName OriginalName { get; private set; }
            public SqlFieldName Type { get; private set; }
            public SqlFieldName RegisteredId { get; private set; }
            public SqlFieldName State { get; private set; }
            public SqlFieldName Email { get; private set; }
            public SqlFieldName Platform { get; private set; }
            public SqlFieldName PlatformType { get; private set; }
            public SqlFieldName ActiveDirectoryId { get; private set; }
            public SqlFieldName ActiveDirectoryPath { get; private set; }
        }


        /// <summary>
        /// Table EndpointsIps
        /// </summary>
        public class EndpointsIpsTable : DbTableWithId
        {
            /// <summary>
            /// Eight lookups. The four octet columns differ only in their trailing digit, so a typo
            /// in one literal would silently name a different column.
            /// </summary>
            public EndpointsIpsTable()
            {
                this.EndpointId = this.GetFieldName("EndpointId");
                this.Octet1 = this.GetFieldName("Octet1");
                this.Octet2 = this.GetFieldName("Octet2");
                this.Octet3 = this.GetFieldName("Octet3");
                this.Octet4 = this.GetFieldName("Octet4");
                this.IsDefault = this.GetFieldName("IsDefault");
                this.IsAuto = this.GetFieldName("IsAuto");
                this.Address = this.GetFieldName("Address");
            }
            public override string RawTableName
            {
                get { return @"EndpointsIps"; }
            }


            /// <summary>
            /// IsDefault, IsAuto and Address also appear in EndpointsMacsTable as separate fields
            /// of that class.
            /// </summary>
            public SqlFieldName EndpointId { get; private set; }
            public SqlFieldName Octet1 { get; private set; }
            public SqlFieldName Octet2 { get; private set; }
            public SqlFieldName Octet3 { get; private set; }
            public SqlFieldName Octet4 { get; private set; }
            public SqlFieldName IsDefault { get; private set; }
            public SqlFieldName IsAuto { get; private set; }
            public SqlFieldName Address { get; private set; }
        }


        /// <summary>
        /// Table EndpointsMacs
        /// </summary>
        public class EndpointsMacsTable : DbTableWithId
        {
            /// <summary>
            /// Five lookups, one per property below.
            /// </summary>
            public EndpointsMacsTable()
            {
                this.EndpointId = this.GetFieldName("EndpointId");
                this.MacAddress = this.GetFieldName("MacAddress");
                this.IsDefault = this.GetFieldName("IsDefault");
                this.IsAuto = this.GetFieldName("IsAuto");
                this.Address = this.GetFieldName("Address");
            }
            public override string RawTableName
            {
                get { return @"EndpointsMacs"; }
            }


            /// <summary>
            /// Read-only from outside; only the constructor above assigns them.
            /// </summary>
            public SqlFieldName EndpointId { get; private set; }
            public SqlFieldName MacAddress { get; private set; }
            public SqlFieldName IsDefault { get; private set; }
            public SqlFieldName IsAuto { get; private set; }
            public SqlFieldName Address { get; private set; }
        }


        /// <summary>
        /// Table EndpointsMappings
        /// </summary>
        public class EndpointsMappingsTable : DbTableWithId
        {
            /// <summary>
            /// Three lookups in the order the properties are declared.
            /// </summary>
            public EndpointsMappingsTable()
            {
                this.EndpointName = this.GetFieldName("EndpointName");
                this.EndpointId = this.GetFieldName("EndpointId");
                this.Remap = this.GetFieldName("Remap");
            }
            public override string RawTableName
            {
                get { return @"EndpointsMappings"; }
            }


            /// <summary>
            /// Each property is filled once in the constructor.
            /// </summary>
            public SqlFieldName EndpointName { get; private set; }
            public SqlFieldName EndpointId { get; private set; }
            public SqlFieldName Remap { get; private set; }
        }


        /// <summary>
        /// Table EndpointsOwners
        /// </summary>
        public class EndpointsOwnersTable : DbTable
        {
            /// <summary>
            /// Three lookups. IsAuto here is this table's own field, separate from the same-named
            /// ones on the IP and MAC tables.
            /// </summary>
            public EndpointsOwnersTable()
            {
                this.EndpointId = this.GetFieldName("EndpointId");
                this.OwnerId = this.GetFieldName("OwnerId");
                this.IsAuto = this.GetFieldName("IsAuto");
            }
            public override string RawTableName
            {
                get { return @"EndpointsOwners"; }
            }


            /// <summary>
            /// Column properties for EndpointsOwners.
            /// </summary>
            public SqlFieldName EndpointId { get; private set; }
            public SqlFieldName OwnerId { get; private set; }
            public SqlFieldName IsAuto { get; private set; }
        }


        /// <summary>
        /// Table ExchangeServers
        /// </summary>
        public class ExchangeServersTable : DbTableWithId
        {
            /// <summary>
            /// Six lookups. HostUrl, AdHost and LdapQuery are passed as plain column names, and
            /// nothing here parses or checks them.
            /// </summary>
            public ExchangeServersTable()
            {
                this.HostUrl = this.GetFieldName("HostUrl");
                this.AdHost = this.GetFieldName("AdHost");
                this.Type = this.GetFieldName("Type");
                this.User = this.GetFieldName("User");
                this.Password = this.GetFieldName("Password");
                this.LdapQuery = this.GetFieldName("LdapQuery");
            }
            public override string RawTableName
            {
                get { return @"ExchangeServers"; }
            }


            /// <summary>
            /// Read-only from outside; each is assigned once above.
            /// </summary>
            public SqlFieldName HostUrl { get; private set; }
            public SqlFieldName AdHost { get; private set; }
            public SqlFieldName Type { get; private set; }
            public SqlFieldName User { get; private set; }
            public SqlFieldName Password { get; private set; }
            public SqlFieldName LdapQuery { get; private set; }
        }


        /// <summary>
        /// Table ExtraFilesData
        /// </summary>
        public class ExtraFilesDataTable : DbTableWithNameAndId
        {
            /// <summary>
            /// Two lookups. Both names are shared with other tables, but each instance resolves its
            /// own.
            /// </summary>
            public ExtraFilesDataTable()
            {
                this.Timestamp = this.GetFieldName("Timestamp");
                this.Type = this.GetFieldName("Type");
            }
            public override string RawTableName
            {
                get { return @"ExtraFilesData"; }
            }


            /// <summary>
            /// Column properties for ExtraFilesData.
            /// </summary>
            public SqlFieldName Timestamp { get; private set; }
            public SqlFieldName Type { get; private set; }
        }


        /// <summary>
        /// Table Files
        /// </summary>
        public class FilesTable : DbTableWithId
        {
            /// <summary>
            /// One lookup. Data is only a column name, and no file content passes through this
            /// class.
            /// </summary>
            public FilesTable()
            {
                this.Data = this.GetFieldName("Data");
            }
            public override string RawTableName
            {
                get { return @"Files"; }
            }


            public SqlFieldName Data { get; private set; }
        }


        /// <summary>
        /// Table GetAllowedEndpointsByTags
        /// </summary>
        public class FuncConsoleGetAllowedEndpointsByTagsTable : DbFuncTable
        {
            /// <summary>
            /// The Id column of the function's result is looked up by name, the same way as a table
            /// column.
            /// </summary>
            public FuncConsoleGetAllowedEndpointsByTagsTable()
            {
                this.Id = this.GetFieldName("Id");
            }
            /// <summary>
            /// RawTableName is the bare function name, without the dbo schema or the func_Console_
            /// prefix that FuncName carries.
            /// </summary>
            public override string RawTableName
            {
                get { return @"GetAllowedEndpointsByTags"; }
            }

            /// <summary>
            /// Schema-qualified with dbo. This literal and RawTableName name the same function, so
            /// renaming the function means updating both.
            /// </summary>
            public override string FuncName
            {
                get { return @"dbo.func_Console_GetAllowedEndpointsByTags"; }
            }


            /// <summary>
            /// The only column property this function class exposes.
            /// </summary>
            public SqlFieldName Id { get; private set; }
        }


        /// <summary>
        /// Table GetEndpointsForPolicy
        /// </summary>
        public class FuncConsoleGetEndpointsForPolicyTable : DbFuncTable
        {
            /// <summary>
            /// One lookup for the result column.
            /// </summary>
            public FuncConsoleGetEndpointsForPolicyTable()
            {
                this.EndpointId = this.GetFieldName("EndpointId");
            }
            public override string RawTableName
            {
                get { return @"GetEndpointsForPolicy"; }
            }

            /// <summary>
            /// As in the class above, this name is dbo-qualified and prefixed with func_Console_,
            /// while RawTableName is not.
            /// </summary>
            public override string FuncName
            {
                get { return @"dbo.func_Console_GetEndpointsForPolicy"; }
            }


            /// <summary>
            /// Filled once in the constructor.
            /// </summary>
            public SqlFieldName EndpointId { get; private set; }
        }


        /// <summary>
        /// Table GetEndpointsLastClientActivityState
        /// </summary>
        public class FuncConsoleGetEndpointsLastClientActivityStateTable : DbFuncTable
        {
            /// <summary>
            /// Two lookups; State here is separate from the State fields of ClientActivityTable and
            /// EndpointsTable.
            /// </summary>
            public FuncConsoleGetEndpointsLastClientActivityStateTable()
            {
                this.EndpointId = this.GetFieldName("EndpointId");
                this.State = this.GetFieldName("State");
            }
            public override string RawTableName
            {
                get { return @"GetEndpointsLastClientActivityState"; }
            }

            /// <summary>
            /// FuncName follows the dbo.func_Console_ pattern used by every DbFuncTable class here.
            /// </summary>
            public override string FuncName
            {
                get { return @"dbo.func_Console_GetEndpointsLastClientActivityState"; }
            }


            /// <summary>
            /// Result column properties, read-only from outside.
            /// </summary>
            public SqlFieldName EndpointId { get; private set; }
            public SqlFieldName State { get; private set; }
        }


        /// <summary>
        /// Table GetMatchDataHistoryActionResult
        /// </summary>
        public class FuncConsoleGetMatchDataHistoryActionResultTable : DbFuncTable
        {
            /// <summary>
            /// One lookup for the only result column.
            /// </summary>
            public FuncConsoleGetMatchDataHistoryActionResultTable()
            {
                this.ActionResult = this.GetFieldName("ActionResult");
            }
            public override string RawTableName
            {
                get { return @"GetMatchDataHistoryActionResult"; }
            }

            /// <summary>
            /// The fully qualified function name; RawTableName above drops the prefix and schema.
            /// </summary>
            public override string FuncName
            {
                get { return @"dbo.func_Console_GetMatchDataHistoryActionResult"; }
            }


            /// <summary>
            /// Assigned once in the constructor.
            /// </summary>
            public SqlFieldName ActionResult { get; private set; }
        }


        /// <summary>
        /// Table GetPoliciesStateForEndpoint
        /// </summary>
        public class FuncConsoleGetPoliciesStateForEndpointTable : DbFuncTable
        {
            /// <summary>
            /// Four lookups. PolicyName and Priority are resolved for this function's result,
            /// separately from any same-named table columns.
            /// </summary>
            public FuncConsoleGetPoliciesStateForEndpointTable()
            {
                this.Id = this.GetFieldName("Id");
                this.PolicyName = this.GetFieldName("PolicyName");
                this.Status = this.GetFieldName("Status");
                this.Priority = this.GetFieldName("Priority");
            }
            public override string RawTableName
            {
                get { return @"GetPoliciesStateForEndpoint"; }
            }

            /// <summary>
            /// This name and RawTableName must both change if the function is renamed.
            /// </summary>
            public override string FuncName
            {
                get { return @"dbo.func_Console_GetPoliciesStateForEndpoint"; }
            }


            /// <summary>
            /// Result column properties, each filled once above.
            /// </summary>
            public SqlFieldName Id { get; private set; }
            public SqlFieldName PolicyName { get; private set; }
            public SqlFieldName Status { get; private set; }
            public SqlFieldName Priority { get; private set; }
        }


        /// <summary>
        /// Table GetPolicyIgnoreListsForUser
        /// </summary>
        public class FuncConsoleGetPolicyIgnoreListsForUserTable : DbFuncTable
        {
            /// <summary>
            /// Two lookups; Permission is only a column name, and nothing here grants or checks
            /// access.
            /// </summary>
            public FuncConsoleGetPolicyIgnoreListsForUserTable()
            {
                this.Id = this.GetFieldName("Id");
                this.Permission = this.GetFieldName("Permission");
            }
            public override string RawTableName
            {
                get { return @"GetPolicyIgnoreListsForUser"; }
            }

            /// <summary>
            /// Schema-qualified name, following the pattern of the other function classes.
            /// </summary>
            public override string FuncName
            {
                get { return @"dbo.func_Console_GetPolicyIgnoreListsForUser"; }
            }


            /// <summary>
            /// Filled once in the constructor.
            /// </summary>
            public SqlFieldName Id { get; private set; }
            public SqlFieldName Permission { get; private set; }
        }


        /// <summary>
        /// Table GetScheduledSearches
        /// </summary>
        public class FuncConsoleGetScheduledSearchesTable : DbFuncTable
        {
            /// <summary>
            /// Twelve lookups. Definition and NextRun share their names with table columns in
            /// ClientTasksTable and ClientTasksDataTable, but here they are fields of this
            /// function's result.
            /// </summary>
            public FuncConsoleGetScheduledSearchesTable()
            {
                this.EndpointId = this.GetFieldName("EndpointId");
                this.Name = this.GetFieldName("Name");
                this.TaskId = this.GetFieldName("TaskId");
                this.TaskName = this.GetFieldName("TaskName");
                this.PolicyName = this.GetFieldName("PolicyName");
                this.TeamMemberName = this.GetFieldName("TeamMemberName");
                this.Targets = this.GetFieldName("Targets");
                this.Definition = this.GetFieldName("Definition");
                this.IsActive = this.GetFieldName("IsActive");
                // UpdateTimestamp and ChangeTimestamp are two separate columns, looked up by their
                // own literals.
                this.UpdateTimestamp = this.GetFieldName("UpdateTimestamp");
                this.ChangeTimestamp = this.GetFieldName("ChangeTimestamp");
                this.NextRun = this.GetFieldName("NextRun");
            }
            public override string RawTableName
            {
                get { return @"GetScheduledSearches"; }
            }

            /// <summary>
            /// The dbo-qualified name; RawTableName is the same text without the schema and the
            /// func_Console_ prefix.
            /// </summary>
            public override string FuncName
            {
                get { return @"dbo.func_Console_GetScheduledSearches"; }
            }


            /// <summary>
            /// Column properties for the result, each assigned once in the constructor above.
            /// </summary>
            public SqlFieldName EndpointId { get; private set; }
            public SqlFieldName Name { get; private set; }
            public SqlFieldName TaskId { get; private set; }
            public SqlFieldName TaskName { get; private set; }
            public SqlFieldName PolicyName { get; private set; }
            public SqlFieldName TeamMemberName { get; private set; }
            public SqlFieldName Targets { get; private set; }
            public SqlFieldName Definition { get; private set; }
            public SqlFieldName IsActive { get; private set; }
            public SqlFieldName UpdateTimestamp { get; private set; }
            public SqlFieldName ChangeTimestamp { get; private set; }
            public SqlFieldName NextRun { get; private set; }
        }


        /// <summary>
        /// Table GetSearchesInProgress
        /// </summary>
        public partial class FuncConsoleGetSearchesInProgressTable : DbFuncTable
        {
            /// <summary>
            /// Each line hands one result column name to GetFieldName and stores the returned field
            /// in the property of the same name.
            /// </summary>
            public FuncConsoleGetSearchesInProgressTable()
            {
                this.EndpointId = this.GetFieldName("EndpointId");
                this.Name = this.GetFieldName("Name");
                // GlobalCurrent and GlobalTotal are two separate columns; nothing here combines or
                // compares them.
                this.GlobalCurrent = this.GetFieldName("GlobalCurrent");
                this.GlobalTotal = this.GetFieldName("GlobalTotal");
                this.AreaProgress = this.GetFieldName("AreaProgress");
                this.LocationsWithMatches = this.GetFieldName("LocationsWithMatches");
                this.LocationsSearched = this.GetFieldName("LocationsSearched");
                this.TotalMatchesFound = this.GetFieldName("TotalMatchesFound");
                this.UpdateTimestamp = this.GetFieldName("UpdateTimestamp");
                this.ChangeTimestamp = this.GetFieldName("ChangeTimestamp");
                this.ClientState = this.GetFieldName("ClientState");
                this.TaskId = this.GetFieldName("TaskId");
                this.TaskName = this.GetFieldName("TaskName");
                this.TeamMemberName = this.GetFieldName("TeamMemberName");
                this.Targets = this.GetFieldName("Targets");
                this.IsActive = this.GetFieldName("IsActive");
            }
            /// <summary>
            /// The bare function name, paired with the dbo-qualified FuncName below.
            /// </summary>
            public override string RawTableName
            {
                get { return @"GetSearchesInProgress"; }
            }

            /// <summary>
            /// As in every function class in this file, this literal and RawTableName have to be
            /// changed together.
            /// </summary>
            public override string FuncName
            {
                get { return @"dbo.func_Console_GetSearchesInProgress"; }
            }


            /// <summary>
            /// Result column properties; the private setters leave the constructor as the only
            /// place they are assigned.
            /// </summary>
            public SqlFieldName EndpointId { get; private set; }
            public SqlFieldName Name { get; private set; }
            public SqlFieldName GlobalCurrent { get; private set; }
            public SqlFieldName GlobalTotal { get; private set; }
            public SqlFieldName AreaProgress { get; private set; }
            public SqlFieldName LocationsWithMatches { get; private set; }
        }


    }
}

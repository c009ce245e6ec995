/*
 * Gives code typed handles to the columns of a set of database tables and views, so it can refer
 * to them through properties instead of repeating column strings. Each nested class reports its
 * table or view name through a RawTableName override that returns a constant string. Its
 * constructor passes each column name literal to the inherited GetFieldName and keeps the
 * resulting SqlFieldName in a get-only property. In C# the base constructor finishes before a
 * derived constructor body runs, so GetFieldName is always called on a fully built base. Once
 * construction ends, the properties cannot be reassigned. In each constructor in this file, every
 * property name matches the literal it is bound to.
 */
using System;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;

namespace EvneNo.Console.Data
{

    public static partial class DbSchema
    {
        
        public partial class MatchDataImportExcludeTable : DbTableWithId
        {                        
            /// <summary>
            /// This get-only auto-property can be assigned only by a constructor or initializer of
            /// MatchDataImportExcludeTable. It stays null unless such a constructor sets it. The
            /// same holds for LocationType below, and nothing in this declaration assigns either
            /// one.
            /// </summary>
            public SqlFieldName Location { get; }            
            public SqlFieldName LocationType { get; }            
        }
        
        /// <summary>
        /// Describes the "Matches" table and derives from DbTableWithId rather than DbTable.
        /// Columns that base class provides are not bound again here; only the table's own columns
        /// are.
        /// </summary>
        public class MatchesTable : DbTableWithId
        {        
        
            /// <summary>
            /// Each line binds one column by calling GetFieldName with its exact name. For example,
            /// the Timestamp property ends up holding whatever GetFieldName returns for
            /// "Timestamp". To rename a column, change only the literal, and callers that use the
            /// property keep compiling. A property left out here stays null, because get-only
            /// properties cannot be set after construction.
            /// </summary>
            public MatchesTable()
            {            
                MatchLocationId = GetFieldName("MatchLocationId");               
                Timestamp = GetFieldName("Timestamp");               
                Match = GetFieldName("Match");               
                MatchTypeId = GetFieldName("MatchTypeId");               
                CustomTypeName = GetFieldName("CustomTypeName");               
                CustomTypeId = GetFieldName("CustomTypeId");               
                Hash = GetFieldName("Hash");               
                LastCount = GetFieldName("LastCount");               
                LastActionId = GetFieldName("LastActionId");               
                LastTimestamp = GetFieldName("LastTimestamp");               
                // DbColumnNames is an ordinary column of this table that happens to carry that
                // name. It is bound exactly like the others, by passing the same literal to
                // GetFieldName.
                DbColumnNames = GetFieldName("DbColumnNames");                
            }        
            
            /// <summary>
            /// The override returns a constant literal and reads no instance state. Its value is
            /// therefore correct even if it is read from a base-class constructor before this
            /// constructor's body has run. The same holds for every RawTableName override in this
            /// file.
            /// </summary>
            public override string RawTableName => "Matches";            
            
            public SqlFieldName MatchLocationId { get; }           
            public SqlFieldName Timestamp { get; }           
            public SqlFieldName Match { get; }           
            public SqlFieldName MatchTypeId { get; }           
            public SqlFieldName CustomTypeName { get; }           
            public SqlFieldName CustomTypeId { get; }           
            public SqlFieldName Hash { get; }           
            public SqlFieldName LastCount { get; }           
            public SqlFieldName LastActionId { get; }           
            public SqlFieldName LastTimestamp { get; }           
            public SqlFieldName DbColumnNames { get; }            
        }
        
        /// <summary>
        /// The class name ends in View, but the reported name is "MatchesResultsActions" with no
        /// suffix. Only this string decides the name reported, so renaming the class has no effect
        /// on it. The class derives from plain DbTable, not DbTableWithId.
        /// </summary>
        public class MatchesResultsActionsView : DbTable
        {        
        
            /// <summary>
            /// Binds six columns, each by its literal name. ResultId, PolicyListId and ReasonId
            /// hold the field names for those columns only; nothing here links them to another
            /// table's class.
            /// </summary>
            public MatchesResultsActionsView()
            {            
                ResultId = GetFieldName("ResultId");               
                ActionType = GetFieldName("ActionType");               
                PolicyListId = GetFieldName("PolicyListId");               
                ReasonId = GetFieldName("ReasonId");               
                ReasonText = GetFieldName("ReasonText");               
                Confirmed = GetFieldName("Confirmed");                
            }        
            
            public override string RawTableName => "MatchesResultsActions";            
            
            public SqlFieldName ResultId { get; }           
            public SqlFieldName ActionType { get; }           
            public SqlFieldName PolicyListId { get; }           
            public SqlFieldName ReasonId { get; }           
            public SqlFieldName ReasonText { get; }           
            public SqlFieldName Confirmed { get; }            
        }
        
        /// <summary>
        /// Describes "MatchLocationDetails" and derives from plain DbTable. Its MatchLocationId is
        /// a column bound by this class itself, separate from the one MatchLocationsTable or the
        /// assignment tables bind through their own GetFieldName calls.
        /// </summary>
        public class MatchLocationDetailsTable : DbTable
        {        
        
            /// <summary>
            /// Binds nine columns, from the data hash and its type to file size, the three date
            /// columns, attributes and owner. Each is bound only by its name, and a column missing
            /// here cannot be reached through this class.
            /// </summary>
            public MatchLocationDetailsTable()
            {            
                MatchLocationId = GetFieldName("MatchLocationId");               
                DataHash = GetFieldName("DataHash");               
                DataHashType = GetFieldName("DataHashType");               
                FileSize = GetFieldName("FileSize");               
                CreateDate = GetFieldName("CreateDate");               
                ModifyDate = GetFieldName("ModifyDate");               
                AccessDate = GetFieldName("AccessDate");               
                FileAttributes = GetFieldName("FileAttributes");               
                FileOwner = GetFieldName("FileOwner");                
            }        
            
            public override string RawTableName => "MatchLocationDetails";            
            
            public SqlFieldName MatchLocationId { get; }           
            public SqlFieldName DataHash { get; }           
            public SqlFieldName DataHashType { get; }           
            public SqlFieldName FileSize { get; }           
            public SqlFieldName CreateDate { get; }           
            public SqlFieldName ModifyDate { get; }           
            public SqlFieldName AccessDate { get; }           
            public SqlFieldName FileAttributes { get; }           
            public SqlFieldName FileOwner { get; }            
        }
        
        /// <summary>
        /// Describes "MatchLocations", the class with the longest column list in this file, and
        /// derives from DbTableWithId. Many other classes here bind a MatchLocationId column, but
        /// this class declares none of its own.
        /// </summary>
        public class MatchLocationsTable : DbTableWithId
        {        
        
            /// <summary>
            /// Binds eighteen columns in declaration order. The order of these calls is not needed
            /// for the result, because each call stands alone and stores into its own property.
            /// Location, LocationCore and LocationExtra are three distinct columns, each with its
            /// own literal.
            /// </summary>
            public MatchLocationsTable()
            {            
                Location = GetFieldName("Location");               
                LocationCore = GetFieldName("LocationCore");               
                LocationExtra = GetFieldName("LocationExtra");               
                LocationType = GetFieldName("LocationType");               
                LocationFileTypeId = GetFieldName("LocationFileTypeId");               
                InternalLocationType = GetFieldName("InternalLocationType");               
                EndpointId = GetFieldName("EndpointId");               
                UserId = GetFieldName("UserId");               
                SourceEndpointId = GetFieldName("SourceEndpointId");               
                ExtractedIPId = GetFieldName("ExtractedIPId");               
                // Matches, MatchLocations, MatchPreviews and PolicyAttachments each bind a column
                // named Hash. Each class gets its value through its own GetFieldName call, so
                // changing the literal here affects only MatchLocationsTable.Hash.
                Hash = GetFieldName("Hash");               
                AclType = GetFieldName("AclType");               
                WorkflowStatus = GetFieldName("WorkflowStatus");               
                WorkflowSearchId = GetFieldName("WorkflowSearchId");               
                IsWorkflowStatusManual = GetFieldName("IsWorkflowStatusManual");               
                CloudItemId = GetFieldName("CloudItemId");               
                CloudUserId = GetFieldName("CloudUserId");               
                CloudDataId = GetFieldName("CloudDataId");                
            }        
            
            public override string RawTableName => "MatchLocations";            
            
            public SqlFieldName Location { get; }           
            public SqlFieldName LocationCore { get; }           
            public SqlFieldName LocationExtra { get; }           
            public SqlFieldName LocationType { get; }           
            public SqlFieldName LocationFileTypeId { get; }           
            public SqlFieldName InternalLocationType { get; }           
            public SqlFieldName EndpointId { get; }           
            public SqlFieldName UserId { get; }           
            public SqlFieldName SourceEndpointId { get; }           
            public SqlFieldName ExtractedIPId { get; }           
            public SqlFieldName Hash { get; }           
            public SqlFieldName AclType { get; }           
            public SqlFieldName WorkflowStatus { get; }           
            public SqlFieldName WorkflowSearchId { get; }           
            public SqlFieldName IsWorkflowStatusManual { get; }           
            public SqlFieldName CloudItemId { get; }           
            public SqlFieldName CloudUserId { get; }           
            public SqlFieldName CloudDataId { get; }            
        }
        
        /// <summary>
        /// Describes "MatchLocationsAssignments" on plain DbTable. It pairs MatchLocationId with
        /// ElementId and a Type column, plus WorkflowRuleId and an IsNotificationSent flag column.
        /// </summary>
        public class MatchLocationsAssignmentsTable : DbTable
        {        
        
            public MatchLocationsAssignmentsTable()
            {            
                MatchLocationId = GetFieldName("MatchLocationId");               
                ElementId = GetFieldName("ElementId");               
                Type = GetFieldName("Type");               
                WorkflowRuleId = GetFieldName("WorkflowRuleId");               
                IsNotificationSent = GetFieldName("IsNotificationSent");                
            }        
            
            public override string RawTableName => "MatchLocationsAssignments";            
            
            public SqlFieldName MatchLocationId { get; }           
            public SqlFieldName ElementId { get; }           
            public SqlFieldName Type { get; }           
            public SqlFieldName WorkflowRuleId { get; }           
            public SqlFieldName IsNotificationSent { get; }            
        }
        
        /// <summary>
        /// Reports "MatchLocationsAssignmentsIds" and derives from DbTableWithId. Its only column
        /// bound here is MatchLocationId. Any other column comes from the base class, if the base
        /// declares one.
        /// </summary>
        public class MatchLocationsAssignmentsIdsView : DbTableWithId
        {        
        
            public MatchLocationsAssignmentsIdsView()
            {            
                MatchLocationId = GetFieldName("MatchLocationId");                
            }        
            
            public override string RawTableName => "MatchLocationsAssignmentsIds";            
            
            public SqlFieldName MatchLocationId { get; }            
        }
        
        /// <summary>
        /// Reports "MatchLocationsAssignmentsNames" on plain DbTable. It shares MatchLocationId,
        /// ElementId and Type with the assignments table and adds Name, Title and IsHidden.
        /// </summary>
        public class MatchLocationsAssignmentsNamesView : DbTable
        {        
        
            public MatchLocationsAssignmentsNamesView()
            {            
                MatchLocationId = GetFieldName("MatchLocationId");               
                ElementId = GetFieldName("ElementId");               
                Type = GetFieldName("Type");               
                Name = GetFieldName("Name");               
                Title = GetFieldName("Title");               
                IsHidden = GetFieldName("IsHidden");                
            }        
            
            public override string RawTableName => "MatchLocationsAssignmentsNames";            
            
            public SqlFieldName MatchLocationId { get; }           
            public SqlFieldName ElementId { get; }           
            public SqlFieldName Type { get; }           
            public SqlFieldName Name { get; }           
            public SqlFieldName Title { get; }           
            public SqlFieldName IsHidden { get; }            
        }
        
        /// <summary>
        /// Reports "MatchLocationsAssignmentsTitles" and binds just two columns, MatchLocationId
        /// and Name. Its Name property is a different property from the one in the Names view, even
        /// though both use the literal "Name".
        /// </summary>
        public class MatchLocationsAssignmentsTitlesView : DbTable
        {        
        
            public MatchLocationsAssignmentsTitlesView()
            {            
                MatchLocationId = GetFieldName("MatchLocationId");               
                Name = GetFieldName("Name");                
            }        
            
            public override string RawTableName => "MatchLocationsAssignmentsTitles";            
            
            public SqlFieldName MatchLocationId { get; }           
            public SqlFieldName Name { get; }            
        }
        
        /// <summary>
        /// Describes "MatchLocationsClassifications" on DbTableWithId. Its row binds
        /// MatchLocationId to ClassificationId, along with WorkflowRuleId, ProcessingState,
        /// SearchId and Origin columns.
        /// </summary>
        public class MatchLocationsClassificationsTable : DbTableWithId
        {        
        
            public MatchLocationsClassificationsTable()
            {            
                MatchLocationId = GetFieldName("MatchLocationId");               
                ClassificationId = GetFieldName("ClassificationId");               
                WorkflowRuleId = GetFieldName("WorkflowRuleId");               
                ProcessingState = GetFieldName("ProcessingState");               
                SearchId = GetFieldName("SearchId");               
                Origin = GetFieldName("Origin");                
            }        
            
            public override string RawTableName => "MatchLocationsClassifications";            
            
            public SqlFieldName MatchLocationId { get; }           
            public SqlFieldName ClassificationId { get; }           
            public SqlFieldName WorkflowRuleId { get; }           
            public SqlFieldName ProcessingState { get; }           
            public SqlFieldName SearchId { get; }           
            public SqlFieldName Origin { get; }            
        }
        
        /// <summary>
        /// Reports "MatchLocationsClassificationsData" on DbTableWithId. It binds five columns
        /// (Info, Names, Sort, RulesNames, RulesSort) and no MatchLocationId of its own. Its own
        /// constructor adds no column for joining it to the other match location classes.
        /// </summary>
        public class MatchLocationsClassificationsDataView : DbTableWithId
        {        
        
            public MatchLocationsClassificationsDataView()
            {            
                Info = GetFieldName("Info");               
                Names = GetFieldName("Names");               
                Sort = GetFieldName("Sort");               
                RulesNames = GetFieldName("RulesNames");               
                RulesSort = GetFieldName("RulesSort");                
            }        
            
            public override string RawTableName => "MatchLocationsClassificationsData";            
            
            public SqlFieldName Info { get; }           
            public SqlFieldName Names { get; }           
            public SqlFieldName Sort { get; }           
            public SqlFieldName RulesNames { get; }           
            public SqlFieldName RulesSort { get; }            
        }
        
        /// <summary>
        /// Describes "MatchLocationsToCheck" on plain DbTable. It has exactly two columns,
        /// MatchLocationId and PolicyListId, and both are bound in the constructor below.
        /// </summary>
        public class MatchLocationsToCheckTable : DbTable
        {        
        
            public MatchLocationsToCheckTable()
            {            
                MatchLocationId = GetFieldName("MatchLocationId");               
                PolicyListId = GetFieldName("PolicyListId");                
            }        
            
            public override string RawTableName => "MatchLocationsToCheck";            
            
            public SqlFieldName MatchLocationId { get; }           
            public SqlFieldName PolicyListId { get; }            
        }
        
        /// <summary>
        /// Describes "MatchLocationsWorkflowRules" on plain DbTable. It has two columns,
        /// MatchLocationId and WorkflowRuleId, bound the same way as in MatchLocationsToCheckTable.
        /// </summary>
        public class MatchLocationsWorkflowRulesTable : DbTable
        {        
        
            public MatchLocationsWorkflowRulesTable()
            {            
                MatchLocationId = GetFieldName("MatchLocationId");               
                WorkflowRuleId = GetFieldName("WorkflowRuleId");                
            }        
            
            public override string RawTableName => "MatchLocationsWorkflowRules";            
            
            public SqlFieldName MatchLocationId { get; }           
            public SqlFieldName WorkflowRuleId { get; }            
        }
        
        /// <summary>
        /// Describes "MatchPreviews" on DbTableWithId. It binds MatchId, Start, TextBefore,
        /// TextAfter and Hash. MatchId is spelled differently from MatchLocationId and must be
        /// passed exactly as written.
        /// </summary>
        public class MatchPreviewsTable : DbTableWithId
        {        
        
            public MatchPreviewsTable()
            {            
                MatchId = GetFieldName("MatchId");               
                Start = GetFieldName("Start");               
                TextBefore = GetFieldName("TextBefore");               
                TextAfter = GetFieldName("TextAfter");               
                Hash = GetFieldName("Hash");                
            }        
            
            public override string RawTableName => "MatchPreviews";            
            
            public SqlFieldName MatchId { get; }           
            public SqlFieldName Start { get; }           
            public SqlFieldName TextBefore { get; }           
            public SqlFieldName TextAfter { get; }           
            public SqlFieldName Hash { get; }            
        }
        
        /// <summary>
        /// Describes "NotificationAssociations" on plain DbTable. It has the same three-column
        /// shape (owner id, ElementId, Type) as PolicyAssociationsTable and PolicyElementsTable,
        /// and differs only in the owner column, NotificationId.
        /// </summary>
        public class NotificationAssociationsTable : DbTable
        {        
        
            public NotificationAssociationsTable()
            {            
                NotificationId = GetFieldName("NotificationId");               
                ElementId = GetFieldName("ElementId");               
                Type = GetFieldName("Type");                
            }        
            
            public override string RawTableName => "NotificationAssociations";            
            
            public SqlFieldName NotificationId { get; }           
            public SqlFieldName ElementId { get; }           
            public SqlFieldName Type { get; }            
        }
        
        /// <summary>
        /// Describes "Notifications" on DbTableWithId. It has two bound columns, Type and
        /// Definition.
        /// </summary>
        public class NotificationsTable : DbTableWithId
        {        
        
            public NotificationsTable()
            {            
                Type = GetFieldName("Type");               
                Definition = GetFieldName("Definition");                
            }        
            
            public override string RawTableName => "Notifications";            
            
            public SqlFieldName Type { get; }           
            public SqlFieldName Definition { get; }            
        }
        
        /// <summary>
        /// Describes "NotificationsQueue" on DbTableWithId. It binds NotificationId, Definition and
        /// IsRepeating. Its Definition property is separate from NotificationsTable.Definition even
        /// though the literal is the same.
        /// </summary>
        public class NotificationsQueueTable : DbTableWithId
        {        
        
            public NotificationsQueueTable()
            {            
                NotificationId = GetFieldName("NotificationId");               
                Definition = GetFieldName("Definition");               
                IsRepeating = GetFieldName("IsRepeating");                
            }        
            
            public override string RawTableName => "NotificationsQueue";            
            
            public SqlFieldName NotificationId { get; }           
            public SqlFieldName Definition { get; }           
            public SqlFieldName IsRepeating { get; }            
        }
        
        /// <summary>
        /// Describes "NotificationsQueueRecipients" and derives from DbTableWithNameAndId, the
        /// third base class used in this file. It binds NotificationsQueueId, whose spelling
        /// differs from NotificationId, and adds Timestamp, Address, Retries and
        /// QueueExecutionToken.
        /// </summary>
        public class NotificationsQueueRecipientsTable : DbTableWithNameAndId
        {        
        
            public NotificationsQueueRecipientsTable()
            {            
                NotificationsQueueId = GetFieldName("NotificationsQueueId");               
                Timestamp = GetFieldName("Timestamp");               
                Address = GetFieldName("Address");               
                Retries = GetFieldName("Retries");               
                QueueExecutionToken = GetFieldName("QueueExecutionToken");                
            }        
            
            public override string RawTableName => "NotificationsQueueRecipients";            
            
            public SqlFieldName NotificationsQueueId { get; }           
            public SqlFieldName Timestamp { get; }           
            public SqlFieldName Address { get; }           
            public SqlFieldName Retries { get; }           
            public SqlFieldName QueueExecutionToken { get; }            
        }
        
        /// <summary>
        /// Describes "Policies" on DbTableWithNameAndId. It binds ten columns, among them Version
        /// and DefinitionVersion, two separate columns with separate literals. It also binds
        /// DraftId and SourcePolicyId.
        /// </summary>
        public class PoliciesTable : DbTableWithNameAndId
        {        
        
            public PoliciesTable()
            {            
                Version = GetFieldName("Version");               
                Definition = GetFieldName("Definition");               
                DefinitionVersion = GetFieldName("DefinitionVersion");               
                Priority = GetFieldName("Priority");               
                ContainerType = GetFieldName("ContainerType");               
                DraftId = GetFieldName("DraftId");               
                State = GetFieldName("State");               
                OwnerId = GetFieldName("OwnerId");               
                Description = GetFieldName("Description");               
                SourcePolicyId = GetFieldName("SourcePolicyId");                
            }        
            
            public override string RawTableName => "Policies";            
            
            public SqlFieldName Version { get; }           
            public SqlFieldName Definition { get; }           
            public SqlFieldName DefinitionVersion { get; }           
            public SqlFieldName Priority { get; }           
            public SqlFieldName ContainerType { get; }           
            public SqlFieldName DraftId { get; }           
            public SqlFieldName State { get; }           
            public SqlFieldName OwnerId { get; }           
            public SqlFieldName Description { get; }           
            public SqlFieldName SourcePolicyId { get; }            
        }
        
        /// <summary>
        /// Describes "PoliciesApplied" on plain DbTable. Its four columns are PolicyId, EndpointId,
        /// Temporary and Version.
        /// </summary>
        public class PoliciesAppliedTable : DbTable
        {        
        
            public PoliciesAppliedTable()
            {            
                PolicyId = GetFieldName("PolicyId");               
                EndpointId = GetFieldName("EndpointId");               
                Temporary = GetFieldName("Temporary");               
                Version = GetFieldName("Version");                
            }        
            
            public override string RawTableName => "PoliciesApplied";            
            
            public SqlFieldName PolicyId { get; }           
            public SqlFieldName EndpointId { get; }           
            public SqlFieldName Temporary { get; }           
            public SqlFieldName Version { get; }            
        }
        
        /// <summary>
        /// Describes "PolicyAssociations" on plain DbTable. It binds PolicyId, ElementId and Type,
        /// the same three-column shape that PolicyElementsTable uses for a different table name.
        /// </summary>
        public class PolicyAssociationsTable : DbTable
        {        
        
            public PolicyAssociationsTable()
            {            
                PolicyId = GetFieldName("PolicyId");               
                ElementId = GetFieldName("ElementId");               
                Type = GetFieldName("Type");                
            }        
            
            public override string RawTableName => "PolicyAssociations";            
            
            public SqlFieldName PolicyId { get; }           
            public SqlFieldName ElementId { get; }           
            public SqlFieldName Type { get; }            
        }
        
        /// <summary>
        /// Describes "PolicyAttachments" on DbTableWithId. It binds Type, Version, State, Link and
        /// Hash, and has no PolicyId or PolicyListId column of its own.
        /// </summary>
        public class PolicyAttachmentsTable : DbTableWithId
        {        
        
            public PolicyAttachmentsTable()
            {            
                Type = GetFieldName("Type");               
                Version = GetFieldName("Version");               
                State = GetFieldName("State");               
                Link = GetFieldName("Link");               
                Hash = GetFieldName("Hash");                
            }        
            
            public override string RawTableName => "PolicyAttachments";            
            
            public SqlFieldName Type { get; }           
            public SqlFieldName Version { get; }           
            public SqlFieldName State { get; }           
            public SqlFieldName Link { get; }           
            public SqlFieldName Hash { get; }            
        }
        
        /// <summary>
        /// Describes "PolicyCloudStorage" on DbTableWithId. Like most Policy classes from here to
        /// PolicyWebSites, it binds a PolicyListId column, here next to Provider and UserAccount.
        /// </summary>
        public class PolicyCloudStorageTable : DbTableWithId
        {        
        
            public PolicyCloudStorageTable()
            {            
                PolicyListId = GetFieldName("PolicyListId");               
                Provider = GetFieldName("Provider");               
                UserAccount = GetFieldName("UserAccount");                
            }        
            
            public override string RawTableName => "PolicyCloudStorage";            
            
            public SqlFieldName PolicyListId { get; }           
            public SqlFieldName Provider { get; }           
            public SqlFieldName UserAccount { get; }            
        }
        
        /// <summary>
        /// Describes "PolicyCustomFolders" on DbTableWithId. It binds PolicyListId, Path and Type.
        /// </summary>
        public class PolicyCustomFoldersTable : DbTableWithId
        {        
        
            public PolicyCustomFoldersTable()
            {            
                PolicyListId = GetFieldName("PolicyListId");               
                Path = GetFieldName("Path");               
                Type = GetFieldName("Type");                
            }        
            
            public override string RawTableName => "PolicyCustomFolders";            
            
            public SqlFieldName PolicyListId { get; }           
            public SqlFieldName Path { get; }           
            public SqlFieldName Type { get; }            
        }
        
        /// <summary>
        /// Describes "PolicyCustomTypes" on plain DbTable. It has two columns, CustomTypeId and
        /// PolicyListId. CustomTypeId is also a column name in MatchesTable, but each class binds
        /// it separately.
        /// </summary>
        public class PolicyCustomTypesTable : DbTable
        {        
        
            public PolicyCustomTypesTable()
            {            
                CustomTypeId = GetFieldName("CustomTypeId");               
                PolicyListId = GetFieldName("PolicyListId");                
            }        
            
            public override string RawTableName => "PolicyCustomTypes";            
            
            public SqlFieldName CustomTypeId { get; }           
            public SqlFieldName PolicyListId { get; }            
        }
        
        /// <summary>
        /// Describes "PolicyDatabases" on DbTableWithId. It binds PolicyListId and Connection.
        /// </summary>
        public class PolicyDatabasesTable : DbTableWithId
        {        
        
            public PolicyDatabasesTable()
            {            
                PolicyListId = GetFieldName("PolicyListId");               
                Connection = GetFieldName("Connection");                
            }        
            
            public override string RawTableName => "PolicyDatabases";            
            
            public SqlFieldName PolicyListId { get; }           
            public SqlFieldName Connection { get; }            
        }
        
        /// <summary>
        /// Describes "PolicyElements" on plain DbTable. It has the same PolicyId, ElementId and
        /// Type columns as PolicyAssociationsTable, but reports a different table name.
        /// </summary>
        public class PolicyElementsTable : DbTable
        {        
        
            public PolicyElementsTable()
            {            
                PolicyId = GetFieldName("PolicyId");               
                ElementId = GetFieldName("ElementId");               
                Type = GetFieldName("Type");                
            }        
            
            public override string RawTableName => "PolicyElements";            
            
            public SqlFieldName PolicyId { get; }           
            public SqlFieldName ElementId { get; }           
            public SqlFieldName Type { get; }            
        }
        
        /// <summary>
        /// Describes "PolicyExchangeServers" on DbTableWithId. It binds PolicyListId,
        /// ExchangeServerId and Mailbox.
        /// </summary>
        public class PolicyExchangeServersTable : DbTableWithId
        {        
        
            public PolicyExchangeServersTable()
            {            
                PolicyListId = GetFieldName("PolicyListId");               
                ExchangeServerId = GetFieldName("ExchangeServerId");               
                Mailbox = GetFieldName("Mailbox");                
            }        
            
            public override string RawTableName => "PolicyExchangeServers";            
            
            public SqlFieldName PolicyListId { get; }           
            public SqlFieldName ExchangeServerId { get; }           
            public SqlFieldName Mailbox { get; }            
        }
        
        /// <summary>
        /// Describes "PolicyFileHashes" on DbTableWithId. It binds PolicyListId, Hash, HashType and
        /// FileName. Its HashType literal differs from the DataHashType used by
        /// MatchLocationDetailsTable.
        /// </summary>
        public class PolicyFileHashesTable : DbTableWithId
        {        
        
            public PolicyFileHashesTable()
            {            
                PolicyListId = GetFieldName("PolicyListId");               
                Hash = GetFieldName("Hash");               
                HashType = GetFieldName("HashType");               
                FileName = GetFieldName("FileName");                
            }        
            
            public override string RawTableName => "PolicyFileHashes";            
            
            public SqlFieldName PolicyListId { get; }           
            public SqlFieldName Hash { get; }           
            public SqlFieldName HashType { get; }           
            public SqlFieldName FileName { get; }            
        }
        
        /// <summary>
        /// Describes "PolicyLists" on DbTableWithNameAndId. It binds Type, Version and OwnerId.
        /// Many Policy classes in this file bind a PolicyListId column, but this class declares
        /// none.
        /// </summary>
        public class PolicyListsTable : DbTableWithNameAndId
        {        
        
            public PolicyListsTable()
            {            
                Type = GetFieldName("Type");               
                Version = GetFieldName("Version");               
                OwnerId = GetFieldName("OwnerId");                
            }        
            
            public override string RawTableName => "PolicyLists";            
            
            public SqlFieldName Type { get; }           
            public SqlFieldName Version { get; }           
            public SqlFieldName OwnerId { get; }            
        }
        
        /// <summary>
        /// Describes "PolicyRemoteComputers" on DbTableWithId. It binds eight columns, from
        /// PolicyListId and Address through SortOrder and ContextId.
        /// </summary>
        public class PolicyRemoteComputersTable : DbTableWithId
        {        
        
            public PolicyRemoteComputersTable()
            {            
                PolicyListId = GetFieldName("PolicyListId");               
                Address = GetFieldName("Address");               
                Type = GetFieldName("Type");               
                Mode = GetFieldName("Mode");               
                User = GetFieldName("User");               
                Password = GetFieldName("Password");               
                SortOrder = GetFieldName("SortOrder");               
                ContextId = GetFieldName("ContextId");                
            }        
            
            public override string RawTableName => "PolicyRemoteComputers";            
            
            public SqlFieldName PolicyListId { get; }           
            public SqlFieldName Address { get; }           
            public SqlFieldName Type { get; }           
            public SqlFieldName Mode { get; }           
            public SqlFieldName User { get; }           
            public SqlFieldName Password { get; }           
            public SqlFieldName SortOrder { get; }           
            public SqlFieldName ContextId { get; }            
        }
        
        /// <summary>
        /// Describes "PolicySharePointSites" on DbTableWithId. It binds PolicyListId, Url, User and
        /// Password.
        /// </summary>
        public class PolicySharePointSitesTable : DbTableWithId
        {        
        
            public PolicySharePointSitesTable()
            {            
                PolicyListId = GetFieldName("PolicyListId");               
                Url = GetFieldName("Url");               
                User = GetFieldName("User");               
                Password = GetFieldName("Password");                
            }        
            
            public override string RawTableName => "PolicySharePointSites";            
            
            public SqlFieldName PolicyListId { get; }           
            public SqlFieldName Url { get; }           
            public SqlFieldName User { get; }           
            public SqlFieldName Password { get; }            
        }
        
        /// <summary>
        /// Describes "PolicyTemplates" on DbTableWithNameAndId. It binds Definition and
        /// Description.
        /// </summary>
        public class PolicyTemplatesTable : DbTableWithNameAndId
        {        
        
            public PolicyTemplatesTable()
            {            
                Definition = GetFieldName("Definition");               
                Description = GetFieldName("Description");                
            }        
            
            public override string RawTableName => "PolicyTemplates";            
            
            public SqlFieldName Definition { get; }           
            public SqlFieldName Description { get; }            
        }
        
        /// <summary>
        /// Describes "PolicyWebSites" on DbTableWithId. It has the same columns as
        /// PolicySharePointSitesTable plus a Type column, with each one bound through its own
        /// literal.
        /// </summary>
        public class PolicyWebSitesTable : DbTableWithId
        {        
        
            public PolicyWebSitesTable()
            {            
                PolicyListId = GetFieldName("PolicyListId");               
                Url = GetFieldName("Url");               
                User = GetFieldName("User");               
                Password = GetFieldName("Password");               
                Type = GetFieldName("Type");                
            }        
            
            public override string RawTableName => "PolicyWebSites";            
            
            public SqlFieldName PolicyListId { get; }           
            public SqlFieldName Url { get; }           
            public SqlFieldName User { get; }           
            public SqlFieldName Password { get; }           
            public SqlFieldName Type { get; }            
        }
        
        public partial class ProfileSettingsTable : DbTable
        {        
        
            /// <summary>
            /// Binds UserId, Name, Value, Encrypted and AdminDefault by their literal names. Each
            /// assignment happens once, during construction, after the DbTable base constructor has
            /// run.
            /// </summary>
            public ProfileSettingsTable()
            {            
                UserId = GetFieldName("UserId");               
                Name = GetFieldName("Name");               
                Value = GetFieldName("Value");               
                Encrypted = GetFieldName("Encrypted");               
                AdminDefault = GetFieldName("AdminDefault");                
            }                        
        }
    }
}

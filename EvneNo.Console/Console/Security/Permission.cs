/*
 * Enumerates the console's permissions. Every member except None carries a PermissionMetadata
 * attribute holding a GUID-format string and a PermissionCategory, and many also carry an
 * EnumDisplay label. Members sit in runs by category: Security, Tags, Reports, ServiceTasks,
 * Various, Results, then LogData. That is not the order in which PermissionCategory declares its
 * members. No member sets a value, so each member's int is its position, counting from None = 0.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace EvneNo.Console.Security
{
    /// <summary>
    /// CA1711 reserves the Permission suffix for framework permission types that implement
    /// IPermission, and this suppression stops the analyzer from flagging this enum's name. The
    /// GenerateTypeScript attribute below passes a target name and a folder path.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1711:IdentifiersShouldNotHaveIncorrectSuffix")]
    [GenerateTypeScript("SecurityClassesAuto", @"~\Core")]
    public enum Permission
    {
        /// <summary>
        /// None is 0, the default of any unset Permission field. It is the only member without
        /// PermissionMetadata, so reading that attribute off it by reflection returns nothing.
        /// Because no value is explicit, inserting a member shifts every later one. For example, a
        /// new member placed before CreateUser would move CreateUser from 1 to 2 and RemoveUser
        /// from 2 to 3, which changes what any stored int refers to.
        /// </summary>
        None,

        /// <summary>
        /// Each attribute pairs a GUID-format string with the category the member belongs to. The
        /// Security run goes from CreateUser to ViewRoles.
        /// </summary>
        [PermissionMetadata("a97192ed-3c13-40d8-ba81-c483fbf856cd", PermissionCategory.Security)]
        CreateUser,

        [PermissionMetadata("7fcb1e4f-e2f6-491d-9bf8-2a0f2fea8c29", PermissionCategory.Security)]
        RemoveUser,

        [PermissionMetadata("157d408b-68bb-452e-9342-160c29bcf47a", PermissionCategory.Security)]
        RecoverPassword,

        [PermissionMetadata("1437272f-700f-4a5e-a89e-76d363b5dc06", PermissionCategory.Security)]
        ChangePassword,

        /// <summary>
        /// The EnumDisplay label text 'Lock / Unlock User' shows that this single member stands for
        /// both locking and unlocking. Members without EnumDisplay, such as AssignRole, get no
        /// label from this enum.
        /// </summary>
        [EnumDisplay("Lock / Unlock User"), PermissionMetadata("26a607fb-d26f-430d-9a58-cd34a6175298", PermissionCategory.Security)]
        LockUser,

        [PermissionMetadata("4d41afd2-1889-441d-b423-9713473f26a4", PermissionCategory.Security)]
        AssignRole,

        /// <summary>
        /// AssignRole is 6 and AssignAllRoles is 7. These are plain sequence numbers, not bits, and
        /// the enum has no Flags attribute. So OR-ing permissions together gives nonsense:
        /// CreateUser (1) | AssignRole (6) is 7, which reads back as AssignAllRoles.
        /// </summary>
        [PermissionMetadata("B2EB7CEF-DB23-4491-9487-C7EA662040C0", PermissionCategory.Security)]
        AssignAllRoles,

        [PermissionMetadata("8e946c42-f105-4313-9cc7-bbd9bf402ed7", PermissionCategory.Security)]
        EditRole,

        [PermissionMetadata("02e70455-17f5-4db1-8c29-9982283164ae", PermissionCategory.Security)]
        RemoveRole,

        /// <summary>
        /// The member name and its label differ here: ChangeCodePermissions is labelled 'Change
        /// General Permissions'. Searching the label text therefore won't find the member name.
        /// CustomTypes, labelled 'Sensitive Data Types', is another case of this further down.
        /// </summary>
        [EnumDisplay("Change General Permissions"), PermissionMetadata("2C54F8B9-85D1-499C-BA6F-B4AD71621459", PermissionCategory.Security)]
        ChangeCodePermissions,

        [PermissionMetadata("c23fd7a1-04ca-46d2-ba3e-a2d70fd434bc", PermissionCategory.Security)]
        ChangeTagsPermissions,

        [PermissionMetadata("8E3F9F9A-E592-452B-A0F5-E8C27342B096", PermissionCategory.Security)]
        ViewUsers,

        [PermissionMetadata("CB3E3270-FC36-4844-AA4D-A42170801A5A", PermissionCategory.Security)]
        ViewRoles,

        /// <summary>
        /// The Tags run starts here. CreateRootTags, CreateTag and the IP range, LDAP query and
        /// filter variants are each a separate value, so one kind of tag creation does not imply
        /// another.
        /// </summary>
        [EnumDisplay("Create Root Tags"), PermissionMetadata("4C73E747-90ED-443B-85A2-72E90608AB19", PermissionCategory.Tags)]
        CreateRootTags,

        [EnumDisplay("Create Simple"), PermissionMetadata("bd8771d9-e279-451d-833f-ede481a5b822", PermissionCategory.Tags)]
        CreateTag,

        [EnumDisplay("Create IP Range"), PermissionMetadata("7aa88c75-dc41-47b4-b7de-744c1e789455", PermissionCategory.Tags)]
        CreateTagIP,

        [EnumDisplay("Create LDAP Query"), PermissionMetadata("aa2f581c-8734-41af-b6f2-fe19f8c2ed4c", PermissionCategory.Tags)]
        CreateTagLdap,

        [EnumDisplay("Create Filter Tag"), PermissionMetadata("e474a4b1-9279-4c3b-ad2b-b11fedc422ee", PermissionCategory.Tags)]
        CreateTagFilter,

        /// <summary>
        /// AllEndpointsInFilterTags belongs to the Tags category even though its name mentions
        /// endpoints. The category argument, not the name, decides its group.
        /// </summary>
        [EnumDisplay("Allow All Endpoints in Filter Tags"), PermissionMetadata("23AD93E2-1204-45B7-832B-BC52731E514C", PermissionCategory.Tags)]
        AllEndpointsInFilterTags,

        /// <summary>
        /// This is the Reports run. The member Reports is labelled as the tab switch, while
        /// DesignReport is labelled 'Create Reports', so the label is a better guide than the name
        /// to what each grants.
        /// </summary>
        [EnumDisplay("Display Reports Tab"), PermissionMetadata("A9D5287B-F657-4355-BC5B-480360A6B397", PermissionCategory.Reports)]
        Reports,

        [EnumDisplay("Create Reports"), PermissionMetadata("ec019cf0-7ff8-4af2-bd26-1cce3e8d43f9", PermissionCategory.Reports)]
        DesignReport,

        [PermissionMetadata("fc2c0064-df85-4a85-81f6-8b2537fe2cb1", PermissionCategory.Reports)]
        ExportReports,

        [EnumDisplay("Change Permissions of Built-in Reports"), PermissionMetadata("54e1d2b8-a5fa-4d11-a6e4-e51695ca736a", PermissionCategory.Reports)]
        ChangeBuiltInPermissions,

        /// <summary>
        /// This is the ServiceTasks run; labels say 'Service Jobs' where names say ServiceTasks.
        /// After the All and Own members, there is one member per task kind, named after most of
        /// the ServiceTaskTypes names, e.g. PurgeLogs and ManagePurgeLogsServiceTask. There is no
        /// such member for RemoveEndpoints, ExportReport or ExportData.
        /// </summary>
        [EnumDisplay("Manage All Service Jobs"), PermissionMetadata("b9e6e1ea-3543-4c76-87c8-862c7aa6af90", PermissionCategory.ServiceTasks)]
        ManageAllServiceTasks,

        [EnumDisplay("Manage Own Service Jobs"), PermissionMetadata("CE9D7EEC-DD1A-4B85-BBB5-DD3F883799BB", PermissionCategory.ServiceTasks)]
        ManageOwnServiceTasks,

        /// <summary>
        /// From here the per-task members are in alphabetical order of their labels, not in the bit
        /// order of ServiceTaskTypes.
        /// </summary>
        [EnumDisplay("Manage Data Clean Up"), PermissionMetadata("4D1BF98F-2B38-4FB4-9F6B-CFA297DC811B", PermissionCategory.ServiceTasks)]
        ManageDataCleanUpServiceTask,

        [EnumDisplay("Manage Database Maintenance"), PermissionMetadata("8D901C2E-A643-4724-A0AA-E691DBF838D0", PermissionCategory.ServiceTasks)]
        ManageDatabaseMaintenanceServiceTask,

        [EnumDisplay("Manage Endpoints Merging"), PermissionMetadata("83A569E4-DE39-43AD-8B1D-D0C06EC32418", PermissionCategory.ServiceTasks)]
        ManageEndpointsMergingServiceTask,

        [EnumDisplay("Manage Importing"), PermissionMetadata("D38D30D1-56F9-4C10-8616-C5DA6A49EE4F", PermissionCategory.ServiceTasks)]
        ManageImportingServiceTask,

        [EnumDisplay("Manage Prune Endpoints"), PermissionMetadata("A55DED9F-DCBE-4D0F-83B9-2E0890B9C054", PermissionCategory.ServiceTasks)]
        ManagePruneEndpointsServiceTask,

        [EnumDisplay("Manage Purge Client Activity"), PermissionMetadata("B52AF482-A594-4793-9971-1124983F7D5D", PermissionCategory.ServiceTasks)]
        ManagePurgeClientActivityServiceTask,

        [EnumDisplay("Manage Purge Logs"), PermissionMetadata("52BBAF08-28C4-479A-8BBA-FEED2492E2F1", PermissionCategory.ServiceTasks)]
        ManagePurgeLogsServiceTask,

        [EnumDisplay("Manage Purge Match Previews"), PermissionMetadata("109E0FE2-096A-4BD6-A66D-EEE5A01D3377", PermissionCategory.ServiceTasks)]
        ManagePurgeMatchPreviewsServiceTask,

        [EnumDisplay("Manage Purge Matches"), PermissionMetadata("4169646E-A095-456C-AF3F-0CCE1C155412", PermissionCategory.ServiceTasks)]
        ManagePurgeMatchesServiceTask,

        [EnumDisplay("Manage Purge Messages"), PermissionMetadata("296B88BF-D14B-4C8A-905E-A1D07781C12D", PermissionCategory.ServiceTasks)]
        ManagePurgeMessagesServiceTask,

        [EnumDisplay("Manage Purge Results"), PermissionMetadata("19DF4794-71CF-49C7-ACB3-0986ECBD303F", PermissionCategory.ServiceTasks)]
        ManagePurgeResultsServiceTask,

        [EnumDisplay("Manage Replication"), PermissionMetadata("6D823A09-9DD2-45F7-85CB-FF451B8420BE", PermissionCategory.ServiceTasks)]
        ManageReplicationServiceTask,

        [EnumDisplay("Manage Run Workflow Rules"), PermissionMetadata("E9683F0A-B1DC-43A6-854A-CFA8135FDF27", PermissionCategory.ServiceTasks)]
        ManageRunWorkflowRulesServiceTask,

        [EnumDisplay("Manage Synchronize AD Users"), PermissionMetadata("C5B544FE-DD11-4FD6-9A52-92203476FF09", PermissionCategory.ServiceTasks)]
        ManageSynchronizeADUsersServiceTask,

        [EnumDisplay("Manage Synchronize Tags"), PermissionMetadata("58B48886-0360-49B8-92E3-2465FFED9EAD", PermissionCategory.ServiceTasks)]
        ManageSynchronizeTagsServiceTask,

        [EnumDisplay("Manage Trace Log Cleanup"), PermissionMetadata("F1B5B8D1-4ACF-4E10-BC9B-8E9F8EE9C016", PermissionCategory.ServiceTasks)]
        ManageTraceLogCleanupServiceTask,

        [EnumDisplay("Manage Tune Reports"), PermissionMetadata("7AC674F0-9707-40E1-8624-22B27A661F00", PermissionCategory.ServiceTasks)]
        ManageTuneReportsServiceTask,

        [EnumDisplay("Manage Update Policy States"), PermissionMetadata("AC7E170C-BB69-45DF-9C4A-3587FC5EEB32", PermissionCategory.ServiceTasks)]
        ManageUpdatePolicyStatesServiceTask,

        /// <summary>
        /// The Various run starts here. EditEndpoint's label shows that it covers removing an
        /// endpoint as well as editing it.
        /// </summary>
        [EnumDisplay("Edit or Remove Endpoint"), PermissionMetadata("7edb2bfa-9620-4ad1-9476-ff181085becf", PermissionCategory.Various)]
        EditEndpoint,

        [PermissionMetadata("da45bae8-f6a6-4268-a924-50a691647f2f", PermissionCategory.Various)]
        MapData,

        [PermissionMetadata("2be9feb3-79c1-48c9-a461-7f70f6ebc3bf", PermissionCategory.Various)]
        DeleteData,

        [EnumDisplay("Modify Active Directory Settings"), PermissionMetadata("d6b90e51-97c3-4528-9cfe-c7e96c7866da", PermissionCategory.Various)]
        ModifyAD,

        [EnumDisplay("Exclude Data from Import"), PermissionMetadata("25411c70-e3c7-47f9-ad86-fb6636305cc1", PermissionCategory.Various)]
        ExcludeData,

        [PermissionMetadata("75549001-6cfd-47f8-8617-4bf26eaf575c", PermissionCategory.Various)]
        ManagePolicies,

        [EnumDisplay("Remediation Actions"), PermissionMetadata("31B6BD5F-DD5E-4C06-BD2D-E690BC3BEB94", PermissionCategory.Various)]
        Remediation,

        [PermissionMetadata("2008a4c0-fa37-4977-8af9-eb5048c60707", PermissionCategory.Various)]
        SearchNow,

        [PermissionMetadata("35F60531-BCE6-4954-8AA5-B7723339E453", PermissionCategory.Various)]
        GatherData,

        [PermissionMetadata("C1C01A2F-83C1-4C56-ACCC-209EDDB7CA36", PermissionCategory.Various)]
        LoadSavedResults,

        [PermissionMetadata("45461FF3-6954-4363-94D2-4D1489C3DDF4", PermissionCategory.Various)]
        OpenLiveMode,

        [PermissionMetadata("B6DDB486-C7DF-47AB-8CD6-46F5345BAB66", PermissionCategory.Various)]
        UpdateHostName,

        [PermissionMetadata("15C9AE29-7D0C-46EC-8761-B1E66BA46DE3", PermissionCategory.Various)]
        ResetProfilePassword,

        [PermissionMetadata("3FA83401-B652-4835-AF9E-4C533C9352D0", PermissionCategory.Various)]
        DeleteSearchHistory,

        [PermissionMetadata("f3ab6fa4-f205-469c-a68f-11ab886b75d2", PermissionCategory.Various)]
        ScheduleExport,

        [EnumDisplay("Manage Application Settings"), PermissionMetadata("cd1283a5-f13f-405e-a10d-59fb795a1cf8", PermissionCategory.Various)]
        ApplicationSettings,

        [EnumDisplay("Manage Client Updates"), PermissionMetadata("5d23228d-d1c9-49d0-94ba-1d0205f1e215", PermissionCategory.Various)]
        ClientUpdates,

        [EnumDisplay("Manage Cloud Authentication"), PermissionMetadata("3C872494-05FC-4B9B-9305-8AD67F70D2B8", PermissionCategory.Various)]
        CloudAuthentication,

        [EnumDisplay("Manage Global Ignore Lists"), PermissionMetadata("2b3b445b-56af-4273-91d7-0fbb2228e215", PermissionCategory.Various)]
        GlobalIgnoreLists,

        [EnumDisplay("Check Locations"), PermissionMetadata("66202366-05E1-4A61-9CFB-13A3E9B65D35", PermissionCategory.Various)]
        CheckLocations,

        [EnumDisplay("Manage Workflows"), PermissionMetadata("612E8717-4B42-4785-9C8C-15307E6EA60D", PermissionCategory.Various)]
        ManageWorkflow,

        [EnumDisplay("Discovery Teams"), PermissionMetadata("DA5055F0-3CFF-4DCB-B445-F987979519C7", PermissionCategory.Various)]
        DiscoveryTeams,

        [EnumDisplay("Sensitive Data Types"), PermissionMetadata("1642A598-4755-413F-8A0E-968B5758148C", PermissionCategory.Various)]
        CustomTypes,

        /// <summary>
        /// ViewAuditLog, UploadLicenseFile and AccessUploads have no EnumDisplay, so only their
        /// member names identify them in this file.
        /// </summary>
        [PermissionMetadata("7BC9604C-4E7E-49E2-A089-4562A9E62356", PermissionCategory.Various)]
        ViewAuditLog,

        [PermissionMetadata("F5A990C9-36B3-408C-9DEA-2C1A53BBF001", PermissionCategory.Various)]
        UploadLicenseFile,

        [PermissionMetadata("BD6E04B4-292A-4AE2-BE00-3E6E075691B2", PermissionCategory.Various)]
        AccessUploads,

        /// <summary>
        /// The Results run starts here, with Results labelled as the tab switch. The members after
        /// it, up to WorkflowStatusMatchesColumn, are each labelled 'View … Column'. Acl and
        /// Classify follow and are not column members.
        /// </summary>
        [EnumDisplay("Display Results Tab"), PermissionMetadata("A8887156-EC4A-427F-9426-AB3D89534972", PermissionCategory.Results)]
        Results,

        /// <summary>
        /// Some labels repeat across categories. 'View Date/Time Column', 'View Endpoint Column'
        /// and 'View User Column' appear here and again under LogData, so a label alone does not
        /// identify one member; the name or category does.
        /// </summary>
        [EnumDisplay("View Date/Time Column"), PermissionMetadata("01b300c4-1c0a-45c7-a758-29106b144e94", PermissionCategory.Results)]
        TimestampMatchesColumn,

        [EnumDisplay("View Endpoint Column"), PermissionMetadata("01a6f41c-d553-4627-b138-dce0d745c144", PermissionCategory.Results)]
        EndpointMatchesColumn,

        [EnumDisplay("View Owner Column"), PermissionMetadata("c935623a-e97c-49f1-9a2e-1df074c8edc9", PermissionCategory.Results)]
        FileOwnerMatchesColumn,

        [EnumDisplay("View User Column"), PermissionMetadata("c51a55ce-0fac-4d95-9e25-df2fd18e4455", PermissionCategory.Results)]
        UserMatchesColumn,

        [EnumDisplay("View Data Type Column"), PermissionMetadata("54b52ca0-6921-4c35-b4e5-08551486da2b", PermissionCategory.Results)]
        MatchTypeMatchesColumn,

        [EnumDisplay("View Match Column"), PermissionMetadata("cc982710-c5ca-4158-a9c1-ef301b6d6838", PermissionCategory.Results)]
        MatchMatchesColumn,

        [EnumDisplay("View Match Quantity Column"), PermissionMetadata("ab65e8dc-61ff-476e-ba60-eba903510d91", PermissionCategory.Results)]
        CountMatchesColumn,

        [EnumDisplay("View Location Column"), PermissionMetadata("a2daef13-779a-4aac-95c8-8d3b171399b1", PermissionCategory.Results)]
        LocationMatchesColumn,

        [EnumDisplay("View Location Type Column"), PermissionMetadata("0e32db0c-1989-4d7a-9003-564a6b9d4b38", PermissionCategory.Results)]
        LocationFileTypeMatchesColumn,

        [EnumDisplay("View Action Column"), PermissionMetadata("05116e11-f000-4104-b46b-5e570437dc0c", PermissionCategory.Results)]
        ActionMatchesColumn,

        [EnumDisplay("View Classification Column"), PermissionMetadata("5D5A2968-EEA2-4A91-8FFE-C9A2399586AF", PermissionCategory.Results)]
        ClassificationMatchesColumn,

        [EnumDisplay("View Assignee Column"), PermissionMetadata("C991C251-A5D8-426C-8F70-B935EDD865E5", PermissionCategory.Results)]
        AssigneeMatchesColumn,

        [EnumDisplay("View Workflow Status Column"), PermissionMetadata("F8192BD1-3B92-427D-BF7E-5023DDFDEDD5", PermissionCategory.Results)]
        WorkflowStatusMatchesColumn,

        [EnumDisplay("View Location ACL"), PermissionMetadata("2F84B73B-EE2C-4764-9E35-FE7037A1D090", PermissionCategory.Results)]
        Acl,

        [EnumDisplay("Allow Classify"), PermissionMetadata("46B8C8F3-6089-407F-9411-B5D5848B4EE2", PermissionCategory.Results)]
        Classify,

        /// <summary>
        /// The LogData run starts here, with LogData labelled as the tab switch. The per-column
        /// members after it use a LogColumn suffix, which keeps them apart from the MatchesColumn
        /// members above.
        /// </summary>
        [EnumDisplay("Display Logs Tab"), PermissionMetadata("C93BC047-1381-4ACA-A4F0-8E374172198A", PermissionCategory.LogData)]
        LogData,

        [EnumDisplay("View Date/Time Column"), PermissionMetadata("55590447-c65b-47c4-b057-a0ca00aa585c", PermissionCategory.LogData)]
        TimestampLogColumn,

        [EnumDisplay("View Endpoint Column"), PermissionMetadata("1d49d559-8679-4f28-9c35-6658359debb5", PermissionCategory.LogData)]
        EndpointLogColumn,

        [EnumDisplay("View User Column"), PermissionMetadata("453f9e65-1a27-42c7-9f27-e27a09d6cd5b", PermissionCategory.LogData)]
        UserLogColumn,

        [EnumDisplay("View Message Type Column"), PermissionMetadata("9cd05262-0e55-4ec9-a73b-3dd9df454079", PermissionCategory.LogData)]
        LogTypeLogColumn,

        /// <summary>
        /// MessageLogColumn is the last member and has no trailing comma, so appending a member
        /// needs a comma here. An appended member takes the next free int and leaves every existing
        /// value unchanged.
        /// </summary>
        [EnumDisplay("View Message Column"), PermissionMetadata("746a4377-6f02-43fe-a416-412c017f7ed8", PermissionCategory.LogData)]
        MessageLogColumn
    }
}

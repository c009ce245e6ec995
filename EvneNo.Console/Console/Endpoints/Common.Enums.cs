using System;
using System.Runtime.Serialization;

// ReSharper disable once CheckNamespace
namespace EvneNo.Console.Endpoints
{
    /// <summary>
    /// Identifies where text was originally located when it was matched
    /// </summary>
    [Flags]
    public enum LocationTypes
    {
        /// <summary>
        /// Invalid value
        /// </summary>
        None = 0x0,
        /// <summary>File or Folder</summary>
        File = 0x1,
        /// <summary>Email</summary>
        Email = 0x2,
        /// <summary>Registry</summary>
        Registry = 0x4,
        /// <summary>Database</summary>
        Database = 0x8,
        /// <summary>Web or Cloud</summary>
        Web = 0x10,
        /// <summary>
        /// Identifies that the web location is a non-textual
        /// extraction from hidden portions of the server's response
        /// </summary>
        // ReSharper disable once IdentifierTypo
        HiddenWebData = 0x20,
        /// <summary>Flag that marks the location as processed</summary>
        Processed = 0x08000000,
        /// <summary>
        /// Flag that applies to the Site for extracted Person name
        /// </summary>
        ExtractedName = 0x10000000,
        /// <summary>
        /// Flag that applies to the Site for extracted IP address:port
        /// </summary>
        ExtractedIP = 0x20000000,
        /// <summary>
        /// Combined flag for all options that apply to the Site for extracted IP or Person name
        /// </summary>
        Extracted = ExtractedName | ExtractedIP,
        /// <summary>
        /// Flag that exchanges the location type to use the default actions for the given locations
        /// </summary>
        Mapped = 0x40000000,
    };

    /// <summary>
    /// The IDs used by the new logging framework to send filters for the logs from
    /// UI to the database. The filter on the UI is built based on this list.
    /// </summary>
    public enum LogFilterId
    {
        /// <summary>date of the event</summary>
        Timestamp,
        /// <summary>An optional username of the user creating the log</summary>
        UserName,
        /// <summary>List of users creating the logs</summary>
        Users,
        /// <summary>A list of tags associated with either the on user, or the endpoint that generated the log</summary>
        Tags,
        /// <summary>An optional endpoint name of the log</summary>
        EndpointName,
        /// <summary>A list of endpoint names</summary>
        Endpoints,
        /// <summary>A log type id - But we replaced this with type name</summary>
        LogType,
        /// <summary>A log type name like Match View, No match etc.</summary>
        LogTypeName,
        /// <summary>A log message text</summary>
        Message,
    }

    /// <summary>
    /// Board type specifying how to mask text for a protected type.
    /// </summary>
    public enum MaskType
    {
        /// <summary>
        /// no characters will be revealed in the output
        /// </summary>
        [EnumDisplay("Complete match", true)]
        Nothing = 0,

        /// <summary>
        /// Last 4 characters will be revealed; only valid for credit cards.
        /// </summary>
        [EnumDisplay("Last four characters only", true)]
        LeaveLastFour = 1,

        /// <summary>
        /// All characters replaced with *. When used, this setting removes matched characters.
        /// </summary>
        [EnumDisplay("No match", true)]
        All = 2,
    }

    /// <summary>
    /// Bit combination indicating the end point from which an action originated to support server
    /// reporting
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms", MessageId = "Flag")]
    public enum MatchActionSourceFlag
    {
        /// <summary>
        /// Result action initiated from none
        /// </summary>
        None = 0,
        /// <summary>
        /// Result action initiated from remote 
        /// </summary>
        Remote = 255
    }

    /// <summary>
    /// Values defining what should be done with matches.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1027:MarkEnumsWithFlags")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1717:OnlyFlagsEnumsShouldHavePluralNames", Justification = "It uses Flags attribute.")]
    [FlagsOverride(false)]
    [GenerateTypeScript("CommonEnumsAuto", "~\\Core")]
    public enum MatchActions
    {
        /// <summary>
        /// Not used
        /// </summary>
        None = 0,

        /// <summary>
        /// No action to be taken as part of this result.
        /// </summary>
        Ignore = 0x0001,

        /// <summary>
        /// Moves a file or record to a secure, recoverable temporary location if possible
        /// </summary>
        Quarantine = 0x0002,

        /// <summary>
        /// Moves a file or record to the recycle bin, it may be recoverable only if the recycle bin is not emptied
        /// </summary>
        Recycle = 0x0004,

        /// <summary>
        /// Removes the match from the File or overwrite only the portion of the record or registry key that contain
        /// matched text
        /// </summary>
        Scrub = 0x0008,

        /// <summary>
        /// Applies access control limits to a file identified as containing cardholder data to limit usage of it to
        /// whomever authored it
        /// </summary>
        Secure = 0x010,

        /// <summary>
        /// Overwrites a file or record with noise or inserts noise into the database
        /// </summary>
        Shred = 0x0020,

        /// <summary>
        /// Launches or open a file using its default handler
        /// </summary>
        [EnumDisplay(false)]
        OpenOrLaunch = 0x0040,

        /// <summary>
        /// Adds the password matched from memory or the file during the attempt to launch to the password vault
        /// </summary>
        [EnumDisplay(false)]
        PasswordVault = 0x80,

        /// <summary>
        /// Single location ignore -- ignore just the specific location
        /// </summary>
        [EnumDisplay(false)]
        IgnoreLocation = 0x100,

        /// <summary>
        /// Flag for matches whose location no longer exists
        /// </summary>
        [EnumDisplay("No Longer Exists", true)]
        NotExisting = 0x200,

        /// <summary>
        /// Classifies the location
        /// </summary>
        [EnumDisplay(false)]
        Classify = 0x0400,

        /// <summary>
        /// This result was deferred until after processing completes and should be done with a script
        /// </summary>
        [EnumDisplay(false)]
        Script = 0x0800,

        /// <summary>
        /// This gamut of actions is not available to individual matches or locations.
        /// This value is only used and stored with a file hash.
        /// </summary>
        GloballyIgnored = 0x00100000
    }

    /// <summary>
    /// The IDs used to send filters for the matches from UI to the database.
    /// The filter on the UI is built based on this list.
    /// </summary>
    public enum MatchesFilterId
    {
        /// <summary>Timestamp</summary>
        Timestamp,
        /// <summary>
        /// History timestamp
        /// </summary>
        HistoryTimestamp,
        /// <summary>
        /// Owner
        /// </summary>
        Owner,
        /// <summary>
        /// Search user name
        /// </summary>
        SearchUserName,
        /// <summary>
        /// Search users
        /// </summary>
        SearchUsers,
        /// <summary>Tags</summary>
        Tags,
        /// <summary>Endpoint Name</summary>
        EndpointName,
        /// <summary>Endpoints</summary>
        Endpoints,
        /// <summary>Endpoint ID</summary>
        EndpointId,
        /// <summary>Source Endpoint Name</summary>
        SourceEndpointName,
        /// <summary>Source Endpoints</summary>
        SourceEndpoints,
        /// <summary>Count</summary>
        Count,
        /// <summary>Match</summary>
        Match,
        /// <summary>Match Types</summary>
        MatchTypes,
        /// <summary>
        /// Custom Type Name
        /// </summary>
        CustomTypeName,
        /// <summary>
        /// Match Type Name
        /// </summary>
        MatchTypeName,
        /// <summary>Location</summary>
        Location,
        /// <summary>Location Type</summary>
        LocationType,
        /// <summary>
        /// Internal Location Type
        /// </summary>
        InternalLocationType,
        /// <summary>
        /// Location Type Name
        /// </summary>
        LocationTypeName,
        /// <summary>
        /// Create date
        /// </summary>
        CreateDate,
        /// <summary>
        /// Modify date
        /// </summary>
        ModifyDate,
        /// <summary>
        /// Access date
        /// </summary>
        // ReSharper disable once IdentifierTypo
        AccessDate,
        /// <summary>Last Action</summary>
        LastAction,
        /// <summary>
        /// Last action name
        /// </summary>
        LastActionName,
        /// <summary>Action</summary>
        Action,
        /// <summary>
        /// Applied Action
        /// </summary>
        AppliedAction,
        /// <summary>
        /// Assignee
        /// </summary>
        Assignee,
        /// <summary>
        /// Workflow Status
        /// </summary>
        WorkflowStatus,
        /// <summary>
        /// Classification name
        /// </summary>
        ClassificationName,
        /// <summary>
        /// Classifications
        /// </summary>
        Classifications,
        /// <summary>
        /// Classification rules
        /// </summary>
        ClassificationRules,
        /// <summary>
        /// Search ID
        /// </summary>
        SearchId,
        /// <summary>
        /// Match action reason
        /// </summary>
        MatchActionsReason,
        /// <summary>
        /// Location pending action
        /// </summary>
        LocationPendingAction,
        /// <summary>
        /// Match pending action
        /// </summary>
        MatchPendingAction,
    }

    /// <summary>
    /// Node type.
    /// </summary>
    [GenerateTypeScript("EndpointsClassesAuto", "Endpoints")]
    public enum NodeType
    {
        /// <summary>
        /// Invalid.
        /// </summary>
        Invalid = 0,
        /// <summary>
        /// Root.
        /// </summary>
        Root = 1,
        /// <summary>
        /// Simple tag.
        /// </summary>
        SimpleTag = 2,
        /// <summary>
        /// Dynamic tag.
        /// </summary>
        DynamicTag = 3,
        /// <summary>
        /// Endpoint.
        /// </summary>
        Endpoint = 4,
        /// <summary>
        /// All endpoints.
        /// </summary>
        AllEndpoints = 5,
    }

    /// <summary>
    /// Action to perform when newly registered end point matches master data by AD ID.
    /// </summary>
    [DataContract(Namespace = "http://www.evneno.com")]
    [GenerateTypeScript("ApplicationSettingsEnumsAuto", @"Admin\ApplicationSettings")]
    public enum OnRegisterADUsage
    {
        /// <summary>
        /// Nothing
        /// </summary>
        [EnumMember]
        None,
        /// <summary>
        /// Store new ID, regarding replication
        /// </summary>
        [EnumMember]
        [EnumDisplay("Store ID", true)]
        SaveId,
        /// <summary>
        /// Store ID and Merge by ID
        /// </summary>
        [EnumMember]
        [EnumDisplay("Store ID and Merge by ID", true)]
        SaveAndMergeById,
    };

    /// <summary>
    /// Owner assignment access type.
    /// </summary>
    [GenerateTypeScript("ApplicationSettingsEnumsAuto", @"Admin\ApplicationSettings")]
    public enum OwnerAssigneeRestrictionType
    {
        /// <summary>
        /// No restrictions.
        /// </summary>
        None = 0,

        /// <summary>
        /// Restrict access when allowed to view.
        /// </summary>
        Actions = 1,

        /// <summary>
        /// Restrict access to 'view only'.
        /// </summary>
        [EnumDisplay("View and Actions", true)]
        View = 2
    }

    /// <summary>
    /// Endpoint platform type.
    /// </summary>
    [DataContract(Namespace = "http://www.evneno.com/Services/Management")]
    [GenerateTypeScript("EndpointsClassesAuto", "Endpoints")]
    public enum PlatformType
    {
        /// <summary>Unknown platform type</summary>
        [EnumMember]
        Unknown = 0,
        /// <summary>Desktop platform type</summary>
        [EnumMember]
        Desktop = 1,
        /// <summary>Server platform type</summary>
        [EnumMember]
        Server = 2
    }

    /// <summary>
    /// Purge filter types
    /// </summary>
    public enum PurgeFilterType
    {
        /// <summary>
        /// Filter type history.
        /// </summary>
        History,

        /// <summary>
        /// Filter type match.
        /// </summary>
        Match,

        /// <summary>
        /// Filter type location.
        /// </summary>
        Location,
    }

    /// <summary>
    /// Specifies a state of the tag.
    /// </summary>
    public enum TagState
    {
        /// <summary>
        /// Nothing special.
        /// </summary>
        None,

        /// <summary>
        /// Tag is just modified locally.
        /// </summary>
        Modified
    }

    /// <summary>
    /// Tag type.
    /// </summary>
    [GenerateTypeScript("EndpointsClassesAuto", "Endpoints")]
    public enum TagType
    {
        /// <summary>
        /// Simple tag
        /// </summary>
        Simple,
        /// <summary>
        /// IP range tag
        /// </summary>
        [EnumDisplay("IP Range", true)]
        IPRange,
        /// <summary>
        /// LDAP query tag
        /// </summary>
        [EnumDisplay("Active Directory or LDAP", true)]
        LdapQuery,
        /// <summary>
        /// Auto tag
        /// </summary>
        Auto,
        /// <summary>
        /// Filter tag.
        /// </summary>
        Filter
    }
}

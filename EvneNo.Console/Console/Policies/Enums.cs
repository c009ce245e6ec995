using System;
using System.Runtime.Serialization;

namespace EvneNo.Console.Policies
{
    /// <summary>
    /// A code indicating the reason a client activity failed.
    /// </summary>
    [DataContract(Namespace = "http://www.evneno.com/Services/Management")]
    public enum ClientActivityCode
    {
        /// <summary>
        /// Not a fail code.
        /// </summary>
        [EnumMember]
        None,

        /// <summary>
        /// OCR Files Missing.
        /// </summary>
        [EnumMember]
        [EnumDisplay("OCR Files Missing", true)]
        UpgradeFailedOcrMissing,
    }

    /// <summary>
    /// End point activity.
    /// </summary>
    [DataContract(Namespace = "http://www.evneno.com/Services/Management")]
    [GenerateTypeScript("PoliciesClassesAuto", "Policies")]
    public enum ClientActivityState
    {
        /// <summary>
        /// Not used.
        /// </summary>
        [EnumMember]
        None = 0x00,

        /// <summary>
        /// Task was acknowledged by the client.
        /// </summary>
        [EnumMember]
        TaskAcknowledged = 0x01,

        /// <summary>
        /// Task was initiated by the client.
        /// </summary>
        [EnumMember]
        TaskInitiated = 0x02,

        /// <summary>
        /// Task was skipped due to no license or other situation.
        /// </summary>
        [EnumMember]
        [EnumDisplay("Skipped", true)]
        TaskSkipped = 0x03,

        /// <summary>
        /// Task was successfully executed.
        /// </summary>
        [EnumMember]
        [EnumDisplay("Executed", true)]
        TaskExecuted = 0x04,

        /// <summary>
        /// Task failed.
        /// </summary>
        [EnumMember]
        [EnumDisplay("Failed", true)]
        TaskFailed = 0x05,

        /// <summary>
        /// Search started.
        /// </summary>
        [EnumMember]
        SearchStarted = 0x06,

        /// <summary>
        /// Search is paused.
        /// </summary>
        [EnumMember]
        SearchPaused = 0x07,

        /// <summary>
        /// Search is canceled.
        /// </summary>
        [EnumMember]
        SearchCanceled = 0x08,

        /// <summary>
        /// Search is completed.
        /// </summary>
        [EnumMember]
        SearchCompleted = 0x09,

        /// <summary>
        /// Client opened.
        /// </summary>
        [EnumMember]
        ClientOpened = 0x0A,

        /// <summary>
        /// Client closed.
        /// </summary>
        [EnumMember]
        ClientClosed = 0x0B,

        /// <summary>
        /// Client is searching.
        /// </summary>
        [EnumMember]
        ClientSearching = 0x0C,

        /// <summary>
        /// Client in paused mode.
        /// </summary>
        [EnumMember]
        ClientPaused = 0x0D,

        /// <summary>
        /// Client in stopped mode.
        /// </summary>
        [EnumMember]
        ClientStopped = 0x0E,

        /// <summary>
        /// Client search completed.
        /// </summary>
        [EnumMember]
        ClientCompleted = 0x0F,

        /// <summary>
        /// Upgrade successful.
        /// </summary>
        [EnumMember]
        UpgradeSuccessful = 0x10,

        /// <summary>
        /// Upgrade delayed.
        /// </summary>
        [EnumMember]
        UpgradeDelayed = 0x11,

        /// <summary>
        /// Upgrade failed.
        /// </summary>
        [EnumMember]
        UpgradeFailed = 0x12,

        /// <summary>
        /// Client is offline.
        /// </summary>
        [EnumMember]
        [EnumDisplay("Offline", true)]
        TaskClientOffline = 0x13,

    }

    /// <summary>
    /// The type of cloud authentication method.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1027:MarkEnumsWithFlags", Justification = "Numbers come from definitions.xml. this is not a flags enum.")]
    public enum CloudAuthenticationType
    {
        /// <summary>
        /// Dropbox authentication.
        /// </summary>
        Dropbox = 0x1,

        /// <summary>
        /// Microsoft OneDrive authentication.
        /// </summary>
        [EnumDisplay("Microsoft OneDrive", true)]
        SkyDrive = 0x2,

        /// <summary>
        /// Google drive authentication.
        /// </summary>
        [EnumDisplay("Google Drive", true)]
        Google = 0x4,

        /// <summary>
        /// Box authentication.
        /// </summary>
        [EnumDisplay("Box (Box Sync)", true)]
        Box = 0x8,

        /// <summary>
        /// Amazon authentication.
        /// </summary>
        [EnumDisplay("Amazon Cloud Drive", true)]
        Amazon = 0x10,
    }

    /// <summary>
    /// Type for custom type value.
    /// </summary>
    public enum CustomTypeDataType
    {
        /// <summary>
        /// Built In Type.
        /// </summary>
        [EnumDisplay(false)]
        BuiltIn,

        /// <summary>
        /// Keyword.
        /// </summary>
        Keyword,

        /// <summary>
        /// Regular expression.
        /// </summary>
        RegularExpression,

        /// <summary>
        /// Includes a dictionary
        /// </summary>
        Dictionary,

        /// <summary>
        /// Logic implemented by a DLL
        /// </summary>
        [EnumDisplay("Sensitive Data Definition", true)]
        LogicStatement,

        /// <summary>
        /// Custom DLL
        /// </summary>
        [EnumDisplay("Search API", true)]
        CustomDll,
    }

    /// <summary>
    /// Defines what fingerprint algorithms the setting should be used with.
    /// </summary>
    [GenerateTypeScript("PoliciesClassesAuto", "Policies")]
    public enum DataHashType
    {
        /// <summary>
        /// Not used.
        /// Old
        /// </summary>
        Crc32,

        /// <summary>
        /// Use MD5 to fingerprint the document
        /// </summary>
        MD5,

        /// <summary>
        /// Use RipeMD128 to fingerprint the document
        /// </summary>
        RipeMD128,

        /// <summary>
        /// Use RipeMD160 to fingerprint the document
        /// </summary>
        RipeMD160,

        /// <summary>
        /// Use SHA-1 to fingerprint the document
        /// </summary>
        Sha1,

        /// <summary>
        /// Use SHA-256 to fingerprint the document
        /// </summary>
        Sha256,

        /// <summary>
        /// Use SHA-384 to fingerprint the document
        /// </summary>
        Sha384,

        /// <summary>
        /// Use SHA-512 to fingerprint the document
        /// </summary>
        Sha512,
    }

    /// <summary>
    /// PST exchange server type.
    /// </summary>
    [DataContract(Namespace = "http://www.evneno.com")]
    public enum ExchangeServerType
    {
        /// <summary>
        /// Exchange Server 2007 RTM.
        /// </summary>
        [EnumMember]
        [EnumDisplay("Exchange2007", true)]
        Server2007,

        /// <summary>
        /// Exchange Server 2007 Service Pack 1.
        /// </summary>
        [EnumMember]
        [EnumDisplay("Exchange2007_SP1", true)]
        Server2007Sp1,

        /// <summary>
        /// Exchange Server 2010.
        /// </summary>
        [EnumMember]
        [EnumDisplay("Exchange2010", true)]
        Server2010,

        /// <summary>
        /// Exchange Server 2013.
        /// </summary>
        [EnumMember]
        [EnumDisplay("Exchange2013", true)]
        Server2013
    }

    /// <summary>
    /// Remote computer item include type.
    /// </summary>
    public enum ItemIncludeType
    {
        /// <summary>
        /// Value for item exclude.
        /// </summary>
        [EnumDisplay("Exclude from Search", true)]
        ExcludeFromSearch = 0,

        /// <summary>
        /// Value for item include.
        /// </summary>
        [EnumDisplay("Include in Search", true)]
        IncludeInSearch = 1
    }

    /// <summary>
    /// Type of data that is copied when a new policy is created by copying an existing one
    /// </summary>
    public enum PolicyCloneDataScope
    {
        /// <summary>All policy data is copied</summary>
        All,

        /// <summary>
        /// All policy data is copied while retaining original time values
        /// We use this when creating policy from template
        /// </summary>
        Template,

        /// <summary>
        /// All the policy data, except endpoint associations, is copied.
        /// </summary>
        SkipAssociations,
    }

    /// <summary>
    /// Policy elements type.
    /// </summary>
    public enum PolicyElementType
    {
        /// <summary>
        /// Client task.
        /// </summary>
        ClientTask = 0,

        /// <summary>
        /// Policy web list.
        /// </summary>
        PolicyList = 1,

        /// <summary>
        /// Policy attachment.
        /// </summary>
        Attachment = 2,
    }

    /// <summary>
    /// Policy list types.
    /// </summary>
    [GenerateTypeScript("PoliciesClassesAuto", "Policies")]
    public enum PolicyListType
    {
        /// <summary>
        /// Ignored Hashes.
        /// </summary>
        IgnoredHashes,

        /// <summary>
        /// Ignored Matches.
        /// </summary>
        IgnoredMatches,

        /// <summary>
        /// Ignored Locations.
        /// </summary>
        IgnoredLocations,

        /// <summary>
        /// Databases.
        /// </summary>
        Databases,

        /// <summary>
        /// Remote Computers.
        /// </summary>
        RemoteComputers,

        /// <summary>
        /// Web Sites.
        /// </summary>
        WebSites,

        /// <summary>
        /// Share Point Sites List.
        /// </summary>
        SharePointSites,

        /// <summary>
        /// Custom Folders List.
        /// </summary>
        CustomFolders,

        /// <summary>
        /// Custom Types List (Non-CCN Settings).
        /// </summary>
        CustomTypes,

        /// <summary>
        /// PST Exchange Servers List.
        /// </summary>
        ExchangeServers,

        /// <summary>
        /// File Hashes List.
        /// </summary>
        FileHashes,

        /// <summary>
        /// Cloud Storage.
        /// </summary>
        CloudStorage,

        /// <summary>
        /// Locations with their actions.
        /// </summary>
        LocationsActions,

        /// <summary>
        /// Matches with their actions.
        /// </summary>
        MatchesActions,

        /// <summary>
        /// Check list.
        /// </summary>
        CheckLocations
    }

    /// <summary>
    /// Remote computer modes.
    /// </summary>
    public enum RemoteComputerMode : int
    {
        /// <summary>
        /// Remote authentication enabled and drives to be searched.
        /// </summary>
        [EnumDisplay("Auth and Search", true)]
        AuthAndSearch = 0,

        /// <summary>
        /// Drives to be searched.
        /// </summary>
        SearchDrives = 1,

        /// <summary>
        /// Remote authentication enabled.
        /// </summary>
        AuthOnly = 2
    }

    /// <summary>
    /// Remote computer types.
    /// </summary>
    public enum RemoteComputerType : int
    {
        /// <summary>
        /// Netbios name type.
        /// </summary>
        [EnumDisplay("NETBIOS Name", true)]
        NetBiosName = 0,

        /// <summary>
        /// An IP address.
        /// </summary>
        IPAddress = 1,

        /// <summary>
        /// An IP address with asterisk.
        /// </summary>
        IPWildcard = 2,

        /// <summary>
        /// An IP address with address and mask.
        /// </summary>
        [EnumDisplay(false)]
        IPMask = 3,

        /// <summary>
        /// An IP range.
        /// </summary>
        IPRange = 4,

        /// <summary>
        /// FQDN.
        /// </summary>
        [EnumDisplay("FQDN", true)]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Fqdn")]
        Fqdn = 5
    }
}

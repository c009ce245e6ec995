using System;
using System.Linq;
using System.Security.AccessControl;
using System.Runtime.Serialization;

namespace EvneNo.Console.Import
{
    /// <summary>
    /// AceFlags values.
    /// </summary>
    [DataContract(Namespace = "http://www.evneno.com/Services")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2217:DoNotMarkEnumsWithFlags", Justification = "This is based on a microsoft enum so values should not be be added / changed")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms", MessageId = "Flags", Justification = "This is based on a microsoft enum so name should not be changed")]
    [Flags]
    public enum AceFlags
    {
        /// <summary>no flags</summary>
        [EnumMember]
        None = 0,

        /// <summary>
        /// An ACE that is inherited by a child object.The inherited ACE can be inherited by further descendent.
        /// objects.
        /// </summary>
        /// <remarks>The equivalent Win32 constant is OBJECT_INHERIT_ACE.</remarks>
        [EnumMember]
        ObjectInheritAce = 1,

        /// <summary>
        /// A non-leaf child object that inherits an ACE from its parent object also inherits the ACE, but.
        /// this flag indicates that the inherited ACE can be inherited by further descendent objects.
        /// </summary>
        /// <remarks>The equivalent Win32 constant is CONTAINER_INHERIT_ACE.</remarks>
        [EnumMember]
        ContainerInheritAce = 2,

        /// <summary>
        /// A flag that modifies the behavior of the OBJECT_INHERIT_ACE and CONTAINER_INHERIT_ACE flags. Normally,.
        /// If you set the OBJECT_INHERIT_ACE and CONTAINER_INHERIT_ACE flags in an ACE, the ACE is inherited by.
        /// all subsequent child objects. If you also specify the NO_PROPAGATE_INHERIT_ACE flag, the system.
        /// clears the OBJECT_INHERIT_ACE and CONTAINER_INHERIT_ACE flags in the inherited ACE.
        /// Therefore, the ACE is inherited by the immediate child objects but is not inherited by subsequent.
        /// generations of objects.
        /// </summary>
        /// <remarks>The equivalent Win32 constant is NO_PROPAGATE_INHERIT_ACE.</remarks>
        [EnumMember]
        NoPropagateInheritAce = 4,

        /// <summary>
        /// Indicates an inherit-only ACE, which does not control access to the object to which it is attached.
        /// If this flag is not specified, the ACE controls access to the object to which it is attached.
        /// </summary>
        /// <remarks>The equivalent Win32 constant is INHERIT_ONLY_ACE.</remarks>
        [EnumMember]
        InheritOnlyAce = 8,

        /// <summary>
        /// Used to indicate that the ACE was inherited. The system sets this bit when it propagates an inherited.
        /// ACE to a child object.
        /// </summary>
        /// <remarks>The equivalent Win32 constant is INHERITED_ACE.</remarks>
        [EnumMember]
        InheritedAce = 0x10,

        /// <summary>
        /// Used with system-audit ACEs in a system ACL (SACL) to generate audit messages for successful access.
        /// attempts. Use this flag except when the object type is a container object and the OBJECT_INHERIT_ACE.
        /// or CONTAINER_INHERIT_ACE is not set.
        /// </summary>
        /// <remarks>The equivalent Win32 constant SUCCESSFUL_ACCESS_ACE_FLAG.</remarks>
        [EnumMember]
        SuccessfulAccess = 0x40,

        /// <summary>
        /// Used with system-audit ACEs in an system ACL (SACL) to generate audit messages for failed access.
        /// attempts. Use this flag except when the object type is a container object and the.
        /// OBJECT_INHERIT_ACE or CONTAINER_INHERIT_ACE is not set.
        /// </summary>
        /// <remarks>The equivalent Win32 constant FAILED_ACCESS_ACE_FLAG.</remarks>
        [EnumMember]
        FailedAccess = 0x80
    }

    /// <summary>
    /// AceRights values. These are defined in the &lt;winnt.h&gt; and .NET header file.
    /// Access types are a combination of these rights.
    /// </summary>
    [DataContract(Namespace = "http://www.evneno.com/Services")]
    [Flags]
    public enum AceRights : long
    {
        /// <summary>No access, since by definition there are no bits set</summary>
        [EnumMember]
        [AclTypes(AclTypes.AllSystems)]
        NoAccess = 0,

        /// <summary>For a file object, the right to read the corresponding file data.</summary>
        [EnumMember]
        [AclTypes(AclTypes.Windows | AclTypes.Nfs4)]
        ReadData = 0x00000001,

        /// <summary>For a file object, the right to write data to the file.</summary>
        [EnumMember]
        [AclTypes(AclTypes.Windows | AclTypes.Nfs4)]
        WriteData = 0x000000002,

        /// <summary>
        /// For a file object, the right to append data to the file. 
        /// (For local files, write operations will not overwrite existing data
        //  if this flag is specified without FILE_WRITE_DATA. For remote files, 
        //  the write operation will not overwrite existing data, 
        //  even if FILE_WRITE_DATA is specified.)
        /// </summary>
        [EnumMember]
        [AclTypes(AclTypes.Windows | AclTypes.Nfs4)]
        AppendData = 0x00000004,

        /// <summary>
        /// For a file object, the right to read extended attributes.
        /// </summary>
        [EnumMember]
        [AclTypes(AclTypes.Windows | AclTypes.Nfs4)]
        ReadExtendedAttributes = 0x00000008,

        /// <summary>
        /// For a file object, the right to write extended attributes.
        /// </summary>
        [EnumMember]
        [AclTypes(AclTypes.Windows | AclTypes.Nfs4)]
        WriteExtendedAttributes = 0x00000010,

        /// <summary>For a native code file, the right to execute the file. </summary>
        [EnumMember]
        [AclTypes(AclTypes.Windows | AclTypes.Nfs4)]
        Execute = 0x00000020,

        /// <summary>
        /// Right to read the information in the object's security descriptor, not including the information in the SACL.
        /// </summary>
        [EnumMember]
        [AclTypes(AclTypes.Nfs4)]
        ReadAcl = 0x00000040,

        /// <summary>
        /// For a file object, the right to read file attributes.
        /// </summary>
        [EnumMember]
        [AclTypes(AclTypes.Windows | AclTypes.Nfs4)]
        ReadAttributes = 0x0000000080,

        /// <summary>
        /// For a file object, the right to write file attributes.
        /// </summary>
        [EnumMember]
        [AclTypes(AclTypes.Windows | AclTypes.Nfs4)]
        WriteAttributes = 0x00000100,

        /// <summary>
        /// Right to delete an object.
        /// </summary>
        [EnumMember]
        [AclTypes(AclTypes.Windows | AclTypes.Nfs4)]
        Delete = 0x00010000,

        /// <summary>
        /// Right to read the information in the object's security descriptor, not including the information in the SACL.
        /// </summary>
        [EnumMember]
        [AclTypes(AclTypes.Windows)]
        ReadControl = 0x00020000,

        /// <summary>
        /// Right to modify the DACL in the object's security descriptor.
        /// </summary>
        [EnumMember]
        [AclTypes(AclTypes.Windows | AclTypes.Nfs4)]
        WriteAcl = 0x00040000,

        /// <summary>
        /// Right to change the owner in the object's security descriptor.
        /// </summary>
        [EnumMember]
        [AclTypes(AclTypes.Windows | AclTypes.Nfs4)]
        TakeOwnership = 0x00080000,

        /// <summary>
        /// emcompassing system that use it: Windows uses the bit as it is used in the native API, Posix and NFS4
        /// eschew the bit altogether
        /// </summary>
        [EnumMember]
        [AclTypes(AclTypes.Windows | AclTypes.Nfs4)]
        Synchronize = 0x00100000,

        /// <summary>
        /// The right to read the security descriptor for the directory object and/or read or execute files within.
        /// This is also a combination of ReadData, ReadExtendedAttributes
        /// and ReadAttributes. When a directory is written with the flags, then any of the pieces, are applied.
        ///	However, when a directory is read, this bit is set if all three are in effect.
        ///	Application code will typically set all three as they are the common case anyway.
        /// </summary>
        [EnumMember]
        [AclTypes(AclTypes.AllSystems)]
        GenericRead = ReadData | ReadExtendedAttributes | ReadAttributes | Synchronize | ReadControl,

        /// <summary>
        /// The right to create a file in the directory. -This is a combination of AppendData, WriteData, WriteAttributes and
        /// WriteExtendedAttributes flags.
        /// However, when a directory is read, this bit is set if all four are in effect.
        /// Application code will typically set all four as they are the common case anyway.
        /// </summary>
        [EnumMember]
        [AclTypes(AclTypes.AllSystems)]
        GenericWrite = WriteData | AppendData | WriteAttributes | WriteExtendedAttributes | Synchronize | ReadControl,

        /// <summary>
        /// The right to traverse (execute) the directory.
        /// This is a combination of ReadAttributes and Execute flags.
        /// </summary>
        [EnumMember]
        [AclTypes(AclTypes.AllSystems)]
        GenericExecute = ReadAttributes | Execute | Synchronize | ReadControl,

        /// <summary>
        /// The right to create or write to files as appropriate,
        /// traverse (execute) the directory,
        /// delete Files as appropriate, set file permissions,
        /// and take ownership (Including the Read permissions semantics)
        /// This is a combination of Delete, ReadControl, ReadAcl, WriteAcl, TakeOwnership,
        /// GenericRead, GenericWrite, GenericExecute flags.
        /// </summary>
        [EnumMember]
        [AclTypes(AclTypes.AllSystems)]
        FullControl = GenericRead | GenericWrite | GenericExecute | Delete | ReadAcl | WriteAcl | TakeOwnership
    }

    /// <summary>
    /// An enumerated set of who can be granted access on the end point. given an Ace Rights plus our own internal types.
    /// It is based on the enumeration used in Microsoft .NET framework 4
    /// </summary>
    [DataContract(Namespace = "http://www.evneno.com/Services")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1717:OnlyFlagsEnumsShouldHavePluralNames", Justification = "It uses Flags attribute.")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1027:MarkEnumsWithFlags")]
    [FlagsOverride(false)]
    public enum AclTypes
    {
        /// <summary>
        /// No rights.
        /// </summary>
        [EnumMember]
        None = 0,

        /// <summary>
        /// Could not obtain the permission information associated with the object.
        /// </summary>
        [EnumMember]
        [EnumDisplay("Could not obtain", true)]
        Error = 1,

        /// <summary>
        /// Native Windows (NTFS).
        /// </summary>
        [EnumMember]
        Windows = 2,

        /// <summary>
        /// Only the user of the file, the group to which the user belongs,
        /// and all other users, plus the permission flags specified for each.
        /// </summary>
        [EnumMember]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Posix")]
        Posix = 4,

        /// <summary>
        /// NFS version 4 access control lists.
        /// </summary>
        [EnumMember]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Nfs")]
        Nfs4 = 8,

        /// <summary>
        /// Used to combine all system values
        /// </summary>
        [EnumMember]
        [EnumDisplay(false)]
        AllSystems = Windows | Posix | Nfs4
    }

    /// <summary>
    /// Specifies the user or group
    /// </summary>
    public enum AclWhoType
    {
        /// <summary>No acl.</summary>
        None,

        /// <summary>A user.</summary>
        User,

        /// <summary>A group.</summary>
        Group
    }

    /// <summary>
    /// Type of AceAccess values.
    /// </summary>
    [DataContract(Namespace = "http://www.evneno.com/Services")]
    public enum AceType
    {
        /// <summary>(System.Security.AccessControl.AceType.AccessAllowed) Specifies access that is allowed.</summary>
        [EnumMember]
        [EnumDisplay("Allow", true)]
        Allowed,

        /// <summary>(System.Security.AccessControl.AceType.AccessDenied) Specifies access that is denied.</summary>
        [EnumMember]
        [EnumDisplay("Deny", true)]
        Denied,

        /// <summary>
        /// (System.Security.AccessControl.AceType.SystemAudit) Specifies that a message be sent to the system log
        /// when the account obtains the specified access.
        /// </summary>
        [EnumMember]
        SystemAudit,

        /// <summary>(System.Security.AccessControl.AceType.SystemAlarm) Specifies that an alarm is sent to the system when the account obtains the specified access.</summary>
        [EnumMember]
        SystemAlarm
    }

    /// <summary>
    /// Where matches are coming from Search or Results
    /// </summary>
    public enum ResultsOrigin
    {
        /// <summary>
        /// When matches are coming from regular search
        /// </summary>
        Search,

        /// <summary>
        /// When matches are coming from saved matches
        /// </summary>
        SavedResults,

        /// <summary>
        /// When matches are coming from live mode
        /// </summary>
        LiveMode,

        /// <summary>
        /// When matches are coming from search analysis
        /// </summary>
        SearchAnalysis,
    }

    /// <summary>
    /// Specifies how data is treated by the uploader so that it can be restored in a form defined by the server
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms", MessageId = "Flags")]
    [DataContract(Namespace = "http://www.evneno.com/Services/Import")]
    [Flags]
    public enum UploadFlags
    {
        /// <summary>
        /// None.
        /// </summary>
        None = 0,

        /// <summary>
        /// Compressed data.
        /// </summary>
        [EnumMember]
        Compressed = 0x1,

        /// <summary>
        /// The configuration encrypted.
        /// </summary>
        [EnumMember]
        ConfigEncrypted = 0x2,
    }

    /// <summary>
    /// State of an active upload file.
    /// </summary>
    [DataContract(Namespace = "http://www.evneno.com/Services/Import")]
    public enum UploadState
    {
        /// <summary>
        /// Uploading in progress.
        /// </summary>
        [EnumMember]
        Uploading,

        /// <summary>
        /// Upload is done.
        /// </summary>
        [EnumMember]
        Uploaded,

        /// <summary>
        /// Processing is done.
        /// </summary>
        [EnumMember]
        Done,

        /// <summary>
        /// Processing failed
        /// </summary>
        [EnumMember]
        Error,

        /// <summary>
        /// Processing postponed
        /// </summary>
        [EnumMember]
        [EnumDisplay("Import Postponed", true)]
        Postponed
    }

    /// <summary>
    /// Specifies what type of information is uploaded to the server
    /// </summary>
    [DataContract(Namespace = "http://www.evneno.com/Services/Import")]
    public enum UploadType
    {
        /// <summary>
        /// Match data results list
        /// </summary>
        [EnumMember]
        [EnumDisplay("Results", true)]
        MatchData,

        /// <summary>
        /// Logs for the actions taken for matches
        /// </summary>
        [EnumMember]
        LogData,

        /// <summary>
        /// Locations and their actions.
        /// </summary>
        [EnumMember]
        LocationsActions, 
        
        /// <summary>
        /// Gather data results.
        /// </summary>
        [EnumMember]
        GatherData,

        /// <summary>
        /// Search analysis results.
        /// </summary>
        [EnumMember]
        SearchAnalysis
    }
}

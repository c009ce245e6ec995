using System;
using System.Runtime.Serialization;
using EvneNo.Console.Data;

namespace EvneNo.Console.Workflow {
    /// <summary>Enum that indicates whether or not the settings for this Notification is existing, changed or new</summary>
    [DataContract(Namespace = "http://www.evneno.com")]
    public enum NotificationEditState {
        /// <summary>New (i.e. was not deserialized)</summary>
        [EnumMember]
        New = 0,
        /// <summary>Existing or cached (was deserialized)</summary>
        [EnumMember]
        Existing = 1,
        /// <summary>Existing with changes</summary>
        [EnumMember]
        Changed = 2,
    }
    /// <summary>Enum that indicates the type of variable to inject into the notification</summary>
    public enum NotificationExtraTextVariable {
        /// <summary>Name of the user that will process this notification</summary>
        RecipientName,
        /// <summary>The name of the rule that triggered this notification</summary>
        RuleName,
        /// <summary>The description of the rule that triggered this notification</summary>
        RuleDescription,
        /// <summary>The name of the classification that triggered this notification</summary>
        ClassificationName,
        /// <summary>The name of the computer</summary>
        EndpointName,
        /// <summary>The DateTime of the search</summary>
        SearchTime,
        /// <summary>A URL to the Find Results, filtered to the specified assignment</summary>
        AssignmentsLink,
        /// <summary>A URL to the Find Results, filtered to the specified classification</summary>
        ClassificationsLink
    }

    /// <summary>Enum that indicates what to always send a notification about</summary>
    [DataContract(Namespace = "http://www.evneno.com")]
    [Flags]
    public enum NotificationToSendAlwaysTypes {
        /// <summary>Nothing</summary>
        [EnumMember]
        None = 0,
        /// <summary>Changes to classifications</summary>
        [EnumMember]
        Classification = 1 << 0, // 1
        /// <summary>Any changes to assignments</summary>
        [EnumMember]
        Assignment = 1 << 1, // 2
        /// <summary>Import of search results</summary>
        [EnumMember]
        ResultsImport = 1 << 2 // 4
    }
    /// <summary>Enum describing the type of notification</summary>
    [DataContract(Namespace = "http://www.evneno.com")]
    public enum NotificationType {
        /// <summary>Email Notification</summary>
        [EnumMember]
        Email,
        /// <summary>SNMP Trap Notification</summary>
        [EnumMember]
        SnmpTrapV2
    }

    /// <summary>Shape used on the overlays on the classification icons</summary>
    [GenerateTypeScript("ApplicationSettingsEnumsAuto", @"Admin\ApplicationSettings")]
    [DataContract(Namespace = "http://www.evneno.com")]
    public enum OverlayShapeType {
        /// <summary>Circle shape</summary>
        [EnumMember]
        Circle,
        /// <summary>Square shape</summary>
        [EnumMember]
        Square
    }
}

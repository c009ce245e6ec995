using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Web;
using EvneNo.Console.Data;

namespace EvneNo.Console.Workflow
{
    /// <summary>Type of filters</summary>
    public enum WorkflowFilterType
    {
        /// <summary>History</summary>
        History,
        /// <summary>Match</summary>
        Match,
        /// <summary>Location</summary>
        Location,
        /// <summary>Search</summary>
        Search,
        /// <summary>Include the total counts</summary>
        Total
    }

    /// <summary>Types of sorts for tree nodes</summary>
    [System.Runtime.Serialization.DataContract(Namespace = "http://www.evneno.com")]
    public enum WorkflowNodesSortType
    {
        /// <summary>User's manual sort order</summary>
        [System.Runtime.Serialization.EnumMember]
        Custom,
        /// <summary>Sort by Classification Name</summary>
        [System.Runtime.Serialization.EnumMember]
        ClassificationName,
        /// <summary>Sort by Rule Name</summary>
        [System.Runtime.Serialization.EnumMember]
        RuleName
    }

    /// <summary>Type of matching to use when matching criteria</summary>
    [System.Runtime.Serialization.DataContract(Namespace = "http://www.evneno.com")]
    public enum WorkflowRuleConditionsBehavior
    {
        /// <summary>Match against a single result object with all of the combinations of criteria</summary>
        [System.Runtime.Serialization.EnumMember]
        [EnumDisplay("A single result matches all of the conditions", true)]
        All,
        /// <summary>Match each criteria against different results</summary>
        [System.Runtime.Serialization.EnumMember]
        [EnumDisplay("A group of results match all of the conditions", true)]
        Separately
    }

    /// <summary>Type of filter for identifying a result</summary>
    public enum WorkflowRuleFilterId
    {
        /// <summary>Quantity</summary>
        [WorkflowFilterDescriptor(WorkflowFilterType.History)]
        Quantity,
        /// <summary>Last Action</summary>
        [WorkflowFilterDescriptor(WorkflowFilterType.History)]
        Action,
        /// <summary>Data Type</summary>
        [WorkflowFilterDescriptor(WorkflowFilterType.Match)]
        DataType,
        /// <summary>Owner</summary>
        [WorkflowFilterDescriptor(WorkflowFilterType.Location)]
        Owner,
        /// <summary>Location</summary>
        [WorkflowFilterDescriptor(WorkflowFilterType.Location)]
        Location,
        /// <summary>Location Type</summary>
        [WorkflowFilterDescriptor(WorkflowFilterType.Location)]
        LocationType,
        /// <summary>Internal Location Type</summary>
        [WorkflowFilterDescriptor(WorkflowFilterType.Location)]
        InternalLocationType,
        /// <summary>Create Date</summary>
        [WorkflowFilterDescriptor(WorkflowFilterType.Location)]
        CreateDate,
        /// <summary>Modified Date</summary>
        [WorkflowFilterDescriptor(WorkflowFilterType.Location)]
        ModifyDate,
        /// <summary>Accessed Date</summary>
        [WorkflowFilterDescriptor(WorkflowFilterType.Location)]
        AccessDate,
        /// <summary>ACL ACE Type</summary>
        [WorkflowFilterDescriptor(WorkflowFilterType.Location)]
        AclAceType,
        /// <summary>ACL ACE Rights</summary>
        [WorkflowFilterDescriptor(WorkflowFilterType.Location)]
        AclAceRights,
        /// <summary>ACL ACE Who</summary>
        [WorkflowFilterDescriptor(WorkflowFilterType.Location)]
        AclAceWho,
        /// <summary>Source IP within a range</summary>
        [WorkflowFilterDescriptor(WorkflowFilterType.Location)]
        SourceEndpointIPRange,
        /// <summary>Target IP within a range</summary>
        [WorkflowFilterDescriptor(WorkflowFilterType.Location)]
        TargetEndpointIPRange,
        /// <summary>Tag(s) assigned to the Source Endpoint</summary>
        [WorkflowFilterDescriptor(WorkflowFilterType.Location)]
        SourceEndpointTags,
        /// <summary>Tag(s) assigned to the Target Endpoint</summary>
        [WorkflowFilterDescriptor(WorkflowFilterType.Location)]
        TargetEndpointTags,
        /// <summary>Search Users</summary>
        [WorkflowFilterDescriptor(WorkflowFilterType.Search)]
        SearchUsers,
        /// <summary>Search User DisplayName</summary>
        [WorkflowFilterDescriptor(WorkflowFilterType.Search)]
        SearchUserName,
        /// <summary>Search Tasks</summary>
        [WorkflowFilterDescriptor(WorkflowFilterType.Search)]
        Tasks,
        /// <summary>Search Task Name</summary>
        [WorkflowFilterDescriptor(WorkflowFilterType.Search)]
        TaskName,
        /// <summary>Include the total number of results</summary>
        [WorkflowFilterDescriptor(WorkflowFilterType.Total)]
        AnyFindTotalCount,
        /// <summary>Include the total number of matches for the result</summary>
        [WorkflowFilterDescriptor(WorkflowFilterType.Total)]
        TotalMatches,
        /// <summary>Include the total number of UNIQUE matches for the result</summary>
        [WorkflowFilterDescriptor(WorkflowFilterType.Total)]
        TotalUniqueMatches,
        /// <summary>Include the total number unique data types in the result</summary>
        [WorkflowFilterDescriptor(WorkflowFilterType.Total)]
        TotalDataTypes
    }

    /// <summary>Type of event that creates notifications</summary>
    [System.Runtime.Serialization.DataContract(Namespace = "http://www.evneno.com")]
    public enum WorkflowRuleNotificationEventType
    {
        /// <summary>Classification Change</summary>
        [System.Runtime.Serialization.EnumMember]
        [EnumDisplay("Classification Change", true)]
        Classification,
        /// <summary>Assignments created</summary>
        [System.Runtime.Serialization.EnumMember]
        Assignment,
        /// <summary>Search Results were imported into the Console</summary>
        [System.Runtime.Serialization.EnumMember]
        ResultsImport,
    }

    /// <summary>The scope the rule will work on (i.e. all, location or search)</summary>
    [System.Runtime.Serialization.DataContract(Namespace = "http://www.evneno.com")]
    public enum WorkflowRuleScope
    {
        /// <summary>Apply to the entire search at once including all locations within the search</summary>
        [System.Runtime.Serialization.EnumMember]
        [EnumDisplay("Location: Apply actions and assignments to each location that meets this rule.  Send a notification that includes all locations that meet this rule.", true)]
        Location,
        /// <summary>Apply to an individual location within the search</summary>
        [System.Runtime.Serialization.EnumMember]
        [EnumDisplay("Search: Apply actions and assignments to all of the locations from a search that meets this rule.  Send a notification that includes all locations from a search that meets this rule.", true)]
        Search,
    }

    /// <summary>Workflow status for an assignment</summary>
    [System.Runtime.Serialization.DataContract(Namespace = "http://www.evneno.com")]
    public enum WorkflowStatus
    {
        /// <summary>Assignment has not been assigned</summary>
        [System.Runtime.Serialization.EnumMember]
        Unassigned,
        /// <summary>An member of staff has been assigned but no action has been taken</summary>
        [System.Runtime.Serialization.EnumMember]
        Assigned,
        /// <summary>The assignment is in progress</summary>
        [System.Runtime.Serialization.EnumMember]
        InProgress,
        /// <summary>The user has requested to ignore the finding</summary>
        [System.Runtime.Serialization.EnumMember]
        PendingIgnore,
        /// <summary>The user has requested to quarantine the finding</summary>
        [System.Runtime.Serialization.EnumMember]
        PendingQuarantine,
        /// <summary>The user has requested to shred the finding</summary>
        [System.Runtime.Serialization.EnumMember]
        PendingShred,
        /// <summary>THe Assignment has been resolved</summary>
        [System.Runtime.Serialization.EnumMember]
        Resolved
    }
}

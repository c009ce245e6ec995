/*
 * Bit flags naming whom a workflow result can be tied to; each EnumDisplay gives both a label and
 * a description. IRecipientsProvider.GetRecipients accepts a combination, e.g. FileOwner |
 * Assignee = 0x12. As a data contract, a combined value is written as its member names separated
 * by spaces.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace EvneNo.Console.Workflow
{
    [SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms", MessageId = "Flags"), DataContract(Namespace = "http://www.evneno.com"), Flags]
    public enum AssignmentFlags
    {
        [EnumMember]
        None = 0x00,
        [EnumMember, EnumDisplay("Search User:", "The user account context under which the search was executed.")]
        SearchUser = 0x01,
        [EnumMember, EnumDisplay("File Owner:", "The file system owner for locations that are files.")]
        FileOwner = 0x02,
        /// <summary>
        /// This member is named Endpoint, although its label reads 'Endpoint Owner'.
        /// </summary>
        [EnumMember, EnumDisplay("Endpoint Owner:", "The user associated with the endpoint as defined in Active Directory or manually specified in the Endpoint details.")]
        Endpoint = 0x04,
        [EnumMember, EnumDisplay("Endpoint Owner Manager:", "The manager (as defined in the CAT) of the user associated with the endpoint as defined in Active Directory or manually specified in the Endpoint details.")]
        EndpointOwnerManager = 0x08,
        [EnumMember, EnumDisplay("Assignee:", "The console user(s) to which the results are assigned by the Workflow rule.")]
        Assignee = 0x10
    }
}

/*
 * A data-contract enum: Block = 0, then Allow and AskUser, serialised by name.
 */
using System.Runtime.Serialization;

namespace EvneNo.Console.Workflow
{
    [DataContract(Namespace = "http://www.evneno.com")]
    public enum AttachmentAction
    {
        [EnumMember]
        Block = 0,
        [EnumMember]
        Allow,
        [EnumMember]
        AskUser
    }
}

/*
 * A data-contract enum with Action = 0, LastAction = 1 and AppliedAction = 2, serialised by member
 * name.
 */
using System.Runtime.Serialization;

namespace EvneNo.Console.ServiceTasks
{
    [DataContract(Namespace = "http://www.evneno.com")]
    public enum ActionFilterBehavior
    {
        [EnumMember]
        Action = 0,
        [EnumMember]
        LastAction,
        [EnumMember]
        AppliedAction
    }
}

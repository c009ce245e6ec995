/*
 * A data-contract enum that tells a User (fixed at 0) from a Role (1). Both members serialise by
 * name.
 */
using System.Runtime.Serialization;

namespace EvneNo.Console.Security
{
    [DataContract(Namespace = "http://www.evneno.com")]
    public enum SecurityAssociationType
    {
        [EnumMember]
        User = 0,
        [EnumMember]
        Role
    }
}

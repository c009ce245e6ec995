/*
 * Data-contract error codes in the management contract namespace, from Generic = 0 to Cancel = 3,
 * serialised by member name.
 */
using System.Runtime.Serialization;

namespace EvneNo.Console.Services.Management
{
    [DataContract(Namespace = "http://www.evneno.com/Services/Management")]
    public enum ErrorCode
    {
        [EnumMember]
        Generic = 0,
        [EnumMember]
        IdNotFound,
        [EnumMember]
        Retry,
        [EnumMember]
        Cancel
    }
}

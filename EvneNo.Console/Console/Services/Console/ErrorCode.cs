/*
 * Data-contract error codes starting at Generic = 0. They use an empty contract namespace, unlike
 * the Management ErrorCode of the same name.
 */
using System.Runtime.Serialization;

namespace EvneNo.Console.Services.Console
{
    [DataContract(Namespace = "")]
    public enum ErrorCode
    {
        [EnumMember]
        Generic = 0,
        [EnumMember]
        NotAuthenticated,
        [EnumMember]
        NotAuthorized,
        [EnumMember]
        Information,
        [EnumMember]
        Canceled
    }
}

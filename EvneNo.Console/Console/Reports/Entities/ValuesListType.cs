using System.Runtime.Serialization;

namespace EvneNo.Console.Reports.Entities
{
    /// <summary>
    /// Specifies type of values list.
    /// </summary>
    [DataContract(Namespace = "http://www.evneno.com")]
    public enum ValuesListType
    {
        /// <summary>
        /// Data that can be mapped directly to entity filter value.
        /// </summary>
        [EnumMember]
        Data,

        /// <summary>
        /// Data used for paged list.
        /// </summary>
        [EnumMember]
        PagedData,

        /// <summary>
        /// Enum values.
        /// </summary>
        [EnumMember]
        Enum,

        /// <summary>
        /// Code values.
        /// </summary>
        [EnumMember]
        Code,

        Db = Data,
    }
}

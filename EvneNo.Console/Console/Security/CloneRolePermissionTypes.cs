using System;
using System.Runtime.Serialization;

namespace EvneNo.Console.Security
{
    /// <summary>
    /// Permission types of Clone Role.
    /// </summary>
    [Flags]
    [DataContract(Namespace = "http://www.evneno.com")]
    public enum CloneRolePermissionTypes
    {
        /// <summary>
        /// No type.
        /// </summary>
        [EnumMember]
        None = 0,

        /// <summary>
        /// General parameters only.
        /// </summary>
        [EnumMember]
        General = 0x01,

        /// <summary>
        /// Tags only.
        /// </summary>
        [EnumMember]
        Tags = 0x02
    }
}

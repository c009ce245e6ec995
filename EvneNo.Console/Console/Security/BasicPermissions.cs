using System;
using System.Runtime.Serialization;

namespace EvneNo.Console.Security
{
    /// <summary>Level of permissions to a specific endpoint.</summary>
    [Flags]
    [DataContract(Namespace = "http://www.evneno.com")]
    [GenerateTypeScript("SecurityClassesAuto", "~\\Core")]
    public enum BasicPermissions
    {
        /// <summary>No access at all.</summary>
        [EnumMember]
        None = 0,

        /// <summary>Can only view.</summary>
        [EnumMember]
        View = 1,

        /// <summary>Can edit.</summary>
        [EnumMember]
        Edit = 2,

        /// <summary>Can do all.</summary>
        [EnumMember]
        All = 3
    }
}

/*
 * Bit flags for tag editing rights: Modify is 1, AddRemoveTags is 2 and AddRemoveEndpoints is 4.
 * All is 7, the OR of those three. A mix such as Modify | AddRemoveEndpoints is 5, and
 * HasFlag(All) is true only when all three bits are set.
 */
using System;
using System.Runtime.Serialization;

namespace EvneNo.Console.Security
{
    [GenerateTypeScript("EndpointsClassesAuto", "Endpoints")]
    [Flags, DataContract(Namespace = "http://www.evneno.com")]
    public enum TagEditPermissions
    {
        [EnumMember]
        None = 0,
        [EnumMember]
        Modify = 1,
        [EnumMember, EnumDisplay("Add/Remove Tags")]
        AddRemoveTags = 2,
        [EnumMember, EnumDisplay("Add/Remove Endpoints")]
        AddRemoveEndpoints = 4,
        [EnumMember, EnumDisplay("Full")]
        All = 7
    }
}

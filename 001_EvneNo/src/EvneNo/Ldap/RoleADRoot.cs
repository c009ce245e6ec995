using System.Runtime.Serialization;
using EvneNo.Ldap;

namespace EvneNo.Console.Security
{
    /// <summary>A directory root a role takes its users from: the forest it lies in.</summary>
    [DataContract(Namespace = "http://www.evneno.com")]
    public class RoleADRoot
    {
        [DataMember]
        public Forest Forest { get; set; }
    }
}

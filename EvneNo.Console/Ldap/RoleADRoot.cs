using System.Runtime.Serialization;
using EvneNo.Ldap;

namespace EvneNo.Console.Security
{
    /// <summary>A directory root a role takes its users from: the forest it lies in and the path (relative DN) under it.</summary>
    [DataContract(Namespace = "http://www.evneno.com")]
    public class RoleADRoot
    {
        [DataMember]
        public Forest Forest { get; set; }

        [DataMember]
        public string Path { get; set; }
    }
}

namespace EvneNo.Security
{
    /// <summary>A directory group whose members a role takes in.</summary>
    [DataContract(Namespace = "http://www.evneno.com")]
    public class RoleADGroup
    {
        [DataMember]
        public System.Guid Id { get; set; }

        [DataMember]
        public string Name { get; set; }
    }
}

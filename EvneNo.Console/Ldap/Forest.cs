using System;
using System.Runtime.Serialization;

namespace EvneNo.Ldap
{
    /// <summary>
    /// An Active Directory forest the console signs users in from and reads groups of, kept in the
    /// AD settings. Enabled forests are offered to roles; Active ones are searched.
    /// </summary>
    [DataContract(Namespace = "http://www.evneno.com")]
    public class Forest
    {
        [DataMember]
        public string Name { get; set; }

        /// <summary>The domain controller (host or host:port).</summary>
        [DataMember]
        public string Server { get; set; }

        [DataMember]
        public bool IsEnabled { get; set; }

        [DataMember]
        public bool Active { get; set; }

        /// <summary>The attributes of a computer entry that hold its e-mail and its owner (a user's distinguished name).</summary>
        [DataMember]
        public string ComputerEmailAttr { get; set; }

        [DataMember]
        public string ComputerOwnerAttribute { get; set; }

        /// <summary>Where a tag path without its own distinguished name starts.</summary>
        [DataMember]
        public string ComputersRdn { get; set; }

        public bool IsValid => !Name.IsNullOrWhiteSpace() && !Server.IsNullOrWhiteSpace();

        public bool AreServersEqual(Forest other) => other != null && StringUtility.EqualsIgnoreCase(Server?.Trim(), other.Server?.Trim());
    }
}

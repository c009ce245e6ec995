using System;
using System.Collections.Generic;

namespace EvneNo.Ldap
{
    /// <summary>A user entry of a directory.</summary>
    public class DirectoryUser
    {
        /// <summary>The entry's objectGUID.</summary>
        public Guid Id { get; set; }

        /// <summary>The account name (sAMAccountName).</summary>
        public string Name { get; set; }

        public string DisplayName { get; set; }

        public string Email { get; set; }

        public string DistinguishedName { get; set; }
    }

    /// <summary>An entry of a directory that holds others or is a computer: its kind and attributes.</summary>
    public class DirectoryObject
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string DistinguishedName { get; set; }

        public LdapObjectTypes Type { get; set; }

        public Dictionary<string, object> Properties { get; } = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The full path (scheme, server, distinguished name) it was found under.</summary>
        public string Path { get; set; }
    }

    /// <summary>
    /// The calls the console makes on the directory server of a forest (by its server name). The
    /// host registers the directory client in the Unity container.
    /// </summary>
    public interface IDirectory
    {
        /// <summary>The users whose account name is the name.</summary>
        IEnumerable<DirectoryUser> FindUsers(string server, string accountName);

        /// <summary>The user of the objectGUID, or null.</summary>
        DirectoryUser FindUser(string server, Guid id);

        /// <summary>Whether the server accepts the entry's password (a simple bind).</summary>
        bool Bind(string server, string distinguishedName, string password);

        /// <summary>The DNS domain name of the forest's root domain.</summary>
        string GetDomainName(string server);

        /// <summary>The entries right below the distinguished name.</summary>
        IEnumerable<DirectoryObject> FindChildren(string server, string distinguishedName);
    }
}

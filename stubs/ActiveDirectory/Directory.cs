// Stands in for the Active Directory servers the console signs users in from: an in-process
// directory of one forest (its server name and domain), holding user entries with their
// passwords, and entries (computers, containers, groups) under distinguished names, that answers the directory calls of EvneNo.Ldap.IDirectory.
using System;
using System.Collections.Generic;
using System.Linq;
using EvneNo.Ldap;

namespace ActiveDirectory
{
    public class Directory : IDirectory
    {
        readonly string server;
        readonly string domain;
        readonly List<Tuple<DirectoryUser, string>> users = new List<Tuple<DirectoryUser, string>>();
        readonly List<DirectoryObject> objects = new List<DirectoryObject>();

        public Directory(string server, string domain)
        {
            this.server = server;
            this.domain = domain;
        }

        /// <summary>Adds a user entry (a new objectGUID) with its password.</summary>
        public DirectoryUser AddUser(string accountName, string distinguishedName, string password, string displayName = null, string email = null)
        {
            var user = new DirectoryUser { Id = Guid.NewGuid(), Name = accountName, DistinguishedName = distinguishedName, DisplayName = displayName, Email = email };
            users.Add(Tuple.Create(user, password));
            return user;
        }

        /// <summary>Adds an entry (a new objectGUID) below the parent's distinguished name.</summary>
        public DirectoryObject AddObject(string parent, string name, LdapObjectTypes type, params Tuple<string, object>[] properties)
        {
            var entry = new DirectoryObject { Id = Guid.NewGuid(), Name = name, Type = type, DistinguishedName = (type == LdapObjectTypes.OrganizationalUnit ? "OU=" : "CN=") + name + "," + parent };
            foreach (var p in properties)
                entry.Properties[p.Item1] = p.Item2;
            objects.Add(entry);
            return entry;
        }

        public IEnumerable<DirectoryObject> FindChildren(string host, string distinguishedName) =>
            Entries(host) == users ? objects.Where(o => string.Equals(o.DistinguishedName.Substring(o.DistinguishedName.IndexOf(',') + 1), distinguishedName, StringComparison.OrdinalIgnoreCase)).ToList() : new List<DirectoryObject>();

        IEnumerable<Tuple<DirectoryUser, string>> Entries(string host) =>
            string.Equals(host, server, StringComparison.OrdinalIgnoreCase) ? users : Enumerable.Empty<Tuple<DirectoryUser, string>>();

        public IEnumerable<DirectoryUser> FindUsers(string host, string accountName) =>
            Entries(host).Select(e => e.Item1).Where(u => accountName == null || string.Equals(u.Name, accountName, StringComparison.OrdinalIgnoreCase)).ToList();

        public DirectoryUser FindUser(string host, Guid id) => Entries(host).Select(e => e.Item1).FirstOrDefault(u => u.Id == id);

        public bool Bind(string host, string distinguishedName, string password) =>
            Entries(host).Any(e => string.Equals(e.Item1.DistinguishedName, distinguishedName, StringComparison.OrdinalIgnoreCase) && e.Item2 == password);

        public string GetDomainName(string host) => Entries(host) == users ? domain : null;
    }
}

using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;

namespace EvneNo.Ldap
{
    /// <summary>The kinds of directory entry that tags are read from.</summary>
    [Flags]
    public enum LdapObjectTypes
    {
        Computer = 1,
        Container = 2,
        DomainDns = 4,
        Group = 8,
        OrganizationalUnit = 16,
    }

    /// <summary>An entry found in a directory; one with no Result stands for the root searched.</summary>
    public class LdapObject
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Path { get; set; }

        public DirectoryObject Result { get; set; }
    }

    public static class PropertyManager
    {
        /// <summary>The attribute's value of the entry, or null.</summary>
        public static object GetPropertyValue(DirectoryObject entry, string name, bool all) =>
            entry != null && entry.Properties.TryGetValue(name, out var value) ? value : null;
    }

    /// <summary>Reads the entries below an entry of a forest's directory.</summary>
    public class LdapEnumerator
    {
        readonly ForestInfo forest;

        public LdapEnumerator(ForestInfo forest, bool useCache)
        {
            this.forest = forest;
        }

        public IEnumerable<LdapObject> EnumerateEntries(DirectoryEntry entry, LdapObjectTypes types, SearchScope scope, string filter, IEventLogger log)
        {
            var server = LdapHelper.GetServer(entry.Path) ?? forest.Forest.Server.Trim();
            var parents = new Queue<string>(new[] { LdapHelper.TrimHost(entry.Path) });
            while (parents.Count > 0)
            {
                foreach (var child in LdapHelper.Directory.FindChildren(server, parents.Dequeue()).ToList())
                {
                    child.Path = LdapHelper.CreatePath(server, child.DistinguishedName);
                    if (scope == SearchScope.Subtree)
                        parents.Enqueue(child.DistinguishedName);
                    if ((child.Type & types) != 0)
                        yield return new LdapObject { Id = child.Id, Name = child.Name, Path = child.Path, Result = child };
                }
            }
        }
    }

    /// <summary>Keeps the directory entries it opens, and closes them when removed or disposed.</summary>
    public sealed class LdapEntriesCreator : IDisposable
    {
        readonly List<DirectoryEntry> entries = new List<DirectoryEntry>();

        public DirectoryEntry NewEntry(DirectoryObject result)
        {
            var entry = new DirectoryEntry(result.Path);
            entries.Add(entry);
            return entry;
        }

        public void Remove(DirectoryEntry entry)
        {
            if (entries.Remove(entry))
                entry.Dispose();
        }

        public void Dispose()
        {
            entries.ForEach(e => e.Dispose());
            entries.Clear();
        }
    }
}

using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;

namespace EvneNo.Ldap
{
    /// <summary>The kinds of directory entry that tags are read from, named as their object classes.</summary>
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

        public SearchResult Result { get; set; }
    }

    public static class PropertyManager
    {
        /// <summary>The attribute's value of the entry (all its values with <paramref name="all"/>), or null.</summary>
        public static object GetPropertyValue(SearchResult entry, string name, bool all)
        {
            if (entry == null || name.IsNullOrEmpty() || !entry.Properties.Contains(name) || entry.Properties[name].Count == 0)
                return null;
            return all ? entry.Properties[name].Cast<object>().ToArray() : entry.Properties[name][0];
        }
    }

    /// <summary>Reads the entries below an entry of a forest's directory.</summary>
    public class LdapEnumerator
    {
        readonly ForestInfo forest;

        public LdapEnumerator(ForestInfo forest, bool useCache)
        {
            this.forest = forest;
        }

        /// <summary>The entries of the kinds (object classes) under the entry that match the filter, if one is given.</summary>
        public IEnumerable<LdapObject> EnumerateEntries(DirectoryEntry entry, LdapObjectTypes types, SearchScope scope, string filter, IEventLogger log)
        {
            var server = LdapHelper.GetServer(entry.Path) ?? forest.Forest.Server.Trim();
            var classes = string.Concat(Enum.GetValues(typeof(LdapObjectTypes)).Cast<LdapObjectTypes>().Where(t => (types & t) != 0).Select(t => "(objectClass=" + t + ")"));
            using (var searcher = new DirectorySearcher(entry, "(&(|" + classes + ")" + filter + ")") { SearchScope = scope })
            using (var results = searcher.FindAll())
            {
                foreach (SearchResult result in results)
                {
                    var distinguishedName = LdapHelper.TrimHost(result.Path);
                    yield return new LdapObject
                    {
                        Id = LdapHelper.ReadGuid(server, distinguishedName),
                        Name = LdapHelper.GetName(distinguishedName),
                        Path = LdapHelper.CreatePath(server, distinguishedName),
                        Result = result,
                    };
                }
            }
        }
    }

    /// <summary>Keeps the directory entries it opens, and closes them when removed or disposed.</summary>
    public sealed class LdapEntriesCreator : IDisposable
    {
        readonly List<DirectoryEntry> entries = new List<DirectoryEntry>();

        public DirectoryEntry NewEntry(SearchResult result)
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

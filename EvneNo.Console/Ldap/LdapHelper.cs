extern alias Novell;
using System;
using System.Collections.Concurrent;
using System.DirectoryServices;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using EvneNo.Config;
using Novell::Novell.Directory.Ldap;

namespace EvneNo.Ldap
{
    public enum PathRootType
    {
        None,
        /// <summary>A distinguished name under the forest's root, without a server.</summary>
        Relative,
        /// <summary>A full path: LDAP://server/DN.</summary>
        Absolute,
    }

    /// <summary>A path (or a group) under a forest that users are taken from.</summary>
    public class UserPathInfo
    {
        public string Name { get; set; }

        public string Path { get; set; }

        public bool IsGroup { get; set; }

        public Guid GroupId { get; set; }
    }

    /// <summary>A forest with the paths its users are taken from; none means all its users.</summary>
    public class ForestUserPaths
    {
        public Forest Forest { get; set; }

        public List<UserPathInfo> SplitPaths { get; } = new List<UserPathInfo>();
    }

    public class DirectoryInformation
    {
        public string DomainName { get; set; }

        /// <summary>The distinguished name of the domain (DC=corp,DC=test for corp.test).</summary>
        public string DistinguishedName { get; set; }

        public string Server { get; set; }

        /// <summary>The entry of the distinguished name, or of <paramref name="rdn"/> when none is given.</summary>
        public DirectoryEntry CreateEntry(string path, string rdn) => CreateEntryRaw(string.IsNullOrEmpty(path) ? rdn : path);

        public DirectoryEntry CreateEntryRaw(string path) => new DirectoryEntry(LdapHelper.CreatePath(Server, path));
    }

    /// <summary>A forest and what its directory tells of it.</summary>
    public class ForestInfo
    {
        public ForestInfo(Forest forest)
        {
            Forest = forest;
        }

        public Forest Forest { get; }

        public DirectoryInformation DirectoryInfo { get; private set; }

        /// <summary>Whether the forest is configured and its directory answers.</summary>
        public bool IsValid => CheckIfValid();

        public bool CheckIfValid()
        {
            if (DirectoryInfo == null && Forest.IsValid)
            {
                DirectoryInfo = LdapHelper.GetDirectoryInformation(Forest.Server.Trim());
            }
            return DirectoryInfo != null;
        }

        /// <summary>The directory id of the entry whose distinguished name the entry's attribute holds.</summary>
        public Guid? ResolveOwner(SearchResult entry, string attribute)
        {
            var owner = PropertyManager.GetPropertyValue(entry, attribute, false) as string;
            if (owner.IsNullOrEmpty())
                return null;
            return LdapHelper.ReadGuid(Forest.Server.Trim(), owner);
        }
    }

    public class ForestInfoCollection : List<ForestInfo>
    {
        public ForestInfoCollection(IEnumerable<ForestInfo> items) : base(items)
        {
        }

        /// <summary>The forest a tag path (forest name, distinguished name or &lt;GUID=...&gt;) belongs to.</summary>
        public ForestInfo FindForPath(NameStringValuePair serverAndPath, out bool isGuidPath)
        {
            isGuidPath = serverAndPath.Value != null && serverAndPath.Value.StartsWith("<GUID=", StringComparison.OrdinalIgnoreCase);
            return this.FirstOrDefault(f => StringUtility.EqualsIgnoreCase(f.Forest.Name, serverAndPath.Name));
        }

        public List<ForestUserPaths> GetPreparedUserPaths() => this.Select(f => new ForestUserPaths { Forest = f.Forest }).ToList();
    }

    public static class ForestExtensions
    {
        public static ForestInfo CreateForestInfo(this Forest forest) => new ForestInfo(forest);
    }

    public static class LdapHelper
    {
        const string Scheme = "LDAP://";

        static readonly ConcurrentDictionary<string, DirectoryInformation> directories = new ConcurrentDictionary<string, DirectoryInformation>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Forgets what the directory servers told of their domains.</summary>
        public static void DisposeDirectoryInformation(bool dispose)
        {
            if (dispose)
            {
                directories.Clear();
            }
        }

        /// <summary>
        /// The domain the directory server serves, from its root DSE's defaultNamingContext; null
        /// when it names none or the server does not answer. Kept per server once read.
        /// </summary>
        public static DirectoryInformation GetDirectoryInformation(string server)
        {
            if (directories.TryGetValue(server, out var info))
            {
                return info;
            }
            string domain;
            try
            {
                // The root DSE is the entry of the empty distinguished name: Mono's DirectoryEntry
                // takes no "RootDSE" in a path.
                using (var root = new DirectoryEntry(CreatePath(server, string.Empty)))
                {
                    domain = root.Properties["defaultNamingContext"].Value as string;
                }
            }
            catch (LdapException)
            {
                return null;
            }
            if (domain.IsNullOrEmpty())
            {
                return null;
            }
            info = new DirectoryInformation
            {
                DistinguishedName = domain,
                DomainName = string.Join(".", domain.Split(',').Select(p => p.Trim()).Where(p => p.StartsWith("DC=", StringComparison.OrdinalIgnoreCase)).Select(p => p.Substring(3))),
                Server = server,
            };
            return directories.GetOrAdd(server, info);
        }

        /// <summary>
        /// The objectGUID of the entry. Mono's System.DirectoryServices hands binary attribute
        /// values over as text, so this one read goes through Novell.Directory.Ldap.
        /// </summary>
        public static Guid ReadGuid(string server, string distinguishedName)
        {
            var colon = server.LastIndexOf(':');
            var connection = new LdapConnection();
            try
            {
                connection.Connect(colon < 0 ? server : server.Substring(0, colon), colon < 0 ? LdapConnection.DEFAULT_PORT : int.Parse(server.Substring(colon + 1)));
                var value = connection.Read(distinguishedName, new[] { "objectGUID" }).getAttribute("objectGUID").ByteValue;
                return new Guid((byte[])(Array)value);
            }
            finally
            {
                connection.Disconnect();
            }
        }

        /// <summary>The value written into a search filter: the filter's own characters escaped.</summary>
        public static string EscapeFilterValue(string value) => Regex.Replace(value, @"[\\*()\0]", m => "\\" + ((int)m.Value[0]).ToString("x2"));

        /// <summary>A binary value (an objectGUID's bytes) written into a search filter.</summary>
        public static string EscapeFilterValue(byte[] value) => string.Concat(value.Select(b => "\\" + b.ToString("x2")));

        /// <summary>The value of the distinguished name's first part: CN=ws-1,OU=Staff,DC=corp,DC=test gives ws-1.</summary>
        public static string GetName(string distinguishedName)
        {
            var end = 0;
            while (end < distinguishedName.Length && distinguishedName[end] != ',')
            {
                end += distinguishedName[end] == '\\' ? 2 : 1;
            }
            var rdn = distinguishedName.Substring(0, Math.Min(end, distinguishedName.Length));
            return Regex.Replace(rdn.Substring(rdn.IndexOf('=') + 1), @"\\(.)", "$1");
        }

        /// <summary>The active forests of the AD settings.</summary>
        public static ForestInfoCollection GetCurrentForestsInfo() =>
            new ForestInfoCollection((ConfigHelper.GetActiveDirectoryConfiguration()?.Forests ?? Enumerable.Empty<Forest>())
                .Where(f => f.Active && f.IsValid).Select(f => f.CreateForestInfo()));

        /// <summary>Runs the action over the active forests.</summary>
        public static void ExecuteInContext(Action<ForestInfoCollection> action) => action(GetCurrentForestsInfo());

        public static void ProcessDirectoryServicesException(DirectoryServicesCOMException exception, string path) =>
            throw new InformationException($"The directory path {path} could not be read: {exception.Message}", exception);

        public static string CreatePath(string server, string distinguishedName) => Scheme + server + "/" + distinguishedName;

        /// <summary>The server of a full path; null for other paths.</summary>
        public static string GetServer(string path)
        {
            if (GetPathRootType(path) != PathRootType.Absolute)
            {
                return null;
            }
            var rest = path.Substring(Scheme.Length);
            var slash = rest.IndexOf('/');
            return slash < 0 ? rest : rest.Substring(0, slash);
        }

        /// <summary>The distinguished name of a path, without scheme and server.</summary>
        public static string TrimHost(string path)
        {
            if (GetPathRootType(path) != PathRootType.Absolute)
            {
                return path;
            }
            var rest = path.Substring(Scheme.Length);
            var slash = rest.IndexOf('/');
            return slash < 0 ? string.Empty : rest.Substring(slash + 1);
        }

        public static PathRootType GetPathRootType(string path)
        {
            if (path.IsNullOrWhiteSpace())
            {
                return PathRootType.None;
            }
            return path.StartsWith(Scheme, StringComparison.OrdinalIgnoreCase) ? PathRootType.Absolute : PathRootType.Relative;
        }

        /// <summary>
        /// The first item whose path holds the distinguished name: the name ends with the item's
        /// path, or (with <paramref name="includeSelf"/>) is it.
        /// </summary>
        public static T FindIncluded<T>(string distinguishedName, IEnumerable<T> items, Func<T, string> getPath, bool includeSelf) where T : class
        {
            return items.FirstOrDefault(i =>
            {
                var path = getPath(i);
                return !path.IsNullOrEmpty()
                    && (includeSelf && distinguishedName.EqualsOrdinalIgnoreCase(path)
                        || distinguishedName.EndsWith("," + path, StringComparison.OrdinalIgnoreCase));
            });
        }
    }
}

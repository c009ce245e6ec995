using System;
using System.DirectoryServices;
using System.Collections.Generic;
using System.Linq;
using EvneNo.Config;
using EvneNo.Unity;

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
                var domain = LdapHelper.Directory.GetDomainName(Forest.Server.Trim());
                DirectoryInfo = domain == null ? null : new DirectoryInformation { DomainName = domain, Server = Forest.Server.Trim() };
            }
            return DirectoryInfo != null;
        }

        /// <summary>The directory id of the user whose distinguished name the entry's attribute holds.</summary>
        public Guid? ResolveOwner(DirectoryObject entry, string attribute)
        {
            var owner = PropertyManager.GetPropertyValue(entry, attribute, false) as string;
            if (owner.IsNullOrEmpty())
                return null;
            return LdapHelper.Directory.FindUsers(Forest.Server.Trim(), null)
                .FirstOrDefault(u => StringUtility.EqualsIgnoreCase(u.DistinguishedName, owner))?.Id;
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

        /// <summary>The directory client the host registered.</summary>
        public static IDirectory Directory =>
            UnityContainerProvider.Instance.TryResolve<IDirectory>() ?? throw new InformationException("No directory client is registered.");

        /// <summary>Releases the directory client the host registered, when it holds resources.</summary>
        public static void DisposeDirectoryInformation(bool dispose)
        {
            if (dispose)
            {
                (UnityContainerProvider.Instance.TryResolve<IDirectory>() as IDisposable)?.Dispose();
            }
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

extern alias Novell;
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using EvneNo.Security;
using Novell::Novell.Directory.Ldap;

namespace EvneNo.Ldap
{
    /// <summary>The directory side of the Active Directory users service: finding users and checking their passwords.</summary>
    public abstract class ADSystemUsersServiceBase : IDisposable
    {
        /// <summary>
        /// The users of the name in the active forests: an account name, or a full path
        /// (LDAP://server/DN) for one user.
        /// </summary>
        public List<SystemUser> GetUsersByName(string name)
        {
            var server = LdapHelper.GetServer(name);
            var result = new List<SystemUser>();
            foreach (var forest in LdapHelper.GetCurrentForestsInfo())
            {
                if (server != null && !StringUtility.EqualsIgnoreCase(forest.Forest.Server.Trim(), server) || !forest.IsValid)
                {
                    continue;
                }
                result.AddRange(server != null
                    ? FindUsers(forest.DirectoryInfo, LdapHelper.TrimHost(name), SearchScope.Base, string.Empty)
                    : FindUsers(forest.DirectoryInfo, forest.DirectoryInfo.DistinguishedName, SearchScope.Subtree, "(sAMAccountName=" + LdapHelper.EscapeFilterValue(name) + ")"));
            }
            return result;
        }

        /// <summary>Whether the user's directory takes the password: a bind with the user's credentials.</summary>
        public bool ValidateUser(SystemUser user, string password)
        {
            if (user == null)
            {
                throw new ArgumentNullException(nameof(user));
            }
            if (LdapHelper.GetServer(user.Path) == null || password.IsNullOrEmpty())
            {
                return false;
            }
            using (var entry = new DirectoryEntry(user.Path, LdapHelper.TrimHost(user.Path), password))
            {
                try
                {
                    entry.RefreshCache();
                    return true;
                }
                catch (LdapException e) when (e.ResultCode == LdapException.INVALID_CREDENTIALS)
                {
                    return false;
                }
            }
        }

        /// <summary>The user of the id (objectGUID) in the active forests, or null.</summary>
        public SystemUser GetUser(Guid id)
        {
            foreach (var forest in LdapHelper.GetCurrentForestsInfo().Where(f => f.IsValid))
            {
                var user = FindUsers(forest.DirectoryInfo, forest.DirectoryInfo.DistinguishedName, SearchScope.Subtree, "(objectGUID=" + LdapHelper.EscapeFilterValue(id.ToByteArray()) + ")").FirstOrDefault();
                if (user != null)
                {
                    return user;
                }
            }
            return null;
        }

        /// <summary>
        /// The user entries (computers are users too, and left out) at or under the distinguished
        /// name that match the filter; none when no entry has the name.
        /// </summary>
        static List<SystemUser> FindUsers(DirectoryInformation directory, string distinguishedName, SearchScope scope, string filter)
        {
            using (var root = directory.CreateEntryRaw(distinguishedName))
            using (var searcher = new DirectorySearcher(root, "(&(objectClass=user)(!(objectClass=computer))" + filter + ")") { SearchScope = scope })
            {
                try
                {
                    using (var results = searcher.FindAll())
                    {
                        return results.Cast<SearchResult>().Select(r => CreateUser(directory.Server, r)).ToList();
                    }
                }
                catch (LdapException e) when (e.ResultCode == LdapException.NO_SUCH_OBJECT)
                {
                    return new List<SystemUser>();
                }
            }
        }

        static SystemUser CreateUser(string server, SearchResult result)
        {
            var distinguishedName = LdapHelper.TrimHost(result.Path);
            return new SystemUser(LdapHelper.ReadGuid(server, distinguishedName), (string)PropertyManager.GetPropertyValue(result, "sAMAccountName", false), false)
            {
                DisplayName = (string)PropertyManager.GetPropertyValue(result, "displayName", false),
                Email = (string)PropertyManager.GetPropertyValue(result, "mail", false),
                Path = LdapHelper.CreatePath(server, distinguishedName),
            };
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}

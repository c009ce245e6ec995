using System;
using System.Collections.Generic;
using System.Linq;
using EvneNo.Security;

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
            var forests = LdapHelper.GetCurrentForestsInfo();
            var server = LdapHelper.GetServer(name);
            var result = new List<SystemUser>();
            foreach (var forest in forests.Select(f => f.Forest))
            {
                var host = forest.Server.Trim();
                if (server != null && !StringUtility.EqualsIgnoreCase(host, server))
                {
                    continue;
                }
                var users = LdapHelper.Directory.FindUsers(host, server == null ? name : null);
                if (server != null)
                {
                    var dn = LdapHelper.TrimHost(name);
                    users = users.Where(u => u.DistinguishedName.EqualsOrdinalIgnoreCase(dn));
                }
                result.AddRange(users.Select(u => CreateUser(host, u)));
            }
            return result;
        }

        /// <summary>Whether the user's directory takes the password.</summary>
        public bool ValidateUser(SystemUser user, string password)
        {
            if (user == null)
            {
                throw new ArgumentNullException(nameof(user));
            }
            var server = LdapHelper.GetServer(user.Path);
            return server != null && !password.IsNullOrEmpty() && LdapHelper.Directory.Bind(server, LdapHelper.TrimHost(user.Path), password);
        }

        /// <summary>The user of the id in the active forests, or null.</summary>
        public SystemUser GetUser(Guid id)
        {
            foreach (var forest in LdapHelper.GetCurrentForestsInfo().Select(f => f.Forest))
            {
                var host = forest.Server.Trim();
                var user = LdapHelper.Directory.FindUser(host, id);
                if (user != null)
                {
                    return CreateUser(host, user);
                }
            }
            return null;
        }

        static SystemUser CreateUser(string server, DirectoryUser user) =>
            new SystemUser(user.Id, user.Name, false)
            {
                DisplayName = user.DisplayName,
                Email = user.Email,
                Path = LdapHelper.CreatePath(server, user.DistinguishedName),
            };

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

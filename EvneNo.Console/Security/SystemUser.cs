using System;
using System.Linq;
using EvneNo.Config;
using EvneNo.Ldap;
using EvneNo.Unity;

namespace EvneNo.Security
{
    /// <summary>A console user. The user signed in on the current thread is <see cref="CurrentUserId"/>.</summary>
    public class SystemUser
    {
        [ThreadStatic]
        static Guid? currentUserId;

        public SystemUser(Guid id, string name, bool isLocked, string group = null)
        {
            Id = id;
            Name = name;
            IsLocked = isLocked;
            Group = group;
        }

        public Guid Id { get; }

        public string Name { get; }

        public bool IsLocked { get; set; }

        /// <summary>The group (AD forest or included path) the user is listed under.</summary>
        public string Group { get; set; }

        public string DisplayName { get; set; }

        public string Email { get; set; }

        /// <summary>The directory path of an Active Directory user (LDAP://server/DN).</summary>
        public string Path { get; set; }

        /// <summary>An Active Directory user that may sign in to the console.</summary>
        public bool ConsoleUser { get; set; }

        public bool IsHidden { get; set; }

        public bool IsLoggedOn { get; set; }

        public DateTime? LastLogOnTime { get; set; }

        /// <summary>Whether this is the configured admin user (the Auth settings' admin name).</summary>
        public bool IsAdmin => UnityContainerProvider.Instance.TryResolve<AuthProvider>()?.IsAdministratorUserName(Name) ?? false;

        /// <summary>The user signed in on this thread; null when nobody is.</summary>
        public static Guid? CurrentUserId
        {
            get { return currentUserId; }
            set { currentUserId = value; }
        }

        /// <summary>The user signed in on this thread; a SecurityException when nobody is.</summary>
        public static Guid EnsuredCurrentUserId => currentUserId ?? throw new Console.Security.SecurityException();

        /// <summary>The id given, or the current user's.</summary>
        public static Guid? GetUserId(Guid? id) => id ?? currentUserId;

        /// <summary>The configured forest the user's directory path lies on; null for other users.</summary>
        public Forest GetForest()
        {
            var server = LdapHelper.GetServer(Path);
            var forests = ConfigHelper.GetActiveDirectoryConfiguration()?.Forests;
            return server == null || forests == null ? null : forests.FirstOrDefault(f => f.IsValid && StringUtility.EqualsIgnoreCase(f.Server.Trim(), server));
        }
    }
}

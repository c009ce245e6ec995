using System;

namespace EvneNo.Security
{
    /// <summary>Role checks of the console users and the sign-in of a user on the current thread.</summary>
    public abstract class AuthProvider
    {
        protected abstract string AdministratorRoleName { get; }

        protected abstract string AdministratorUserName { get; }

        public abstract string AdministratorUserPassword { get; }

        /// <summary>Whether the current user is in the role.</summary>
        public abstract bool IsUserInRole(string roleName);

        public abstract bool IsUserInRole(Guid id, string roleName);

        public abstract bool IsUserInAnyRole(Guid id);

        public bool IsUserInAdminRole() => IsUserInRole(AdministratorRoleName);

        public bool IsUserInAdminRole(Guid id) => IsUserInRole(id, AdministratorRoleName);

        public bool IsAdminRoleName(string roleName) => StringUtility.EqualsIgnoreCase(roleName, AdministratorRoleName);

        internal bool IsAdministratorUserName(string name) => !StringUtility.IsNullOrEmpty(name) && StringUtility.EqualsIgnoreCase(name, AdministratorUserName);

        /// <summary>
        /// Signs the user in on the current thread. A host that keeps sign-ins across requests
        /// (with <paramref name="remember"/>, beyond the session) overrides this.
        /// </summary>
        public virtual void Authenticate(Guid id, bool remember)
        {
            SystemUser.CurrentUserId = id;
        }
    }

    public delegate void TypedEventHandler<T>(T sender);

    public static class TypedEventHandlerExtensions
    {
        /// <summary>Raises the event when it has handlers.</summary>
        public static void Call<T>(this TypedEventHandler<T> handler, T sender) => handler?.Invoke(sender);
    }
}

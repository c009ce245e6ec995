using System;
using System.Collections.Generic;
using EvneNo.Config;
using EvneNo.Console.DataFiltering;
using EvneNo.Data;
using EvneNo.Security;

namespace EvneNo.Console.Security
{
    /// <summary>
    /// System users service.
    /// </summary>
    public interface ISystemUsersService : IDisposable
    {
        /// <summary>
        /// Loads users using supplied data request info.
        /// </summary>
        /// <param name="info">Data request info.</param>
        /// <param name="filter">Filter.</param>
        /// <param name="canGroup">Indicates whether to return grouping info.</param>
        /// <param name="totalRecords">Total records.</param>
        /// <returns>Page of role infos.</returns>
        List<SystemUser> LoadUsers(DataRequestParams info, GridFilter filter, bool canGroup, out int totalRecords);

        /// <summary>
        /// Ensures that an administrator with admin role exists.
        /// </summary>
        /// <param name="auth">Authentication configuration.</param>
        /// <returns>Authenticator object.</returns>
        SystemUser EnsureAdminUser(IAuthConfiguration auth = null);

        /// <summary>
        /// Validates a user is allowed to log on.
        /// </summary>
        /// <param name="user">User to log on.</param>
        /// <param name="password">Password.</param>
        /// <returns>Value indicating whether an athorization to the console was sucessful.</returns>
        /// <remarks>UID authorization is not implemented at the moment.</remarks>
        bool ValidateUser(SystemUser user, string password);

        /// <summary>
        /// Gets a value indicating whether the current user can manage users.
        /// </summary>
        bool CanManageUsers { get; }

        /// <summary>
        /// Gets a users by name.
        /// </summary>
        /// <param name="name">User name.</param>
        /// <returns>Specific user.</returns>
        List<SystemUser> GetUsersByName(string name);

        /// <summary>
        /// Gets a user by its id. Returns current user if id parameter is null.
        /// </summary>
        /// <param name="id">Optional user id.</param>
        /// <returns>Specific user.</returns>
        SystemUser GetUser(Guid? id = null);

        /// <summary>
        /// Creates new user.
        /// </summary>
        /// <param name="user">User to save.</param>
        /// <param name="password">Password.</param>
        /// <returns>Newly created user.</returns>
        SystemUser CreateUser(SystemUser user, string password);

        /// <summary>
        /// Removes specific user.
        /// </summary>
        /// <param name="id">User to delete.</param>
        /// <returns>True if user removed successfully.</returns>
        bool DeleteUser(Guid id);

        /// <summary>
        /// Changes user password.
        /// </summary>
        /// <param name="id">User id.</param>
        /// <param name="password">New password.</param>
        /// <param name="oldPassword">Old password.</param>
        /// <returns>True if user password changed.</returns>
        bool ChangePassword(Guid id, string password, string oldPassword = null);

        /// <summary>
        /// Edits specific user.
        /// </summary>
        /// <param name="user">User parameters.</param>
        /// <param name="password">Optional password.</param>
        /// <param name="oldPassword">Optional old password.</param>
        /// <returns>True if user edited.</returns>
        bool EditUser(SystemUser user, string password, string oldPassword);

        /// <summary>
        /// Locks or unlocks user.
        /// </summary>
        /// <param name="id">User id.</param>
        /// <param name="lockUser">Indicates whether to lock user.</param>
        /// <returns>True if successful.</returns>
        bool LockUser(Guid id, bool lockUser);

        /// <summary>
        /// Updates last login time when a user logs in.
        /// </summary>
        /// <param name="id">User idenitfier.</param>
        void UpdateLastLogOnTime(Guid id);
    }
}

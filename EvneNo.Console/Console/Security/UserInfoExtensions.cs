/*
 * Returns the given user's permissions, or the current authorization's permissions when the user
 * is null.
 */
using System;

namespace EvneNo.Console.Security
{
    public static class UserInfoExtensions
    {
        public static PermissionInfoCollection GetPermissions( this UserInfo user )
        {
            return user != null ? user.Permissions : ServicesRegistry.Authorization.Permissions;
        }
    }
}

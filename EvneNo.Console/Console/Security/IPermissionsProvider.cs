using System;
using System.Collections.Generic;
using EvneNo.Data;

namespace EvneNo.Console.Security
{
    /// <summary>
    /// Provides permissions.
    /// </summary>
    public interface IPermissionsProvider
    {
        /// <summary>
        /// Gets specific role core permissions.
        /// </summary>
        /// <param name="id">Role id.</param>
        /// <param name="scope">Retrieval scope.</param>
        /// <returns>List of pairs (Permission, value).</returns>
        PermissionInfoCollection GetRoleCorePermissions(Guid id, CorePermissionsScope scope);

        /// <summary>
        /// Gets specific role core permissions.
        /// </summary>
        /// <param name="id">Role id.</param>
        /// <param name="type">Type of permissions to retrieve.</param>
        /// <param name="includeNoPermission">Indicates whether to include entries in the result that has no permissions.</param>
        /// <returns>List of pairs (element id, value).</returns>
        PermissionInfoCollection GetRolePermissions(Guid id, PermissionType type, bool includeNoPermission = false);

        /// <summary>
        /// Gets core permissions for a user considering permissions of roles user belongs to.
        /// </summary>
        /// <param name="id">User id.</param>
        /// <param name="scope">Retrieval scope.</param>
        /// <returns>List of pairs (Permission, value).</returns>
        PermissionInfoCollection GetUserCorePermissions(Guid? id = null, CorePermissionsScope scope = CorePermissionsScope.AllWithTagsUpdate);

        /// <summary>
        /// Gets specific UID role permissions.
        /// </summary>
        /// <param name="id">Role id.</param>
        /// <param name="type">Type of permissions to retrieve.</param>
        /// <returns>List of pairs (element id, value).</returns>
        PermissionUidInfoCollection GetRoleUidPermissions(Guid id, PermissionType type);

        /// <summary>
        /// Gets user UID permissions.
        /// </summary>
        /// <param name="id">User id.</param>
        /// <param name="type">Type of permissions to retrieve.</param>
        /// <returns>List of pairs (element id, value).</returns>
        PermissionUidInfoCollection GetUserUidPermissions(Guid id, PermissionType type);

        /// <summary>
        /// Gets all roles UID permissions given the type.
        /// </summary>
        /// <param name="db">Database object.</param>
        /// <param name="elementId">Optional element id.</param>
        /// <param name="type">PermissionType.</param>
        /// <returns>List of role UID permission items.</returns>
        List<RoleUidPermissionItem> GetRolesUidPermissions(IDb db, Guid? elementId, PermissionType type);

        /// <summary>
        /// Gets all roles endpoint permissions for given endpoints.
        /// </summary>
        /// <param name="db">Database object.</param>
        /// <param name="ids">Endpoints ids.</param>
        /// <param name="tags">Indicates whether to return permissions for tags too.</param>
        /// <param name="user">User.</param>
        /// <returns>Pairs (element id, endpoint permissions).</returns>
        EndpointsPermissionsInfoCollection GetEndpointsPermissions(IDb db, IList<int> ids, bool tags, UserInfo user = null);

        /// <summary>
        /// Sets role permission value.
        /// </summary>
        /// <param name="db">Database.</param>
        /// <param name="roleId">Role id, must exist.</param>
        /// <param name="elementId">Element id, can be null.</param>
        /// <param name="type">Permission type.</param>
        /// <param name="value">Value to set.</param>
        void SetPermission(IDb db, Guid roleId, int elementId, PermissionType type, int? value);

        /// <summary>
        /// Sets endpoint tag permissions value.
        /// </summary>
        /// <param name="db">Database.</param>
        /// <param name="roleId">Role id, must exist.</param>
        /// <param name="elementId">Element id, can be null.</param>
        /// <param name="value">Value to set.</param>
        /// <param name="tag">Indicates whether to set the tag permission (true) or the endpoint permission (false).</param>
        void SetEndpointsPermission(IDb db, Guid roleId, int elementId, EndpointPermissions? value, bool tag = true);

        /// <summary>
        /// Sets specific role permission to a code value.
        /// </summary>
        /// <param name="db">Database.</param>
        /// <param name="roleId">Role id, must exist.</param>
        /// <param name="permission">Element id, can be null.</param>
        /// <param name="value">Value to set.</param>
        void SetCodePermission(IDb db, Guid roleId, Permission permission, bool value);

        /// <summary>
        /// Sets special value to specific permission to all roles that exclude 'Allow' permission for the current user. Setting without removal is not allowed.
        /// </summary>
        /// <typeparam name="T">Value type.</typeparam>
        /// <param name="db">Database.</param>
        /// <param name="elementId">Element id, can be null.</param>
        /// <param name="type">Permission type.</param>
        /// <param name="value">Value to set.</param>
        void SetPermissionForAdmin<T>(IDb db, int elementId, PermissionType type, T value) where T : struct;

        /// <summary>
        /// Gets user permission for a given element. Returns zero when it is unset.
        /// </summary>
        /// <param name="db">Database.</param>
        /// <param name="userId">User id.</param>
        /// <param name="elementId">Element id, can be null.</param>
        /// <param name="type">Permission type.</param>
        /// <returns>User permission.</returns>
        int GetUserPermission(IDb db, Guid userId, int elementId, PermissionType type);

        /// <summary>
        /// Verifies whether the current user has the provided permission for a particular object.
        /// </summary>
        /// <typeparam name="T">Value type that represents permission.</typeparam>
        /// <param name="db">Database object.</param>
        /// <param name="elementId">Element (specific endpoint, group etc.).</param>
        /// <param name="ownerId">Owner id. Objects with null owner are treated as admin-owned.</param>
        /// <param name="type">Type of permission.</param>
        /// <param name="permissionNeeded">Permission needed to perform corresponding operation.</param>
        void VerifyPermissions<T>(IDb db, int elementId, Guid? ownerId, PermissionType type, T permissionNeeded) where T : struct;

        /// <summary>
        /// Sets role permission value.
        /// </summary>
        /// <param name="db">Database.</param>
        /// <param name="roleId">Role id, must exist.</param>
        /// <param name="elementId">Element id, can be null.</param>
        /// <param name="type">Permission type.</param>
        /// <param name="value">Value to set.</param>
        void SetUidPermission(IDb db, Guid roleId, Guid elementId, PermissionType type, int? value);

        /// <summary>
        /// Sets user permission value.
        /// </summary>
        /// <param name="db">Database.</param>
        /// <param name="elementId">Element id, can be null.</param>
        /// <param name="type">Permission type.</param>
        /// <param name="data">Permissions data.</param>
        void SetUidPermissions(IDb db, Guid elementId, PermissionType type, List<Pair<Guid, int?>> data);

        /// <summary>
        /// Sets special value to specific permission to all roles that exclude 'Allow' permission for the current user. Setting without removal is not allowed.
        /// </summary>
        /// <param name="db">Database.</param>
        /// <param name="elementId">Element id. Cannot be null.</param>
        /// <param name="type">Permission type.</param>
        /// <param name="value">Value to set.</param>
        void SetUidPermissionForAdmin(IDb db, Guid elementId, PermissionType type, int? value);

        /// <summary>
        /// Gets user UID permission for a given element. Returns zero when it is unset.
        /// </summary>
        /// <param name="db">Database.</param>
        /// <param name="userId">User id.</param>
        /// <param name="elementId">Element id, can be null.</param>
        /// <param name="type">Permission type.</param>
        /// <returns>User UID permission.</returns>
        int GetUserUidPermission(IDb db, Guid userId, Guid elementId, PermissionType type);

        /// <summary>
        /// Verifies whether the current user has the provided UID permission for a particular object.
        /// </summary>
        /// <typeparam name="T">Value type that represents permission.</typeparam>
        /// <param name="db">Database object.</param>
        /// <param name="elementId">Element (specific endpoint, group etc.).</param>
        /// <param name="ownerId">Owner id. Objects with null owner are treated as admin-owned.</param>
        /// <param name="type">Type of permission.</param>
        /// <param name="permissionNeeded">Permission needed to perform corresponding operation.</param>
        void VerifyUidPermissions<T>(IDb db, Guid elementId, Guid? ownerId, PermissionType type, T permissionNeeded) where T : struct;
    }
}

/*
 * Reads and writes role and user permissions through stored procedures and turns the stored rows
 * into permission collections. Code permissions are stored under Guids and mapped to and from the
 * Permission enum through one static table built from the permission structure. GetCorePermissions
 * reads code, tag and endpoint permissions in a single read-uncommitted transaction, passes the
 * code results to the license, and in the widest scope copies permissions from ancestor tags down
 * to tags that have none. The Verify methods build on the single-permission getters, and
 * GetEndpointsPermissions combines direct endpoint permissions with tag permissions for each
 * endpoint.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EvneNo.Console.Data;
using EvneNo.Console.Config;
using EvneNo.Data;
using EvneNo.Security;
using EvneNo.Data.SqlBuilder;

namespace EvneNo.Console.Security
{
    public class PermissionsProvider : IPermissionsProvider
    {
        /// <summary>
        /// Built once during type initialization, so a failure in Create surfaces as a
        /// type-initialization error on first use of the class.
        /// </summary>
        protected static readonly CodePermissionsMappings CodePermissionsMaps = CodePermissionsMappings.Create();

        protected class CodePermissionsMappings
        {
            public Dictionary<Permission, Guid> PermissionToGuid { get; private set; }
            public Dictionary<Guid, Permission> GuidToPermission { get; private set; }

            /// <summary>
            /// ToDictionary throws if two permissions share an enum value or a Guid, so each must
            /// be unique in the structure for both directions to build.
            /// </summary>
            internal static CodePermissionsMappings Create()
            {
                CodePermissionsMappings ret = new CodePermissionsMappings();
                CategoryMetadata main = PermissionsHelper.CreatePermissionsStructure();
                ret.PermissionToGuid = main.Permissions.ToDictionary(p => p.NameValue.Value, p => p.Metadata.Id);
                ret.GuidToPermission = main.Permissions.ToDictionary(p => p.Metadata.Id, p => p.NameValue.Value);
                return ret;
            }
        }

        public PermissionsProvider(string usersServiceKey = null)
        {
            // A null key falls back to the current users service key; the chosen key is passed to
            // every user and role-name procedure below.
            this.usersServiceKey = usersServiceKey ?? MembershipHelper.CurrentUsersServiceKey;
        }

        /// <summary>
        /// Scope decides how far the read goes: CodeOnly stops after code permissions, All adds tag
        /// and endpoint rows, and any other value also fills in inherited tag permissions. Returns
        /// an empty collection when the license does not validate.
        /// </summary>
        private PermissionInfoCollection GetCorePermissions(bool isRole, Guid id, CorePermissionsScope scope)
        {
            PermissionInfoCollection ret = new PermissionInfoCollection();
            using (IDb db = DbHelper.Create())
            {
                db.BeginTransaction(IsolationLevel.ReadUncommitted, true);
                try
                {
                    // Code permissions use the Uid procedures because their element keys are
                    // Guids; user procedures also take the users service key, role procedures do
                    // not.
                    Func<PermissionType, DataRowReader> createReader = (PermissionType type) =>
                    {
                        bool isCode = type == PermissionType.Code;
                        if (isRole)
                        {
                            return db.CreateReader(isCode ? "dbo.Sec_GetRoleUidPermissions" : "dbo.Sec_GetRolePermissions", id, type);
                        }
                        return db.CreateReader(isCode ? "dbo.Sec_GetUserUidPermissions" : "dbo.Sec_GetUserPermissions", id, usersServiceKey, type);
                    };

                    // Expects an int element id in column 0 and an int value in column 1.
                    Action<PermissionType> addRecords = (type) =>
                    {
                        using (DataRowReader reader = createReader(type))
                        {
                            while (reader.Read())
                            {
                                ret.Add(new PermissionInfo<int>(reader.GetInt(0), type, reader.GetInt(1)));
                            }
                        }
                    };

                    License license = LicenseHandler.GetLicense();
                    if (license.Validate() != LicenseValidationResult.Valid)
                    {
                        return ret;
                    }

                    // Rows with a null or None value are skipped, and Guids missing from the
                    // static map are dropped, so only known code permissions reach the result.
                    using (DataRowReader reader = createReader(PermissionType.Code))
                    {
                        while (reader.Read())
                        {
                            int? value = reader.GetNInt(1);
                            if (!value.HasValue)
                                continue;
                            if (value == (int)BasicPermissions.None)
                                continue;
                            Permission permission;
                            if (CodePermissionsMaps.GuidToPermission.TryGetValue(reader.GetGuid(0), out permission))
                            {
                                ret.Add(new PermissionInfo<int>((int)permission, PermissionType.Code, value.Value));
                            }
                        }
                    }
                    // Runs again after tag inheritance below, so the license sees the final
                    // collection in the widest scope.
                    license.UpdateCodePermissions(ret);
                    if (scope == CorePermissionsScope.CodeOnly)
                        return ret;
                    addRecords(PermissionType.Tag);
                    addRecords(PermissionType.Endpoint);

                    if (scope == CorePermissionsScope.All)
                        return ret;

                    // Loads every child tag with its parent so the hierarchy can be walked in
                    // memory after the transaction is committed.
                    SqlSelect query = new SqlSelect(DbSchema.Tags);
                    query.AddField(DbSchema.Tags.Id, null);
                    query.AddField(DbSchema.Tags.ParentId, null);
                    query.Where.Add(DbSchema.Tags.ParentId, SqlComparisonOperator.IsNotNull);
                    query.Order.Add(new FieldOrder(DbSchema.Tags.ParentId, true));

                    // Maps child tag id to parent tag id; root tags have no entry, which is what
                    // ends the upward walk.
                    Dictionary<int, int> parents = new Dictionary<int, int>();
                    using (DataRowReader reader = db.CreateReader(query))
                    {
                        while (reader.Read())
                        {
                            parents[reader.GetInt(0)] = reader.GetInt(1);
                        }
                    }

                    db.CommitTransaction(true);

                    // A child without its own tag permission takes the value of its nearest
                    // ancestor that has one. Example: tag 5 under 3 under 1, with a permission
                    // only on 1: 3 is checked and misses, TryGetValue moves to 1, and tag 5 gets
                    // tag 1's value.
                    foreach (KeyValuePair<int, int> item in parents)
                    {
                        if (ret.FindPermission(item.Key, true) == null)
                        {
                            int parentTag = item.Value;

                            // TryGetValue replaces parentTag with the next ancestor and returns
                            // false at a root, which stops the loop when no ancestor has a
                            // permission.
                            do
                            {
                                var permission = ret.FindPermission(parentTag, true);
                                if (permission != null)
                                {
                                    // Entries added here can be found by later iterations, so a
                                    // tag handled after its parent can inherit from it.
                                    ret.Add(new PermissionInfo<int>(item.Key, PermissionType.Tag,
                                        permission.Value));
                                    break;
                                }

                            } while (parents.TryGetValue(parentTag, out parentTag));
                        }
                    }

                    license.UpdateCodePermissions(ret);
                }
                catch
                {
                    // Prevents the pending transaction from committing when the IDb is disposed
                    // during the rethrow.
                    db.CommitOnDispose = false;
                    throw;
                }
            }
            return ret;
        }

        private readonly string usersServiceKey;

		/// <summary>
		/// Virtual so that derived providers can supply a different current user to the user and
		/// verify methods.
		/// </summary>
		protected virtual Guid? UserId => SystemUser.CurrentUserId;

		public PermissionInfoCollection GetRoleCorePermissions(Guid id, CorePermissionsScope scope)
        {
            return GetCorePermissions(true, id, scope);
        }

        /// <summary>
        /// Precondition: the last element of parameters must be the PermissionType, because it is
        /// read back from there to label each row. Column 0 is unboxed straight to TId, so its
        /// database type must match TId exactly.
        /// </summary>
        private static TCollection GetPermissions<TId, TCollection>(string storedProcedure,
            bool includeNoPermission,
            params object[] parameters)
            where TId : struct
            where TCollection : BasePermissionInfoCollection<TId>, new()
        {
            TCollection ret = new TCollection();

            using (IDb db = DbHelper.Create())
            {
                db.BeginTransaction(IsolationLevel.ReadUncommitted, false);
                PermissionType type = (PermissionType)parameters[parameters.Length - 1];
                using (DataRowReader reader = db.CreateReader(storedProcedure, parameters))
                {
                    while (reader.Read())
                    {
                        int value = reader.GetInt(1);

                        // Rows whose value equals BasicPermissions.None are kept only when
                        // includeNoPermission is set.
                        if (includeNoPermission || value != (int)BasicPermissions.None)
                        {
                            ret.Add(new PermissionInfo<TId>((TId)reader.GetValue(0), type, value));
                        }
                    }
                }
                db.CommitTransaction(true);
            }

            return ret;
        }

        public PermissionInfoCollection GetRolePermissions(Guid id, PermissionType type, bool includeNoPermission)
        {
            return GetPermissions<int, PermissionInfoCollection>("dbo.Sec_GetRolePermissions",
                includeNoPermission, id, type);
        }

        /// <summary>
        /// With no id, the current user is used; returns null rather than an empty collection when
        /// there is no current user. The default scope includes tag inheritance.
        /// </summary>
        public PermissionInfoCollection GetUserCorePermissions(Guid? id = null, CorePermissionsScope scope = CorePermissionsScope.AllWithTagsUpdate)
        {
            if (id == null)
            {
                id = UserId;
                if (id == null)
                    return null;
            }
            return GetCorePermissions(false, id.Value, scope);
        }

        public PermissionUidInfoCollection GetRoleUidPermissions(Guid id, PermissionType type)
        {
            return GetPermissions<Guid, PermissionUidInfoCollection>("dbo.Sec_GetRoleUidPermissions",
                false, id, type);
        }

        public PermissionUidInfoCollection GetUserUidPermissions(Guid id, PermissionType type)
        {
            return GetPermissions<Guid, PermissionUidInfoCollection>("dbo.Sec_GetUserUidPermissions",
                false, id, usersServiceKey, type);
        }

        /// <summary>
        /// Returns 0 when the procedure yields no row or a null value, so callers cannot tell a
        /// missing entry from an explicit zero.
        /// </summary>
        private int GetUserPermission<TElementId>(IDb db, string storedProcedure, Guid userId, TElementId elementId, PermissionType type)
        {
            if (db == null)
            {
                throw new ArgumentNullException("db");
            }

            using (DataRowReader reader = db.CreateReader(storedProcedure, CommandBehavior.SingleRow, userId,
                usersServiceKey, elementId, (int)type))
            {
                int? value = reader.Read() ? reader.GetNInt(0) : default(int?);
                return value == null ? 0 : value.GetValueOrDefault();
            }
        }

        public int GetUserUidPermission(IDb db, Guid userId, Guid elementId, PermissionType type)
        {
            return GetUserPermission(db, "dbo.Sec_GetUserUidPermission", userId, elementId, type);
        }

        /// <summary>
        /// Writes to the role named "Administrator" within the users service key; value is
        /// converted with Convert.ToInt32, so enum flag values can be passed directly.
        /// </summary>
        public void SetPermissionForAdmin<T>(IDb db, int elementId, PermissionType type, T value) where T : struct
        {
            if (db == null)
            {
                throw new ArgumentNullException("db");
            }
            db.ExecuteStoredProcedure("dbo.Sec_SetPermissionByRoleName",
                usersServiceKey, "Administrator", elementId, type, Convert.ToInt32(value));
        }

        public int GetUserPermission(IDb db, Guid userId, int elementId, PermissionType type)
        {
            return GetUserPermission(db, "dbo.Sec_GetUserPermission", userId, elementId, type);
        }

        /// <summary>
        /// The owner of an element always passes. Anyone else must hold every bit in
        /// permissionNeeded. Example: needed 3 and user value 1 gives 1 &amp; 3 = 1, not 3, so
        /// SecurityException is thrown. With no current user the value is 0, so only a needed value
        /// of 0 passes.
        /// </summary>
        private void VerifyPermissions<TPermission>(Func<Guid, int> getUserPermission, Guid? ownerId, TPermission permissionNeeded)
            where TPermission : struct
        {
            Guid? userId = UserId;
            if (ownerId != null && ownerId == userId)
                return;

            int needed = Convert.ToInt32(permissionNeeded);
            if ((((userId != null) ? getUserPermission(userId.Value) : 0) & needed) != needed)
            {
                throw new SecurityException();
            }
        }

        public void VerifyPermissions<T>(IDb db, int elementId, Guid? ownerId, PermissionType type, T permissionNeeded)
            where T : struct
        {
            VerifyPermissions(userId => GetUserPermission(db, userId, elementId, type), ownerId, permissionNeeded);
        }

        /// <summary>
        /// tag selects between the tag and endpoint permission types for the same element id; a
        /// null value is passed through to the procedure as null.
        /// </summary>
        public void SetEndpointsPermission(IDb db, Guid roleId, int elementId, EndpointPermissions? value, bool tag = true)
        {
            SetPermission(db, roleId, elementId, tag ? PermissionType.Tag : PermissionType.Endpoint, 
                value == null ? default(int?) : (int)value.GetValueOrDefault());
        }

        public void SetPermission(IDb db, Guid roleId, int elementId, PermissionType type, int? value)
        {
            if (db == null)
            {
                throw new ArgumentNullException("db");
            }
            db.ExecuteStoredProcedure("dbo.Sec_SetPermission", roleId,
                elementId, (int)type, value);
        }

        public void SetUidPermission(IDb db, Guid roleId, Guid elementId, PermissionType type, int? value)
        {
            if (db == null)
            {
                throw new ArgumentNullException("db");
            }
            db.ExecuteStoredProcedure("dbo.Sec_SetUidPermission", roleId,
                elementId, (int)type, value);
        }

        public void SetUidPermissions(IDb db, Guid elementId, PermissionType type, List<Pair<Guid, int?>> data)
        {
            if (db == null)
            {
                throw new ArgumentNullException("db");
            }
            // The role and value pairs are sent as a table parameter, so all roles for the element
            // are written in one procedure call.
            db.ExecuteStoredProcedure("dbo.Sec_SetUidPermissionsForElement",
                data.ToTable(false), elementId, type);
        }

        public void SetUidPermissionForAdmin(IDb db, Guid elementId, PermissionType type, int? value)
        {
            if (db == null)
            {
                throw new ArgumentNullException("db");
            }
            db.ExecuteStoredProcedure("dbo.Sec_SetUidPermissionByRoleName",
                usersServiceKey, "Administrator", elementId, (int)type, value);
        }

        /// <summary>
        /// Stored as 1 or 0 against the Permission's Guid. A defined value that is absent from the
        /// permission structure makes the dictionary indexer throw KeyNotFoundException.
        /// </summary>
        public void SetCodePermission(IDb db, Guid roleId, Permission permission, bool value)
        {
            if (db == null)
            {
                throw new ArgumentNullException("db");
            }
            if (!permission.IsDefined())
            {
                throw new ArgumentOutOfRangeException("permission");
            }
            SetUidPermission(db, roleId, CodePermissionsMaps.PermissionToGuid[permission], 
                PermissionType.Code, value ? 1 : 0);
        }

        /// <summary>
        /// An empty ids list returns an empty result before db is checked. A direct endpoint
        /// permission wins outright; otherwise the value starts from CheckTag(0) and ORs in each of
        /// the endpoint's tag permissions. Endpoints resolving to None are left out.
        /// </summary>
        public EndpointsPermissionsInfoCollection GetEndpointsPermissions(IDb db, 
            IList<int> ids, 
            bool tags, 
            UserInfo user = null)
        {
            if (ids != null && ids.Count == 0)
            {
                return new EndpointsPermissionsInfoCollection();
            }
            if (db == null)
            {
                throw new ArgumentNullException("db");
            }
            Dictionary<int, List<int>> rawData = new Dictionary<int, List<int>>();
            // Rows are (endpoint id, nullable tag id). The tags flag and the dynamic-tag
            // inheritance setting are passed through to the procedure.
            using (DataRowReader reader = db.CreateReader("dbo.Sec_GetEndpointsWithTags",
                ids.ToTable(false), tags, GlobalSettings.Current.Endpoints.InheritDynamicTagsPermissions.Value))
            {
                while (reader.Read())
                {
                    int id = reader.GetInt(0);
                    int? tagId = reader.GetNInt(1);
                    List<int> tags1;
                    // An endpoint appears even when its only row has a null tag, so it is still
                    // evaluated with an empty tag list.
                    if (!rawData.TryGetValue(id, out tags1) || tags1 == null)
                    {
                        tags1 = new List<int>();
                        rawData[id] = tags1;
                    }
                    if (tagId != null)
                    {
                        tags1.Add(tagId.Value);
                    }
                }
            }
            EndpointsPermissionsInfoCollection ret = new EndpointsPermissionsInfoCollection();
            PermissionInfoCollection permissions = user.GetPermissions();
            EndpointPermissions? checkTag = permissions.CheckTag(0);
            var endpoints = permissions.AsDictionary<EndpointPermissions>(PermissionType.Endpoint);
            var tagsInfo = permissions.AsDictionary<EndpointPermissions>(PermissionType.Tag);
            foreach (var item in rawData)
            {
                int endpointId = item.Key;
                List<int> tagsProp = item.Value;

                // Example: endpoint 10 with no direct entry, tags 4 and 7 holding A and B, and a
                // starting value C gives C | A | B.
                EndpointPermissions? permission = endpoints.Check(endpointId);
                if (permission == null)
                {
                    permission = checkTag;

                    foreach (int tagId in tagsProp)
                    {
                        EndpointPermissions? tagEndpointPermission = tagsInfo.Check(tagId);
                        if (tagEndpointPermission != null)
                        {
                            permission = permission | tagEndpointPermission.Value;
                        }
                    }

                }
                if (permission != EndpointPermissions.None)
                {
                    ret.Add(new EndpointPermissionsInfo(endpointId, permission.Value));
                }
            }
            return ret;
        }

        /// <summary>
        /// For a given element, every role row except admin roles is returned with its stored
        /// permission. Without an element, all non-admin roles are returned with None, sorted by
        /// name case-insensitively in the current culture; only this branch sorts, and only the
        /// first branch requires db.
        /// </summary>
        public List<RoleUidPermissionItem> GetRolesUidPermissions(IDb db, Guid? elementId, PermissionType type)
        {
            var ret = new List<RoleUidPermissionItem>();
            if (elementId != null)
            {
                if (db == null)
                {
                    throw new ArgumentNullException("db");
                }
                using (DataRowReader reader = db.CreateReader("dbo.Sec_GetRolesUidPermissions",
                    elementId, usersServiceKey, (int)type))
                {
                    while (reader.Read())
                    {
                        string roleName = reader.GetString(1);
                        // Admin roles are filtered by name through the auth provider, so they
                        // never appear in the returned list.
                        if (ServicesRegistry.AuthProvider.IsAdminRoleName(roleName))
                            continue;
                        ret.Add(new RoleUidPermissionItem(reader.GetGuid(0),
                            roleName,
                            (BasicPermissions)reader.GetInt(2)));
                    }
                }
            }
            else
            {
                using (MembershipHelper manager = new MembershipHelper())
                {
                    var allRoles = manager.GetAllRoles(false)
                        .Where(role => !role.IsAdmin)
                        .Select(role => new RoleUidPermissionItem(role.Id, role.Name, BasicPermissions.None));
                    ret.AddRange(allRoles);
                }
                ret.Sort(delegate (RoleUidPermissionItem r1, RoleUidPermissionItem r2) {
                    return StringComparer.CurrentCultureIgnoreCase.Compare(r1.RoleName, r2.RoleName); });
            }
            return ret;
        }

        /// <summary>
        /// Guid-keyed counterpart of VerifyPermissions, with the same owner shortcut and all-bits
        /// rule.
        /// </summary>
        public void VerifyUidPermissions<T>(IDb db, Guid elementId, Guid? ownerId, PermissionType type, T permissionNeeded) where T : struct
        {
            VerifyPermissions(userId => GetUserUidPermission(db, userId, elementId, type), ownerId, permissionNeeded);
        }
    }
}

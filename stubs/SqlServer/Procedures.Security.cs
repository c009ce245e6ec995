// Stands in for the security procedures of the library's SQL Server database (Sec_*,
// func_Sec_GetRoleNameId, Data_AuditLog*): console users in SystemUsers, roles (per users-service
// key) in Roles, memberships in SystemUsersInRoles, a role's rights in RolesPermissions (tags,
// endpoints: by int id) and RolesUidPermissions (code rights: by GUID), directory users in
// ActiveDirectoryUsers, the audit trail in AuditLog. A user's right is the OR of the rights its
// roles hold; a removed user's objects (OwnerId) pass to another owner.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EvneNo;
using EvneNo.Console.Auditing;
using EvneNo.Console.Data;
using EvneNo.Console.Endpoints;
using EvneNo.Console.Security;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;
using EvneNo.Security;

namespace SqlServer
{
    /// <summary>
    /// Register binds each procedure name to a delegate that takes the database and its arguments
    /// by position. The reading procedures mostly return a built select for the caller to run; a
    /// few return a DataRowReader over an in-memory DataTable or a plain value. Most writing
    /// procedures run their statements at once and return a row count or 0. Rights are worked out
    /// in C# rather than in SQL: UserRights reads each role the user holds (under the key, when one
    /// is given) and ORs the non-null values per element, so roles worth 1 and 4 on one element
    /// give 5. Writes are made as a delete followed by an insert, as in SetPermission, the
    /// add-to-role procedure and the directory-user sync, so a repeated call leaves one row.
    /// EndpointsWithTags loads every tag, membership and endpoint, then walks each tag's parent
    /// chain in memory, stopping at an unknown parent or at a tag already on the chain.
    /// </summary>
    static class SecurityProcedures
    {
        public static void Register(IDictionary<string, StoredProcedure> procedures)
        {
            procedures[DbSchema.SpSecGetUserInfoByName] = (db, a) => UserInfo(db, DbSchema.SystemUsers.Id, DbSchema.SystemUsers.Name, a[0]);
            procedures[DbSchema.SpSecGetUserInfo] = (db, a) => UserInfo(db, DbSchema.SystemUsers.Name, DbSchema.SystemUsers.Id, a[0]);
            procedures[DbSchema.SpSecUpdateUserLock] = (db, a) => Update(db, DbSchema.SystemUsers, DbSchema.SystemUsers.Id, a[0],
                Tuple.Create(DbSchema.SystemUsers.FailedLogOnCount, a[1]), Tuple.Create(DbSchema.SystemUsers.IsLocked, a[2]));
            procedures[DbSchema.SpSecChangeUserPassword] = (db, a) => Update(db, DbSchema.SystemUsers, DbSchema.SystemUsers.Id, a[0],
                Tuple.Create(DbSchema.SystemUsers.Password, a[1]));
            procedures[DbSchema.SpSecEditUser] = EditUser;
            procedures[DbSchema.SpSecCreateUser] = CreateUser;
            procedures[DbSchema.SpSecGetAdUserInfo] = (db, a) =>
            {
                var select = new SqlSelect(DbSchema.ActiveDirectoryUsers);
                foreach (var field in new[] { DbSchema.ActiveDirectoryUsers.Name, DbSchema.ActiveDirectoryUsers.DisplayName, DbSchema.ActiveDirectoryUsers.Email, DbSchema.ActiveDirectoryUsers.Path, DbSchema.ActiveDirectoryUsers.IsLocked })
                    select.AddField(field);
                select.Where.Add(DbSchema.ActiveDirectoryUsers.Id, SqlComparisonOperator.Equal, a[0]);
                return select;
            };
            procedures[DbSchema.SpSecIsUserInRole] = (db, a) => UserRoles(db, (Guid)a[0], (string)a[2]).Any(r => string.Equals(r.Name, (string)a[1], StringComparison.OrdinalIgnoreCase));
            procedures[DbSchema.SpSecIsUserInRoles] = (db, a) => UserRoles(db, (Guid)a[0], (string)a[1]).Any();
            procedures[DbSchema.SpSecCreateRole] = CreateRole;
            procedures[DbSchema.SpSecGetAllRoles] = (db, a) => Roles(db, (string)a[0], null, (bool)a[1], (string)a[2]);
            procedures[DbSchema.SpSecGetUserRoles] = (db, a) => Roles(db, (string)a[1], (Guid)a[0], true, null);
            procedures[DbSchema.SpSecGetRoleById] = (db, a) => Roles(db, null, null, true, null, (Guid)a[0]);
            procedures[DbSchema.FuncSecGetRoleNameId] = (db, a) => RoleId(db, (string)a[0], (string)a[1]);
            procedures[DbSchema.SpSecAddUserToRole] = (db, a) =>
            {
                Remove(db, DbSchema.SystemUsersInRoles, DbSchema.SystemUsersInRoles.UserId, a[0], DbSchema.SystemUsersInRoles.RoleId, a[1]);
                var insert = new SqlInsert(DbSchema.SystemUsersInRoles);
                insert.AddField(DbSchema.SystemUsersInRoles.UserId, a[0]);
                insert.AddField(DbSchema.SystemUsersInRoles.RoleId, a[1]);
                return db.ExecuteNonQuery(insert);
            };
            procedures[DbSchema.SpSecRemoveUserFromRole] = (db, a) => Remove(db, DbSchema.SystemUsersInRoles, DbSchema.SystemUsersInRoles.UserId, a[0], DbSchema.SystemUsersInRoles.RoleId, a[1]);
            procedures[DbSchema.SpSecDeleteRole] = DeleteRole;
            procedures[DbSchema.SpSecAssignAllPermissionsToAdmin] = (db, a) =>
            {
                var roleId = RoleId(db, (string)a[0], (string)a[1]);
                foreach (Guid id in (IEnumerable<Guid>)a[2])
                    SetPermission(db, true, roleId, id, (int)EvneNo.Console.Security.PermissionType.Code, 1);
                return 0;
            };
            procedures[DbSchema.SpSecSetPermission] = (db, a) => SetPermission(db, false, a[0], a[1], Convert.ToInt32(a[2]), a[3]);
            procedures[DbSchema.SpSecSetUidPermission] = (db, a) => SetPermission(db, true, a[0], a[1], Convert.ToInt32(a[2]), a[3]);
            procedures[DbSchema.SpSecGetUserPermissions] = (db, a) => UserPermissions(db, false, (Guid)a[0], (string)a[1], Convert.ToInt32(a[2]));
            procedures[DbSchema.SpSecGetUserUidPermissions] = (db, a) => UserPermissions(db, true, (Guid)a[0], (string)a[1], Convert.ToInt32(a[2]));
            procedures[DbSchema.SpSecGetRolePermissions] = (db, a) => RolePermissions(db, false, (Guid)a[0], Convert.ToInt32(a[1]));
            procedures[DbSchema.SpSecGetRoleUidPermissions] = (db, a) => RolePermissions(db, true, (Guid)a[0], Convert.ToInt32(a[1]));
            procedures[DbSchema.SpSecGetUserPermission] = (db, a) => new SqlText("SELECT {0}", UserRight(db, false, (Guid)a[0], (string)a[1], Convert.ToInt32(a[2]), Convert.ToInt32(a[3])));
            procedures[DbSchema.SpSecGetUserUidPermission] = (db, a) => new SqlText("SELECT {0}", UserRight(db, true, (Guid)a[0], (string)a[1], (Guid)a[2], Convert.ToInt32(a[3])));
            // Sec_GetRolesUidPermissions(elementId, key, type): each role of the key (templates aside) with its right on the element, 0 when none.
            procedures[DbSchema.SpSecGetRolesUidPermissions] = (db, a) => new SqlText("SELECT r.[Id], r.[Name], IFNULL(p.[Value], 0) FROM [Roles] r"
                + " LEFT JOIN [RolesUidPermissions] p ON p.[RoleId] = r.[Id] AND p.[ElementId] = {0} AND p.[Type] = {1}"
                + " WHERE r.[UsersServiceKey] = {2} AND IFNULL(r.[Template], 0) = 0 ORDER BY r.[Name]", a[0], Convert.ToInt32(a[2]), a[1]);
            procedures[DbSchema.SpSecSetPermissionByRoleName] = (db, a) => SetPermissionByRoleName(db, false, a);
            procedures[DbSchema.SpSecSetUidPermissionByRoleName] = (db, a) => SetPermissionByRoleName(db, true, a);
            // Sec_SetUidPermissionsForElement(rows of (roleId, value), elementId, type): each role's right on the element; a null value removes it.
            procedures[DbSchema.SpSecSetUidPermissionsForElement] = (db, a) =>
            {
                foreach (var row in (IEnumerable<Pair<Guid, int?>>)a[0])
                    SetPermission(db, true, row.First, a[1], Convert.ToInt32(a[2]), row.Second);
                return 0;
            };
            procedures[DbSchema.SpSecGetEndpointsWithTags] = (db, a) => EndpointsWithTags(db, (IEnumerable<int>)a[0], (bool)a[1], (bool)a[2]);
            procedures[DbSchema.SpSecEditRole] = EditRole;
            procedures[DbSchema.SpSecCleanUpOnUserRemove] = CleanUpOnUserRemove;
            procedures[DbSchema.SpSecSynchronizeADUsers] = SynchronizeADUsers;
            procedures[DbSchema.SpDataAuditLog] = (db, a) => AuditLog(db, (DateTime)a[0], a[1], a[2], a[3], a[4], a[5]);
            procedures[DbSchema.SpDataAuditLogItems] = (db, a) =>
            {
                foreach (var item in (IEnumerable<AuditLogItem>)a[0])
                    AuditLog(db, item.Timestamp, item.Type, item.Host, item.IPAddress, item.User, item.Information);
                return 0;
            };
        }

        /// <summary>Sec_GetUserInfo[ByName]: the user's (Name or Id), DisplayName, Email, Password, PasswordSalt, IsLocked, FailedLogOnCount.</summary>
        static ISqlClause UserInfo(IDb db, SqlFieldName first, SqlFieldName key, object value)
        {
            var t = DbSchema.SystemUsers;
            var select = new SqlSelect(t);
            foreach (var field in new[] { first, t.DisplayName, t.Email, t.Password, t.PasswordSalt, t.IsLocked, t.FailedLogOnCount })
                select.AddField(field);
            select.Where.Add(key, SqlComparisonOperator.Equal, value);
            return select;
        }

        static int Update(IDb db, DbTable table, SqlFieldName key, object id, params Tuple<SqlFieldName, object>[] values)
        {
            var update = new SqlUpdate(table);
            foreach (var value in values)
                update.AddField(value.Item1, value.Item2);
            update.Where.Add(key, SqlComparisonOperator.Equal, id);
            return db.ExecuteNonQuery(update);
        }

        static int Remove(IDb db, DbTable table, SqlFieldName key, object id, SqlFieldName key2 = null, object id2 = null)
        {
            var delete = new SqlDelete(table);
            delete.Where.Add(key, SqlComparisonOperator.Equal, id);
            if (key2 != null)
                delete.Where.Add(key2, SqlComparisonOperator.Equal, id2);
            return db.ExecuteNonQuery(delete);
        }

        /// <summary>Sec_EditUser(id, passwordHash, displayName, email): a null hash keeps the password.</summary>
        static object EditUser(IDb db, object[] a)
        {
            var t = DbSchema.SystemUsers;
            var values = new List<Tuple<SqlFieldName, object>> { Tuple.Create(t.DisplayName, a[2]), Tuple.Create(t.Email, a[3]) };
            if (a[1] != null)
                values.Add(Tuple.Create(t.Password, a[1]));
            return Update(db, t, t.Id, a[0], values.ToArray());
        }

        /// <summary>Sec_CreateUser(name, displayName, passwordHash, salt, email): the new user's Id; no row when the name is taken.</summary>
        static object CreateUser(IDb db, object[] a)
        {
            var t = DbSchema.SystemUsers;
            var id = Guid.NewGuid();
            var count = new SqlSelect(t);
            count.Fields.Add(new SqlAggregateField("*", SqlAggregationType.Count));
            count.Where.Add(t.Name, SqlComparisonOperator.Equal, a[0]);
            if (db.ExecuteIntScalar(count) == 0)
            {
                var insert = new SqlInsert(t);
                insert.AddField(t.Id, id);
                insert.AddField(t.Name, a[0]);
                insert.AddField(t.DisplayName, a[1]);
                insert.AddField(t.Password, a[2]);
                insert.AddField(t.PasswordSalt, a[3]);
                insert.AddField(t.Email, a[4]);
                insert.AddField(t.IsLocked, false);
                insert.AddField(t.FailedLogOnCount, 0);
                db.ExecuteNonQuery(insert);
            }
            var select = new SqlSelect(t);
            select.AddField(t.Id);
            select.Where.Add(t.Id, SqlComparisonOperator.Equal, id);
            return select;
        }

        class Role
        {
            public Guid Id;
            public string Name;
        }

        static List<Role> UserRoles(IDb db, Guid userId, string key)
        {
            var select = new SqlSelect(DbSchema.Roles);
            select.AddField(DbSchema.Roles.Id);
            select.AddField(DbSchema.Roles.Name);
            select.Joins.Add(new SqlJoin(DbSchema.SystemUsersInRoles, DbSchema.SystemUsersInRoles.RoleId, DbSchema.Roles.Id));
            select.Where.Add(DbSchema.SystemUsersInRoles.UserId, SqlComparisonOperator.Equal, userId);
            if (key != null)
                select.Where.Add(DbSchema.Roles.UsersServiceKey, SqlComparisonOperator.Equal, key);
            var result = new List<Role>();
            using (var reader = db.CreateReader(select))
                while (reader.Read())
                    result.Add(new Role { Id = reader.GetGuid(0), Name = reader.GetString(1) });
            return result;
        }

        /// <summary>The roles as MembershipHelper reads them: Id, Name, OwnerId, ADGroups, ADRoots, Template, OwnerName.</summary>
        static ISqlClause Roles(IDb db, string key, Guid? userId, bool includeTemplates, string nameFilter, Guid? id = null)
        {
            var t = DbSchema.Roles;
            var select = new SqlSelect(t);
            foreach (var field in new[] { t.Id, t.Name, t.OwnerId, t.ADGroups, t.ADRoots, t.Template })
                select.AddField(field);
            select.AddField(DbSchema.SystemUsers.Name);
            select.Joins.Add(new SqlJoin(SqlJoinType.Left, DbSchema.SystemUsers, DbSchema.SystemUsers.Id, t.OwnerId));
            if (key != null)
                select.Where.Add(t.UsersServiceKey, SqlComparisonOperator.Equal, key);
            if (id != null)
                select.Where.Add(t.Id, SqlComparisonOperator.Equal, id.Value);
            if (!includeTemplates)
                select.Where.Add(t.Template, SqlComparisonOperator.Equal, false);
            if (nameFilter != null)
                select.Where.Add(new SqlText(t.Name + " LIKE {0} ESCAPE '\x7F'", nameFilter));
            if (userId != null)
            {
                select.Joins.Add(new SqlJoin(DbSchema.SystemUsersInRoles, DbSchema.SystemUsersInRoles.RoleId, t.Id));
                select.Where.Add(DbSchema.SystemUsersInRoles.UserId, SqlComparisonOperator.Equal, userId.Value);
            }
            select.Order.Add(new FieldOrder(t.Name, true));
            return select;
        }

        static Guid? RoleId(IDb db, string key, string name)
        {
            var select = new SqlSelect(DbSchema.Roles);
            select.AddField(DbSchema.Roles.Id);
            select.Where.Add(DbSchema.Roles.UsersServiceKey, SqlComparisonOperator.Equal, key);
            select.Where.Add(DbSchema.Roles.Name, SqlComparisonOperator.Equal, name);
            return db.ExecuteNScalar<Guid>(select);
        }

        /// <summary>
        /// Sec_CreateRole(name, key, ownerId, adGroups, adRoots, template, parentId, clone): 1, or 0 when the key has the name.
        /// The new role takes the parent role's rights that clone names: General its code and other GUID-keyed rights, Tags its tag and endpoint rights.
        /// </summary>
        static object CreateRole(IDb db, object[] a)
        {
            if (RoleId(db, (string)a[1], (string)a[0]) != null)
                return 0;
            var t = DbSchema.Roles;
            var id = Guid.NewGuid();
            var clone = (CloneRolePermissionTypes)Convert.ToInt32(a[7] ?? 0);
            if (a[6] != null)
            {
                if ((clone & CloneRolePermissionTypes.General) != 0)
                    CopyRights(db, DbSchema.RolesUidPermissions, a[6], id);
                if ((clone & CloneRolePermissionTypes.Tags) != 0)
                    CopyRights(db, DbSchema.RolesPermissions, a[6], id);
            }
            var insert = new SqlInsert(t);
            insert.AddField(t.Id, id);
            insert.AddField(t.Name, a[0]);
            insert.AddField(t.UsersServiceKey, a[1]);
            insert.AddField(t.OwnerId, a[2]);
            insert.AddField(t.ADGroups, a[3]);
            insert.AddField(t.ADRoots, a[4]);
            insert.AddField(t.Template, a[5]);
            return db.ExecuteNonQuery(insert);
        }

        static void CopyRights(IDb db, DbTable table, object fromRoleId, Guid toRoleId) =>
            db.ExecuteNonQuery(new SqlText("INSERT INTO " + table.TableName + " ([RoleId], [ElementId], [Type], [Value]) SELECT {0}, [ElementId], [Type], [Value] FROM "
                + table.TableName + " WHERE [RoleId] = {1}", toRoleId, fromRoleId));

        /// <summary>
        /// Sec_EditRole(id, name, adGroups, allowAutoRoles, adRoots, allowLdapTags, key): 1 when updated, 0 when the role is missing or
        /// another role of the key has the name. The directory groups are stored only while auto roles are allowed, the roots while LDAP tags are.
        /// </summary>
        static object EditRole(IDb db, object[] a)
        {
            var other = RoleId(db, (string)a[6], (string)a[1]);
            if (other != null && other != (Guid)a[0])
                return 0;
            var t = DbSchema.Roles;
            var values = new List<Tuple<SqlFieldName, object>> { Tuple.Create(t.Name, a[1]) };
            if ((bool)a[3])
                values.Add(Tuple.Create(t.ADGroups, a[2]));
            if ((bool)a[5])
                values.Add(Tuple.Create(t.ADRoots, a[4]));
            return Update(db, t, t.Id, a[0], values.ToArray());
        }

        /// <summary>
        /// Sec_CleanUpOnUserRemove(userId, adminRoleName, newOwnerId): drops the user's memberships, sessions and endpoint ownerships, and
        /// hands what the user owns to the new owner, or with none to a member of the admin role, else to nobody.
        /// </summary>
        static object CleanUpOnUserRemove(IDb db, object[] a)
        {
            var userId = (Guid)a[0];
            foreach (var table in new DbTable[] { DbSchema.SystemUsersInRoles, DbSchema.Sessions })
                Remove(db, table, table.GetFieldName("UserId"), userId);
            Remove(db, DbSchema.EndpointsOwners, DbSchema.EndpointsOwners.OwnerId, userId);
            var owner = a[2] ?? db.ExecuteScalar<Guid?>(new SqlText("SELECT m.[UserId] FROM [SystemUsersInRoles] m JOIN [Roles] r ON r.[Id] = m.[RoleId]"
                + " WHERE r.[Name] = {0} AND m.[UserId] <> {1} ORDER BY m.[UserId] LIMIT 1", a[1], userId));
            foreach (var table in new DbTable[] { DbSchema.Policies, DbSchema.PolicyLists, DbSchema.Reports, DbSchema.Roles, DbSchema.ServiceTasks, DbSchema.Tags, DbSchema.WorkflowRules })
                Update(db, table, table.GetFieldName("OwnerId"), userId, Tuple.Create(table.GetFieldName("OwnerId"), (object)owner?.ToString()));
            return 0;
        }

        /// <summary>
        /// Sec_SynchronizeADUsers(users, domain, false): stores the directory users of the domain by their Id (name, display name, path,
        /// e-mail, lock), found again; a console user stays one.
        /// </summary>
        static object SynchronizeADUsers(IDb db, object[] a)
        {
            var t = DbSchema.ActiveDirectoryUsers;
            foreach (SystemUser user in (IEnumerable<SystemUser>)a[0])
            {
                var consoleUser = user.ConsoleUser || db.ExecuteIntScalar(new SqlText("SELECT COUNT(*) FROM [ActiveDirectoryUsers] WHERE [Id] = {0} AND [ConsoleUser] = 1", user.Id)) > 0;
                Remove(db, t, t.Id, user.Id);
                var insert = new SqlInsert(t);
                insert.AddField(t.Id, user.Id);
                insert.AddField(t.Name, user.Name);
                insert.AddField(t.DisplayName, user.DisplayName);
                insert.AddField(t.Path, user.Path);
                insert.AddField(t.Email, user.Email);
                insert.AddField(t.IsLocked, user.IsLocked);
                insert.AddField(t.ConsoleUser, consoleUser);
                insert.AddField(t.Domain, a[1]);
                insert.AddField(t.NotFound, false);
                db.ExecuteNonQuery(insert);
            }
            return 0;
        }

        /// <summary>Sec_Set[Uid]PermissionByRoleName(key, roleName, elementId, type, value): the right of the key's role of the name.</summary>
        static object SetPermissionByRoleName(IDb db, bool uid, object[] a)
        {
            var roleId = RoleId(db, (string)a[0], (string)a[1]);
            return roleId == null ? 0 : SetPermission(db, uid, roleId.Value, a[2], Convert.ToInt32(a[3]), a[4]);
        }

        /// <summary>
        /// Sec_GetEndpointsWithTags(ids, tags, inheritDynamicTags): each endpoint of the ids (endpoints, or tags whose endpoints and
        /// sub-tags' endpoints count, 0 or none for all) with each tag it is in and their parent tags, or with a null tag when in none.
        /// The tags other than plain ones count only when their rights are inherited.
        /// </summary>
        static DataRowReader EndpointsWithTags(IDb db, IEnumerable<int> ids, bool tags, bool inheritDynamic)
        {
            var parents = new Dictionary<int, int?>();
            var plain = new HashSet<int>();
            using (var reader = db.CreateReader(new SqlText("SELECT [Id], [ParentId], IFNULL([Type], 0) FROM [Tags]")))
                while (reader.Read())
                {
                    parents[reader.GetInt(0)] = reader.GetNInt(1);
                    if (reader.GetInt(2) == (int)TagType.Simple)
                        plain.Add(reader.GetInt(0));
                }
            var memberships = new List<KeyValuePair<int, int>>();
            using (var reader = db.CreateReader(new SqlText("SELECT [EndpointId], [TagId] FROM [TagsEndpoints]")))
                while (reader.Read())
                    memberships.Add(new KeyValuePair<int, int>(reader.GetInt(0), reader.GetInt(1)));
            var all = new List<int>();
            using (var reader = db.CreateReader(new SqlText("SELECT [Id] FROM [Endpoints]")))
                while (reader.Read())
                    all.Add(reader.GetInt(0));

            Func<int, IEnumerable<int>> lineage = tag =>
            {
                var line = new List<int>();
                for (int? t = tag; t != null && parents.ContainsKey(t.Value) && !line.Contains(t.Value); t = parents[t.Value])
                    line.Add(t.Value);
                return line;
            };
            var endpoints = all;
            if (ids != null && !(tags && ids.Contains(0)))
                endpoints = tags
                    ? all.Where(e => memberships.Any(m => m.Key == e && lineage(m.Value).Any(ids.Contains))).ToList()
                    : all.Where(ids.Contains).ToList();

            var table = new DataTable();
            table.Columns.Add("EndpointId", typeof(int));
            table.Columns.Add("TagId", typeof(int));
            foreach (var endpoint in endpoints)
            {
                var endpointTags = memberships.Where(m => m.Key == endpoint && (inheritDynamic || plain.Contains(m.Value)))
                    .SelectMany(m => lineage(m.Value)).Distinct().ToList();
                if (endpointTags.Count == 0)
                    table.Rows.Add(endpoint, DBNull.Value);
                foreach (var tag in endpointTags)
                    table.Rows.Add(endpoint, tag);
            }
            return new DataRowReader(table.CreateDataReader());
        }

        /// <summary>Sec_DeleteRole(id, requiresRoleNotPopulated): 1, or 0 when it must be empty and is not.</summary>
        static object DeleteRole(IDb db, object[] a)
        {
            var members = new SqlSelect(DbSchema.SystemUsersInRoles);
            members.Fields.Add(new SqlAggregateField("*", SqlAggregationType.Count));
            members.Where.Add(DbSchema.SystemUsersInRoles.RoleId, SqlComparisonOperator.Equal, a[0]);
            if ((bool)a[1] && db.ExecuteIntScalar(members) > 0)
                return 0;
            foreach (var table in new DbTable[] { DbSchema.SystemUsersInRoles, DbSchema.RolesPermissions, DbSchema.RolesUidPermissions })
            {
                var delete = new SqlDelete(table);
                delete.Where.Add(table.GetFieldName("RoleId"), SqlComparisonOperator.Equal, a[0]);
                db.ExecuteNonQuery(delete);
            }
            var role = new SqlDelete(DbSchema.Roles);
            role.Where.Add(DbSchema.Roles.Id, SqlComparisonOperator.Equal, a[0]);
            return db.ExecuteNonQuery(role);
        }

        /// <summary>Sets (or, with a null value, removes) a role's right on an element.</summary>
        static int SetPermission(IDb db, bool uid, object roleId, object elementId, int type, object value)
        {
            DbTable table = uid ? (DbTable)DbSchema.RolesUidPermissions : DbSchema.RolesPermissions;
            var delete = new SqlDelete(table);
            delete.Where.Add(table.GetFieldName("RoleId"), SqlComparisonOperator.Equal, roleId);
            delete.Where.Add(table.GetFieldName("ElementId"), SqlComparisonOperator.Equal, elementId);
            delete.Where.Add(table.GetFieldName("Type"), SqlComparisonOperator.Equal, type);
            db.ExecuteNonQuery(delete);
            if (value == null)
                return 0;
            var insert = new SqlInsert(table);
            insert.AddField(table.GetFieldName("RoleId"), roleId);
            insert.AddField(table.GetFieldName("ElementId"), elementId);
            insert.AddField(table.GetFieldName("Type"), type);
            insert.AddField(table.GetFieldName("Value"), Convert.ToInt32(value));
            return db.ExecuteNonQuery(insert);
        }

        /// <summary>A role's rights of the type: (ElementId, Value), typed as the server gives them.</summary>
        static DataRowReader RolePermissions(IDb db, bool uid, Guid roleId, int type) =>
            Rows(uid, RoleRights(db, uid, roleId, type).Select(r => new[] { r.Key, r.Value }));

        static List<KeyValuePair<object, object>> RoleRights(IDb db, bool uid, Guid roleId, int type)
        {
            DbTable table = uid ? (DbTable)DbSchema.RolesUidPermissions : DbSchema.RolesPermissions;
            var select = new SqlSelect(table);
            select.AddField(table.GetFieldName("ElementId"));
            select.AddField(table.GetFieldName("Value"));
            select.Where.Add(table.GetFieldName("RoleId"), SqlComparisonOperator.Equal, roleId);
            select.Where.Add(table.GetFieldName("Type"), SqlComparisonOperator.Equal, type);
            var result = new List<KeyValuePair<object, object>>();
            using (var reader = db.CreateReader(select))
                while (reader.Read())
                    result.Add(new KeyValuePair<object, object>(uid ? (object)reader.GetGuid(0) : reader.GetInt(0), reader.GetNInt(1)));
            return result;
        }

        /// <summary>A user's rights of the type: (ElementId, the OR of its roles' values).</summary>
        static DataRowReader UserPermissions(IDb db, bool uid, Guid userId, string key, int type) =>
            Rows(uid, UserRights(db, uid, userId, key, type).Select(v => new object[] { v.Key, v.Value }));

        static Dictionary<object, int> UserRights(IDb db, bool uid, Guid userId, string key, int type)
        {
            var values = new Dictionary<object, int>();
            foreach (var role in UserRoles(db, userId, key))
                foreach (var right in RoleRights(db, uid, role.Id, type).Where(r => r.Value != null))
                {
                    values.TryGetValue(right.Key, out var value);
                    values[right.Key] = value | (int)right.Value;
                }
            return values;
        }

        /// <summary>Sec_GetUser[Uid]Permission(userId, key, elementId, type): the user's right on the element, null when none of its roles has one.</summary>
        static int? UserRight(IDb db, bool uid, Guid userId, string key, object elementId, int type) =>
            UserRights(db, uid, userId, key, type).TryGetValue(elementId, out var value) ? value : (int?)null;

        static DataRowReader Rows(bool uid, IEnumerable<object[]> rows)
        {
            var table = new DataTable();
            table.Columns.Add("ElementId", uid ? typeof(Guid) : typeof(int));
            table.Columns.Add("Value", typeof(int));
            foreach (var row in rows)
                table.Rows.Add(row[0], row[1] ?? DBNull.Value);
            return new DataRowReader(table.CreateDataReader());
        }

        static int AuditLog(IDb db, DateTime timestamp, object type, object host, object ipAddress, object user, object information)
        {
            var t = DbSchema.AuditLog;
            var insert = new SqlInsert(t);
            insert.AddField(t.Timestamp, timestamp);
            insert.AddField(t.Type, Convert.ToInt32(type));
            insert.AddField(t.Host, host);
            insert.AddField(t.IPAddress, ipAddress);
            insert.AddField(t.User, user);
            insert.AddField(t.Information, information);
            return db.ExecuteNonQuery(insert);
        }
    }
}

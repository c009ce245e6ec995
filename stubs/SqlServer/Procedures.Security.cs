// Stands in for the security procedures of the library's SQL Server database (Sec_*,
// func_Sec_GetRoleNameId, Data_AuditLog*): console users in SystemUsers, roles (per users-service
// key) in Roles, memberships in SystemUsersInRoles, a role's rights in RolesPermissions (tags,
// endpoints: by int id) and RolesUidPermissions (code rights: by GUID), the audit trail in AuditLog.
// A user's right is the OR of the rights its roles hold.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EvneNo.Console.Auditing;
using EvneNo.Console.Data;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;

namespace SqlServer
{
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

        static int Remove(IDb db, DbTable table, SqlFieldName key, object id, SqlFieldName key2, object id2)
        {
            var delete = new SqlDelete(table);
            delete.Where.Add(key, SqlComparisonOperator.Equal, id);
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
                select.Where.Add(new SqlSimpleClause(t.Name + " LIKE '" + nameFilter.Replace("'", "''") + "' ESCAPE '\x7F'"));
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

        /// <summary>Sec_CreateRole(name, key, ownerId, adGroups, adRoots, template, parentId, clone): 1, or 0 when the key has the name.</summary>
        static object CreateRole(IDb db, object[] a)
        {
            if (RoleId(db, (string)a[1], (string)a[0]) != null)
                return 0;
            var t = DbSchema.Roles;
            var insert = new SqlInsert(t);
            insert.AddField(t.Id, Guid.NewGuid());
            insert.AddField(t.Name, a[0]);
            insert.AddField(t.UsersServiceKey, a[1]);
            insert.AddField(t.OwnerId, a[2]);
            insert.AddField(t.ADGroups, a[3]);
            insert.AddField(t.ADRoots, a[4]);
            insert.AddField(t.Template, a[5]);
            return db.ExecuteNonQuery(insert);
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
        static DataRowReader UserPermissions(IDb db, bool uid, Guid userId, string key, int type)
        {
            var values = new Dictionary<object, int>();
            foreach (var role in UserRoles(db, userId, key))
                foreach (var right in RoleRights(db, uid, role.Id, type).Where(r => r.Value != null))
                {
                    values.TryGetValue(right.Key, out var value);
                    values[right.Key] = value | (int)right.Value;
                }
            return Rows(uid, values.Select(v => new object[] { v.Key, v.Value }));
        }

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

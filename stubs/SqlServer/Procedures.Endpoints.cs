// Stands in for the endpoint, tag, policy and client-task procedures of the library's SQL Server
// database (Console_*Policy*, Data_*Endpoint*, Data_*Tag*, Console_*ClientTask*, ...): endpoints
// and their addresses in Endpoints, EndpointsIps, EndpointsMacs; tags in Tags and TagsEndpoints;
// policies in Policies with their elements and associations; client tasks in ClientTasks and the
// clients' reports in ClientActivity.
using System;
using System.Collections.Generic;
using System.Linq;
using EvneNo;
using EvneNo.Console.Data;
using EvneNo.Console.Endpoints;
using EvneNo.Console.Policies;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;

namespace SqlServer
{
    static partial class EndpointsProcedures
    {
        public static void Register(IDictionary<string, StoredProcedure> procedures)
        {
            var p = DbSchema.Policies;
            procedures[DbSchema.SpConsoleCreatePolicy] = CreatePolicy;
            // One row always: a null id when the policy does not exist.
            procedures[DbSchema.SpConsoleGetPolicyOwner] = (db, a) =>
                new SqlSimpleClause("SELECT p.[Id], p.[OwnerId] FROM (SELECT 1) x LEFT JOIN [Policies] p ON p.[Id] = " + Literal(a[0].ToString()));
            procedures[DbSchema.SpConsoleRemovePolicy] = (db, a) =>
            {
                var name = Value<string>(db, p, p.Name, p.Id, a[0].ToString());
                foreach (var table in new DbTable[] { DbSchema.PolicyElements, DbSchema.PolicyAssociations })
                    Delete(db, table, table.GetFieldName("PolicyId"), a[0].ToString());
                var removed = Delete(db, p, p.Id, a[0].ToString());
                return new SqlSimpleClause("SELECT " + removed + ", " + Literal(name));
            };
            procedures[DbSchema.SpConsoleFixPolicyPriorities] = FixPolicyPriorities;
            procedures[DbSchema.SpManagementClonePolicyData] = (db, a) =>
            {
                var definition = Value<string>(db, p, p.Definition, p.Id, a[0].ToString());
                var update = new SqlUpdate(p);
                update.AddField(p.Definition, definition);
                update.AddField(p.Version, a[3] ?? EvneNo.Client.Common.VersionHelper.GetNewVersion());
                update.Where.Add(p.Id, SqlComparisonOperator.Equal, a[1].ToString());
                return db.ExecuteNonQuery(update);
            };
            procedures[DbSchema.SpConsoleAddPolicyAssociations] = (db, a) =>
            {
                var t = DbSchema.PolicyAssociations;
                foreach (var pair in (IEnumerable<Pair<int, int>>)a[1])
                {
                    var delete = new SqlDelete(t);
                    delete.Where.Add(t.PolicyId, SqlComparisonOperator.Equal, a[0].ToString());
                    delete.Where.Add(t.ElementId, SqlComparisonOperator.Equal, pair.First);
                    delete.Where.Add(t.Type, SqlComparisonOperator.Equal, pair.Second);
                    db.ExecuteNonQuery(delete);
                    Insert(db, t, t.PolicyId, a[0].ToString(), t.ElementId, pair.First, t.Type, pair.Second);
                }
                return 0;
            };
            // Marks the endpoints the policy is associated with (directly or by a tag; tag 0 is all).
            procedures[DbSchema.SpDataSetRecalculationByPolicy] = (db, a) =>
            {
                var state = (int)((bool)a[1] ? EndpointStates.RecalculatePolicies : EndpointStates.HasPolicies);
                var t = DbSchema.PolicyAssociations;
                var endpoints = "SELECT [ElementId] FROM [PolicyAssociations] WHERE [PolicyId] = @p0 AND [Type] = " + (int)DataAssociationType.Endpoint
                    + " UNION SELECT [EndpointId] FROM [TagsEndpoints] WHERE [TagId] IN (SELECT [ElementId] FROM [PolicyAssociations] WHERE [PolicyId] = @p0 AND [Type] = " + (int)DataAssociationType.Tag + ")"
                    + " UNION SELECT [Id] FROM [Endpoints] WHERE EXISTS (SELECT 1 FROM [PolicyAssociations] WHERE [PolicyId] = @p0 AND [ElementId] = 0 AND [Type] = " + (int)DataAssociationType.Tag + ")";
                return db.ExecuteNonQuery(new SqlSimpleClause(("UPDATE [Endpoints] SET [State] = IFNULL([State], 0) | " + state + " WHERE [Id] IN (" + endpoints + ")").Replace("@p0", Literal(a[0].ToString()))));
            };
            procedures[DbSchema.SpDataChangeEndpointState] = (db, a) => ChangeState(db, "[Id] = " + Convert.ToInt32(a[0]), a);
            procedures[DbSchema.SpDataChangeEndpointsState] = (db, a) => ChangeState(db, Convert.ToInt32(a[0]) == 0 ? "1 = 1" : "[Id] IN (SELECT [EndpointId] FROM [TagsEndpoints] WHERE [TagId] = " + Convert.ToInt32(a[0]) + ")", a);
            procedures[DbSchema.SpConsoleInsertIPAddresses] = (db, a) =>
            {
                var t = DbSchema.EndpointsIps;
                var existing = EndpointsDataHandler.SelectIps(db, (int)a[0]).Select(i => i.ToString()).ToList();
                foreach (var ip in ((IEnumerable<IPOctets>)a[1]).Where(i => !existing.Contains(i.ToString())))
                    Insert(db, t, t.EndpointId, a[0], t.Octet1, ip.Octet1, t.Octet2, ip.Octet2, t.Octet3, ip.Octet3, t.Octet4, ip.Octet4, t.IsDefault, false, t.IsAuto, a[2]);
                return 0;
            };
            procedures[DbSchema.SpConsoleInsertMacAddresses] = (db, a) =>
            {
                var t = DbSchema.EndpointsMacs;
                var existing = EndpointsDataHandler.SelectMacs(db, (int)a[0]).Select(m => m.ToString()).ToList();
                foreach (var mac in ((IEnumerable<byte[]>)a[1]).Where(m => !existing.Contains(ConversionHelper.MacAddressToString(m))))
                    Insert(db, t, t.EndpointId, a[0], t.MacAddress, mac, t.IsDefault, false, t.IsAuto, a[2]);
                return 0;
            };
            procedures[DbSchema.SpDataAddClientActivityEntry] = AddClientActivityEntry;
            procedures[DbSchema.SpConsoleCreateClientTask] = (db, a) =>
            {
                var t = DbSchema.ClientTasks;
                var id = Guid.NewGuid();
                Insert(db, t, t.Id, id.ToString(), t.Name, a[0], t.Definition, a[1], t.Type, Convert.ToInt32(a[2]), t.PolicyLink, a[3]?.ToString(), t.DiscoveryTeamId, a[4], t.DistributedSearchType, Convert.ToInt32(a[5]));
                return id;
            };
            procedures[DbSchema.SpConsoleUpdatePolicyDatabase] = (db, a) => UpdateListItem(db, DbSchema.PolicyDatabases, PolicyListType.Databases, a[0], (Guid)a[1],
                DbSchema.PolicyDatabases.Connection, EncryptionHelper.EncryptData((string)a[2], (string)a[3]), (string)a[2]);
            procedures[DbSchema.SpConsoleUpdateSharePointSite] = (db, a) => UpdateListItem(db, DbSchema.PolicySharePointSites, PolicyListType.SharePointSites, a[0], (Guid)a[1],
                DbSchema.PolicySharePointSites.Url, (string)a[2], (string)a[2], Secrets(DbSchema.PolicySharePointSites.User, a[3], DbSchema.PolicySharePointSites.Password, a[4], (bool)a[5] || a[0] == null, (string)a[6]));
            procedures[DbSchema.SpConsoleUpdatePolicyRemoteComputer] = (db, a) =>
            {
                var t = DbSchema.PolicyRemoteComputers;
                var order = db.ExecuteIntScalar(new SqlSimpleClause("SELECT IFNULL(MAX([SortOrder]), 0) + 1 FROM [PolicyRemoteComputers] WHERE [PolicyListId] = " + Literal(EnsureList(db, (Guid)a[1], PolicyListType.RemoteComputers))));
                var more = Secrets(t.User, a[5], t.Password, a[6], (bool)a[7] || a[0] == null, (string)a[8]).Concat(new object[] { t.Type, Convert.ToInt32(a[3]), t.Mode, Convert.ToInt32(a[4]), t.ContextId, a[9] });
                return UpdateListItem(db, t, PolicyListType.RemoteComputers, a[0], (Guid)a[1], t.Address, (string)a[2], (string)a[2], (a[0] == null ? more.Concat(new object[] { t.SortOrder, order }) : more).ToArray());
            };
            // Swaps the item's SortOrder with that of its neighbour in the list, the next one up (increase) or down.
            procedures[DbSchema.SpConsoleMovePolicyRemoteComputer] = (db, a) =>
            {
                var item = "SELECT {0} FROM [PolicyRemoteComputers] WHERE [Id] = " + Convert.ToInt64(a[0]);
                var neighbour = db.ExecuteNIntScalar(new SqlSimpleClause("SELECT [Id] FROM [PolicyRemoteComputers] n WHERE [PolicyListId] = (" + string.Format(item, "[PolicyListId]")
                    + ") AND [SortOrder] " + ((bool)a[1] ? "> " : "< ") + "(" + string.Format(item, "[SortOrder]") + ") ORDER BY [SortOrder] " + ((bool)a[1] ? "ASC" : "DESC") + " LIMIT 1"));
                return neighbour == null ? 0 : db.ExecuteNonQuery(new SqlSimpleClause("UPDATE [PolicyRemoteComputers] SET [SortOrder] = (SELECT SUM([SortOrder]) FROM [PolicyRemoteComputers] WHERE [Id] IN ("
                    + Convert.ToInt64(a[0]) + ", " + neighbour + ")) - [SortOrder] WHERE [Id] IN (" + Convert.ToInt64(a[0]) + ", " + neighbour + ")"));
            };
            procedures[DbSchema.SpConsoleRemovePolicyDatabases] = (db, a) => RemoveListItems(db, DbSchema.PolicyDatabases, (IEnumerable<long>)a[0], (Guid)a[1]);
            procedures[DbSchema.SpDataEnsureTag] = EnsureTag;
            procedures[DbSchema.SpDataTagEndpointByMAC] = (db, a) => TagEndpoints(db, (int)a[1], "SELECT [EndpointId] FROM [EndpointsMacs] WHERE [MacAddress] = X'" + BitConverter.ToString((byte[])a[0]).Replace("-", "") + "'");
            procedures[DbSchema.SpDataTagEndpointByIP] = (db, a) => TagEndpoints(db, (int)a[4], "SELECT [EndpointId] FROM [EndpointsIps] WHERE [Octet1] = " + Convert.ToInt32(a[0])
                + " AND [Octet2] = " + Convert.ToInt32(a[1]) + " AND [Octet3] = " + Convert.ToInt32(a[2]) + " AND [Octet4] = " + Convert.ToInt32(a[3]));
            procedures[DbSchema.SpDataTagEndpointByName] = (db, a) => TagEndpoints(db, (int)a[1], "SELECT [Id] AS [EndpointId] FROM [Endpoints] WHERE [Name] = " + Literal((string)a[0]) + " COLLATE NOCASE");
            // The tag holds the endpoints with an address in the range (as numbers); the count of them.
            procedures[DbSchema.SpDataUpdateEndpointsInTagIP] = (db, a) =>
            {
                db.ExecuteNonQuery(new SqlSimpleClause("DELETE FROM [TagsEndpoints] WHERE [TagId] = " + Convert.ToInt32(a[0])));
                return new SqlSimpleClause("SELECT " + TagEndpoints(db, Convert.ToInt32(a[0]), "SELECT [EndpointId] FROM [EndpointsIps] WHERE (([Octet1] << 24) + ([Octet2] << 16) + ([Octet3] << 8) + [Octet4]) BETWEEN "
                    + Convert.ToInt64(a[1]) + " AND " + Convert.ToInt64(a[2])));
            };
            // 1 when a policy is associated with the tag or with all endpoints (tag 0).
            procedures[DbSchema.SpDataHasTagPolicy] = (db, a) => new SqlSimpleClause("SELECT EXISTS (SELECT 1 FROM [PolicyAssociations] WHERE [Type] = "
                + (int)DataAssociationType.Tag + " AND [ElementId] IN (0, " + Convert.ToInt32(a[0]) + "))");
            procedures[DbSchema.SpDataEnsureEndpointInTag] = EnsureEndpointInTag;
            // Data_EnsureTagInTag(id, parentId, name, directoryId): the tag of the id, else the parent's sub-tag of the directory id, made when missing.
            procedures[DbSchema.SpDataEnsureTagInTag] = (db, a) =>
            {
                var t = DbSchema.Tags;
                var id = a[0] != null ? (int?)Convert.ToInt32(a[0]) : db.ExecuteNIntScalar(new SqlSimpleClause("SELECT [Id] FROM [Tags] WHERE [ParentId] = " + Convert.ToInt32(a[1])
                    + " AND [ActiveDirectoryId] = " + Literal(a[3]?.ToString())));
                if (id == null)
                    return Insert(db, t, t.ParentId, a[1], t.Name, a[2], t.ActiveDirectoryId, a[3]?.ToString(), t.Type, (int)TagType.Simple);
                db.ExecuteNonQuery(new SqlSimpleClause("UPDATE [Tags] SET [Name] = " + Literal((string)a[2]) + " WHERE [Id] = " + id));
                return id;
            };
            procedures[DbSchema.SpDataOnTaskUpdated] = (db, a) => 0;
            // The tasks of the type that reach the endpoint through a policy: task id, the endpoint's last state, policy id.
            procedures[DbSchema.SpConsoleGetClientTasks] = (db, a) => new SqlSimpleClause(
                "SELECT t.[Id], (SELECT c.[State] FROM [ClientActivity] c WHERE c.[ClientTaskId] = t.[Id] AND c.[EndpointId] = " + Convert.ToInt32(a[1]) + " ORDER BY c.[Timestamp] DESC LIMIT 1), e.[PolicyId]"
                + " FROM [ClientTasks] t JOIN [PolicyElements] e ON e.[ElementId] = t.[Id] AND e.[Type] = " + (int)EvneNo.Console.Policies.PolicyElementType.ClientTask
                + " WHERE t.[Type] = " + Convert.ToInt32(a[0]) + " AND EXISTS (SELECT 1 FROM [PolicyAssociations] s WHERE s.[PolicyId] = e.[PolicyId] AND (s.[Type] = " + (int)DataAssociationType.Endpoint + " AND s.[ElementId] = " + Convert.ToInt32(a[1])
                + " OR s.[Type] = " + (int)DataAssociationType.Tag + " AND (s.[ElementId] = 0 OR s.[ElementId] IN (SELECT [TagId] FROM [TagsEndpoints] WHERE [EndpointId] = " + Convert.ToInt32(a[1]) + "))))");
        }

        /// <summary>The list of the type that the policy holds, made when missing.</summary>
        static string EnsureList(IDb db, Guid policyId, PolicyListType type)
        {
            var id = db.ExecuteScalar<string>(new SqlSimpleClause("SELECT l.[Id] FROM [PolicyLists] l JOIN [PolicyElements] e ON e.[ElementId] = l.[Id] AND e.[Type] = "
                + (int)PolicyElementType.PolicyList + " WHERE e.[PolicyId] = " + Literal(policyId.ToString()) + " AND l.[Type] = " + (int)type));
            if (id != null)
                return id;
            var list = PoliciesDataHandler.CreatePolicyList(db, type.ToString(), type);
            PoliciesDataHandler.AddPolicyElement(db, policyId, list, PolicyElementType.PolicyList, false);
            return list.ToString();
        }

        /// <summary>
        /// Console_UpdatePolicy*(id, policyId, value, ...): inserts (no id) or updates the item of the policy's list, its value
        /// stored encrypted (or plain, when stored is plain) with the further (field, value) pairs; the item's id and list id,
        /// or a null id when another item of the list holds the same value.
        /// </summary>
        static object UpdateListItem(IDb db, DbTableWithId table, PolicyListType type, object id, Guid policyId, SqlFieldName field, string stored, string plain, params object[] more)
        {
            var list = EnsureList(db, policyId, type);
            var listField = table.GetFieldName("PolicyListId");
            var others = new SqlSelect(table);
            others.Fields.Add(stored == plain ? new SqlSelectField(field) : new SqlDecryptSelectField(field, null, true));
            others.Where.Add(listField, SqlComparisonOperator.Equal, list);
            if (id != null)
                others.Where.Add(table.Id, SqlComparisonOperator.NotEqual, id);
            var values = new List<string>();
            using (var reader = db.CreateReader(others))
                while (reader.Read())
                    values.Add(reader.GetString(0));
            if (values.Contains(plain))
                return new SqlSimpleClause("SELECT NULL, " + Literal(list));
            if (id == null)
                id = Insert(db, table, new object[] { listField, list, field, stored }.Concat(more).ToArray());
            else
            {
                var update = new SqlUpdate(table);
                update.AddField(field, stored);
                for (var i = 0; i < more.Length; i += 2)
                    update.AddField((SqlFieldName)more[i], more[i + 1]);
                update.Where.Add(table.Id, SqlComparisonOperator.Equal, id);
                update.Where.Add(listField, SqlComparisonOperator.Equal, list);
                if (db.ExecuteNonQuery(update) == 0)
                    list = null;
            }
            return new SqlSimpleClause("SELECT " + Convert.ToInt64(id) + ", " + Literal(list));
        }

        /// <summary>Console_RemovePolicy*(ids, policyId): removes the items from the policy's lists; the ids of the lists changed.</summary>
        static object RemoveListItems(IDb db, DbTableWithId table, IEnumerable<long> ids, Guid policyId)
        {
            var lists = "SELECT [ElementId] FROM [PolicyElements] WHERE [PolicyId] = " + Literal(policyId.ToString()) + " AND [Type] = " + (int)PolicyElementType.PolicyList;
            var where = " WHERE [Id] IN (" + string.Join(", ", ids.DefaultIfEmpty(-1)) + ") AND [PolicyListId] IN (" + lists + ")";
            var changed = new List<string>();
            using (var reader = db.CreateReader(new SqlSimpleClause("SELECT DISTINCT [PolicyListId] FROM " + table.TableName + where)))
                while (reader.Read())
                    changed.Add(reader.GetString(0));
            db.ExecuteNonQuery(new SqlSimpleClause("DELETE FROM " + table.TableName + where));
            return new SqlSimpleClause(changed.Count == 0 ? "SELECT NULL WHERE 0" : string.Join(" UNION ALL ", changed.Select(c => "SELECT " + Literal(c))));
        }

        /// <summary>Data_EnsureTag(name, ownerRoleName, parentId): the id of the tag of the name under the parent, and whether it was made now.</summary>
        static object EnsureTag(IDb db, object[] a)
        {
            var t = DbSchema.Tags;
            var select = Select(t, t.Id, t.Name, a[0]);
            select.Where.Add(t.ParentId, a[2] == null ? SqlComparisonOperator.IsNull : SqlComparisonOperator.Equal, a[2]);
            var id = db.ExecuteNIntScalar(select);
            var created = id == null;
            if (created)
                id = Insert(db, t, t.Name, a[0], t.ParentId, a[2], t.Type, (int)TagType.Simple);
            return new SqlSimpleClause("SELECT " + id + ", " + (created ? 1 : 0));
        }

        /// <summary>Adds the endpoints of the select (of [EndpointId]) to the tag; the count of them.</summary>
        static int TagEndpoints(IDb db, int tagId, string endpoints)
        {
            db.ExecuteNonQuery(new SqlSimpleClause("INSERT INTO [TagsEndpoints] ([TagId], [EndpointId]) SELECT DISTINCT " + tagId + ", x.[EndpointId] FROM (" + endpoints
                + ") x WHERE NOT EXISTS (SELECT 1 FROM [TagsEndpoints] t WHERE t.[TagId] = " + tagId + " AND t.[EndpointId] = x.[EndpointId])"));
            return db.ExecuteIntScalar(new SqlSimpleClause("SELECT COUNT(DISTINCT [EndpointId]) FROM (" + endpoints + ")"));
        }

        /// <summary>
        /// Data_EnsureEndpointInTag(tagId, name, ownerId, email, updateEmail, directoryId, directoryPath, autoNameUpdate): the endpoint of
        /// the directory id (else of the name, else a new one) with its directory data, owner and e-mail, put into the tag; its id.
        /// </summary>
        static object EnsureEndpointInTag(IDb db, object[] a)
        {
            var e = DbSchema.Endpoints;
            var id = db.ExecuteNIntScalar(new SqlSimpleClause("SELECT [Id] FROM [Endpoints] WHERE [ActiveDirectoryId] = " + Literal(a[5]?.ToString())))
                ?? db.ExecuteNIntScalar(new SqlSimpleClause("SELECT [Id] FROM [Endpoints] WHERE [Name] = " + Literal((string)a[1]) + " COLLATE NOCASE"))
                ?? Insert(db, e, e.Name, a[1], e.State, 0);
            var update = new SqlUpdate(e);
            update.AddField(e.ActiveDirectoryId, a[5]?.ToString());
            update.AddField(e.ActiveDirectoryPath, a[6]);
            if ((bool)a[7])
                update.AddField(e.Name, a[1]);
            if ((bool)a[4])
                update.AddField(e.Email, a[3]);
            update.Where.Add(e.Id, SqlComparisonOperator.Equal, id);
            db.ExecuteNonQuery(update);
            if (a[2] != null)
            {
                var o = DbSchema.EndpointsOwners;
                db.ExecuteNonQuery(new SqlSimpleClause("DELETE FROM [EndpointsOwners] WHERE [EndpointId] = " + id + " AND [IsAuto] = 1"));
                Insert(db, o, o.EndpointId, id, o.OwnerId, a[2].ToString(), o.IsAuto, true);
            }
            TagEndpoints(db, Convert.ToInt32(a[0]), "SELECT " + id + " AS [EndpointId]");
            return new SqlSimpleClause("SELECT " + id);
        }

        /// <summary>Console_CreatePolicy(name, version, definition, definitionVersion, priority, containerType, ownerId, description, sourcePolicyId): the new id; no priority puts it last.</summary>
        static object CreatePolicy(IDb db, object[] a)
        {
            var p = DbSchema.Policies;
            var id = Guid.NewGuid();
            var priority = a[4] ?? db.ExecuteIntScalar(new SqlSimpleClause("SELECT IFNULL(MAX([Priority]), -1) + 1 FROM [Policies] WHERE [Priority] >= 0"));
            Insert(db, p, p.Id, id.ToString(), p.Name, a[0], p.Version, a[1], p.Definition, a[2], p.DefinitionVersion, a[3], p.Priority, priority,
                p.ContainerType, Convert.ToInt32(a[5]), p.OwnerId, a[6]?.ToString(), p.Description, a[7], p.SourcePolicyId, a[8]?.ToString());
            return id;
        }

        /// <summary>Console_FixPolicyPriorities: numbers the ordinary policies' priorities 0, 1, ... in their order; the ids of those changed.</summary>
        static object FixPolicyPriorities(IDb db, object[] a)
        {
            var p = DbSchema.Policies;
            var select = new SqlSelect(p);
            select.AddField(p.Id);
            select.AddField(p.Priority);
            select.Where.Add(p.Priority, SqlComparisonOperator.GreaterOrEqual, 0);
            select.Order.Add(new FieldOrder(p.Priority));
            var rows = new List<Tuple<string, int>>();
            using (var reader = db.CreateReader(select))
                while (reader.Read())
                    rows.Add(Tuple.Create(reader.GetString(0), reader.GetInt(1)));
            var changed = new List<string>();
            for (var i = 0; i < rows.Count; i++)
            {
                if (rows[i].Item2 == i)
                    continue;
                var update = new SqlUpdate(p);
                update.AddField(p.Priority, i);
                update.Where.Add(p.Id, SqlComparisonOperator.Equal, rows[i].Item1);
                db.ExecuteNonQuery(update);
                changed.Add(rows[i].Item1);
            }
            return new SqlSimpleClause(changed.Count == 0 ? "SELECT NULL WHERE 0" : string.Join(" UNION ALL ", changed.Select(c => "SELECT " + Literal(c))));
        }

        /// <summary>Data_ChangeEndpoint[s]State(id, toSet, toClear, onlyRegistered).</summary>
        static object ChangeState(IDb db, string condition, object[] a) => db.ExecuteNonQuery(new SqlSimpleClause(
            "UPDATE [Endpoints] SET [State] = (IFNULL([State], 0) | " + Convert.ToInt32(a[1]) + ") & ~" + Convert.ToInt32(a[2])
            + " WHERE " + condition + ((bool)a[3] ? " AND [RegisteredId] IS NOT NULL" : string.Empty)));

        /// <summary>
        /// Data_AddClientActivityEntry(registeredId, state, timestamp, taskId, code, contextId, information, unique, setLockTimeout, maxHistory):
        /// 0 (Success) when stored; 2 (EndpointNotFound) when no endpoint is registered under the id. A unique entry replaces the task's earlier ones; the endpoint keeps the newest maxHistory.
        /// </summary>
        static object AddClientActivityEntry(IDb db, object[] a)
        {
            var endpointId = db.ExecuteNIntScalar(Select(DbSchema.Endpoints, DbSchema.Endpoints.Id, DbSchema.Endpoints.RegisteredId, a[0].ToString()));
            if (endpointId == null)
                return 2;
            var t = DbSchema.ClientActivity;
            if ((bool)a[7] && a[3] != null)
                db.ExecuteNonQuery(new SqlSimpleClause("DELETE FROM [ClientActivity] WHERE [EndpointId] = " + endpointId + " AND [ClientTaskId] = " + Literal(a[3].ToString())));
            Insert(db, t, t.EndpointId, endpointId, t.State, Convert.ToInt32(a[1]), t.Timestamp, a[2], t.ClientTaskId, a[3]?.ToString(), t.Code, Convert.ToInt32(a[4]), t.Information, a[6]);
            db.ExecuteNonQuery(new SqlSimpleClause("DELETE FROM [ClientActivity] WHERE [EndpointId] = " + endpointId + " AND [Id] NOT IN (SELECT [Id] FROM [ClientActivity] WHERE [EndpointId] = "
                + endpointId + " ORDER BY [Timestamp] DESC, [Id] DESC LIMIT " + Math.Max(0, Convert.ToInt32(a[9])) + ")"));
            return 0;
        }

        /// <summary>A text or null as an SQL literal.</summary>
        internal static string Literal(string value) => value == null ? "NULL" : "'" + value.Replace("'", "''") + "'";

        internal static SqlSelect Select(DbTable table, SqlFieldName field, SqlFieldName key, object value)
        {
            var select = new SqlSelect(table);
            select.AddField(field);
            select.Where.Add(key, SqlComparisonOperator.Equal, value);
            return select;
        }

        internal static T Value<T>(IDb db, DbTable table, SqlFieldName field, SqlFieldName key, object value) => db.ExecuteScalar<T>(Select(table, field, key, value));

        internal static int Delete(IDb db, DbTable table, SqlFieldName key, object value)
        {
            var delete = new SqlDelete(table);
            delete.Where.Add(key, SqlComparisonOperator.Equal, value);
            return db.ExecuteNonQuery(delete);
        }

        /// <summary>The user and (when it is to be updated, or the item is new) the password as (field, value) pairs, stored encrypted.</summary>
        static object[] Secrets(SqlFieldName userField, object user, SqlFieldName passwordField, object password, bool updatePassword, string passphrase) =>
            new object[] { userField, user == null ? null : EncryptionHelper.EncryptData((string)user, passphrase) }
                .Concat(updatePassword ? new object[] { passwordField, password == null ? null : EncryptionHelper.EncryptData((string)password, passphrase) } : new object[0]).ToArray();

        /// <summary>Inserts a row of (field, value) pairs; the new rowid.</summary>
        internal static int Insert(IDb db, DbTable table, params object[] fieldsAndValues)
        {
            var insert = new SqlInsert(table);
            for (var i = 0; i < fieldsAndValues.Length; i += 2)
                insert.AddField((SqlFieldName)fieldsAndValues[i], fieldsAndValues[i + 1]);
            db.ExecuteNonQuery(insert);
            return db.ExecuteIntScalar(new SqlSimpleClause("SELECT last_insert_rowid()"));
        }
    }
}

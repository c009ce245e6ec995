// Stands in for the policy list procedures of the library's SQL Server database that the policy item
// services call (Console_UpdatePolicy{WebSite,ExchangeServer,CustomFolder,CloudStorage},
// Console_RemovePolicy{WebSites,ExchangeServers,CustomFolders,CloudStorages,SharePointSites,RemoteComputers}),
// the global Exchange server list (Console_UpdateExchangeServers) and Console_CanAssociateUnmanagedEndpoints:
// items in the Policy* list tables under the policy's lists, servers in ExchangeServers.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EvneNo.Console.Data;
using EvneNo.Console.Policies;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;

namespace SqlServer
{
    static partial class EndpointsProcedures
    {
        public static void RegisterPolicyLists(IDictionary<string, StoredProcedure> procedures)
        {
            var w = DbSchema.PolicyWebSites;
            procedures[DbSchema.SpConsoleUpdatePolicyWebSite] = (db, a) => UpdateListItem(db, w, PolicyListType.WebSites, a[0], (Guid)a[1],
                new object[] { w.Url, a[2], w.Type, Convert.ToInt32(a[5]) }, Secrets(w.User, a[3], w.Password, a[4], (bool)a[6] || a[0] == null, (string)a[7]));
            var x = DbSchema.PolicyExchangeServers;
            procedures[DbSchema.SpConsoleUpdatePolicyExchangeServer] = (db, a) => UpdateListItem(db, x, PolicyListType.ExchangeServers, a[0], (Guid)a[1],
                new object[] { x.ExchangeServerId, Convert.ToInt32(a[2]), x.Mailbox, a[3] });
            // The last argument tells an import from an edit; either way a duplicate gives a null id, which an import skips.
            var f = DbSchema.PolicyCustomFolders;
            procedures[DbSchema.SpConsoleUpdatePolicyCustomFolder] = (db, a) => UpdateListItem(db, f, PolicyListType.CustomFolders, a[0], (Guid)a[1],
                new object[] { f.Path, a[2], f.Type, Convert.ToInt32(a[3]) });
            var c = DbSchema.PolicyCloudStorage;
            procedures[DbSchema.SpConsoleUpdatePolicyCloudStorage] = (db, a) => UpdateListItem(db, c, PolicyListType.CloudStorage, a[0], (Guid)a[1],
                new object[] { c.Provider, a[2].ToString(), c.UserAccount, a[3] });
            procedures[DbSchema.SpConsoleRemovePolicyWebSites] = (db, a) => RemoveListItems(db, w, (IEnumerable<long>)a[0], (Guid)a[1]);
            procedures[DbSchema.SpConsoleRemovePolicyExchangeServers] = (db, a) => RemoveListItems(db, x, (IEnumerable<long>)a[0], (Guid)a[1]);
            procedures[DbSchema.SpConsoleRemovePolicyCustomFolders] = (db, a) => RemoveListItems(db, f, (IEnumerable<long>)a[0], (Guid)a[1]);
            procedures[DbSchema.SpConsoleRemovePolicyCloudStorages] = (db, a) => RemoveListItems(db, c, (IEnumerable<long>)a[0], (Guid)a[1]);
            procedures[DbSchema.SpConsoleRemovePolicySharePointSites] = (db, a) => RemoveListItems(db, DbSchema.PolicySharePointSites, (IEnumerable<long>)a[0], (Guid)a[1]);
            procedures[DbSchema.SpConsoleRemovePolicyRemoteComputers] = (db, a) => RemoveListItems(db, DbSchema.PolicyRemoteComputers, (IEnumerable<long>)a[0], (Guid)a[1]);
            procedures[DbSchema.SpConsoleUpdateExchangeServers] = (db, a) => UpdateExchangeServers(db, (IEnumerable<ExchangeServerConfig>)a[0], (string)a[1]);
            procedures[DbSchema.SpConsoleCanAssociateUnmanagedEndpoints] = CanAssociateUnmanagedEndpoints;
        }

        /// <summary>
        /// Console_UpdatePolicy*(id, policyId, ...) of the lists whose item is told by several values (the key's (field, value)
        /// pairs): inserts (no id) or updates the item of the policy's list with the key and the further (field, value) pairs;
        /// the item's id and list id, or a null id when another item of the list has the same key.
        /// </summary>
        static object UpdateListItem(IDb db, DbTableWithId table, PolicyListType type, object id, Guid policyId, object[] key, params object[] more)
        {
            var list = EnsureList(db, policyId, type);
            var listField = table.GetFieldName("PolicyListId");
            var others = new SqlSelect(table);
            others.Fields.Add(new SqlAggregateField("*", SqlAggregationType.Count));
            others.Where.Add(listField, SqlComparisonOperator.Equal, list);
            for (var i = 0; i < key.Length; i += 2)
                others.Where.Add((SqlFieldName)key[i], key[i + 1] == null ? SqlComparisonOperator.IsNull : SqlComparisonOperator.Equal, key[i + 1]);
            if (id != null)
                others.Where.Add(table.Id, SqlComparisonOperator.NotEqual, id);
            var result = new DataTable();
            result.Columns.Add("Id", typeof(long));
            result.Columns.Add("PolicyListId", typeof(string));
            if (db.ExecuteIntScalar(others) > 0)
                id = null;
            else if (id == null)
                id = (long)Insert(db, table, new object[] { listField, list }.Concat(key).Concat(more).ToArray());
            else
            {
                var update = new SqlUpdate(table);
                var fields = key.Concat(more).ToArray();
                for (var i = 0; i < fields.Length; i += 2)
                    update.AddField((SqlFieldName)fields[i], fields[i + 1]);
                update.Where.Add(table.Id, SqlComparisonOperator.Equal, id);
                update.Where.Add(listField, SqlComparisonOperator.Equal, list);
                if (db.ExecuteNonQuery(update) == 0)
                    list = null;
            }
            result.Rows.Add(id ?? DBNull.Value, (object)list ?? DBNull.Value);
            return new DataRowReader(result.CreateDataReader());
        }

        /// <summary>
        /// Console_UpdateExchangeServers(servers, passphrase): the list becomes the Exchange servers. A server of the list
        /// with the id of a stored one updates it (its password only when it is to change), the others are added, and the
        /// stored servers not in the list go, with the policies' items that name them. User and password are kept encrypted.
        /// </summary>
        static object UpdateExchangeServers(IDb db, IEnumerable<ExchangeServerConfig> servers, string passphrase)
        {
            var t = DbSchema.ExchangeServers;
            var stored = new List<int>();
            var select = new SqlSelect(t);
            select.AddField(t.Id);
            using (var reader = db.CreateReader(select))
                while (reader.Read())
                    stored.Add(reader.GetInt(0));
            var kept = new List<int>();
            foreach (var server in servers)
            {
                var fields = new object[] { t.HostUrl, server.HostUrl, t.AdHost, server.AdHost, t.Type, (int)server.Type, t.LdapQuery, server.LdapQuery,
                    t.User, server.User == null ? null : EncryptionHelper.EncryptData(server.User, passphrase) };
                var password = server.PasswordHandler.GetPasswordToSave();
                password = password == null ? null : EncryptionHelper.EncryptData(password, passphrase);
                if (!stored.Contains(server.Id))
                {
                    kept.Add(Insert(db, t, fields.Concat(new object[] { t.Password, password }).ToArray()));
                    continue;
                }
                var update = new SqlUpdate(t);
                for (var i = 0; i < fields.Length; i += 2)
                    update.AddField((SqlFieldName)fields[i], fields[i + 1]);
                if (server.ChangePassword)
                    update.AddField(t.Password, password);
                update.Where.Add(t.Id, SqlComparisonOperator.Equal, server.Id);
                db.ExecuteNonQuery(update);
                kept.Add(server.Id);
            }
            foreach (var id in stored.Except(kept))
            {
                Delete(db, DbSchema.PolicyExchangeServers, DbSchema.PolicyExchangeServers.ExchangeServerId, id);
                Delete(db, t, t.Id, id);
            }
            return 0;
        }

        /// <summary>
        /// Console_CanAssociateUnmanagedEndpoints(policyId): the count of the policy's client tasks and the count of those a
        /// discovery team runs. Endpoints without a client are reached only by a discovery team, so the caller lets them be
        /// associated when the policy has tasks and a team runs each of them.
        /// </summary>
        static object CanAssociateUnmanagedEndpoints(IDb db, object[] a)
        {
            var t = DbSchema.ClientTasks;
            var e = DbSchema.PolicyElements;
            Func<bool, int> count = teamOnly =>
            {
                var select = new SqlSelect(t);
                select.Fields.Add(new SqlAggregateField("*", SqlAggregationType.Count));
                select.Joins.Add(new SqlJoin(e, e.ElementId, t.Id));
                select.Where.Add(e.PolicyId, SqlComparisonOperator.Equal, a[0].ToString());
                select.Where.Add(e.Type, SqlComparisonOperator.Equal, (int)PolicyElementType.ClientTask);
                if (teamOnly)
                    select.Where.Add(t.DiscoveryTeamId, SqlComparisonOperator.IsNotNull);
                return db.ExecuteIntScalar(select);
            };
            var result = new DataTable();
            result.Columns.Add("Tasks", typeof(int));
            result.Columns.Add("TeamTasks", typeof(int));
            result.Rows.Add(count(false), count(true));
            return new DataRowReader(result.CreateDataReader());
        }
    }
}

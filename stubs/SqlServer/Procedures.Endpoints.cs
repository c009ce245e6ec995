// Stands in for the endpoint, tag, policy and client-task procedures of the library's SQL Server
// database (Console_*Policy*, Data_*Endpoint*, Data_*Tag*, Console_*ClientTask*, ...): endpoints
// and their addresses in Endpoints, EndpointsIps, EndpointsMacs; tags in Tags and TagsEndpoints;
// policies in Policies with their elements and associations; client tasks in ClientTasks and the
// clients' reports in ClientActivity.
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using EvneNo;
using EvneNo.ClientSettings.Core;
using EvneNo.Console.Data;
using EvneNo.Console.Endpoints;
using EvneNo.Console.Policies;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;

namespace SqlServer
{
    static partial class EndpointsProcedures
    {
        static IDictionary<string, StoredProcedure> procedures;

        public static void Register(IDictionary<string, StoredProcedure> procedures)
        {
            EndpointsProcedures.procedures = procedures;
            var p = DbSchema.Policies;
            procedures[DbSchema.SpConsoleCreatePolicy] = CreatePolicy;
            // One row always: a null id when the policy does not exist.
            procedures[DbSchema.SpConsoleGetPolicyOwner] = (db, a) =>
                new SqlText("SELECT p.[Id], p.[OwnerId] FROM (SELECT 1) x LEFT JOIN [Policies] p ON p.[Id] = {0}", a[0].ToString());
            procedures[DbSchema.SpConsoleRemovePolicy] = (db, a) =>
            {
                var name = Value<string>(db, p, p.Name, p.Id, a[0].ToString());
                foreach (var table in new DbTable[] { DbSchema.PolicyElements, DbSchema.PolicyAssociations })
                    Delete(db, table, table.GetFieldName("PolicyId"), a[0].ToString());
                var removed = Delete(db, p, p.Id, a[0].ToString());
                return new SqlText("SELECT {0}, {1}", removed, name);
            };
            procedures[DbSchema.SpConsoleFixPolicyPriorities] = FixPolicyPriorities;
            // Management_ClonePolicyData(sourceId, targetId, containerType, version, scope, userId, serviceKey): the target's containers of the type
            // become the source's, its name, priority and id kept; unless the scope is SkipAssociations, it takes the source's associations too.
            procedures[DbSchema.SpManagementClonePolicyData] = (db, a) =>
            {
                var source = PoliciesDataHandler.LoadPolicy(db, (Guid)a[0]);
                var target = PoliciesDataHandler.LoadPolicy(db, (Guid)a[1]);
                var type = (ContainerTypes)Convert.ToInt32(a[2]);
                var index = target.Containers.FindIndex(c => c.ContainerType == type);
                target.Containers.RemoveAll(c => c.ContainerType == type);
                target.Containers.InsertRange(index < 0 ? target.Containers.Count : index, source.Containers.Where(c => c.ContainerType == type));
                target.Version = (long?)a[3] ?? EvneNo.Client.Common.VersionHelper.GetNewVersion();
                if ((PolicyCloneDataScope)Convert.ToInt32(a[4]) != PolicyCloneDataScope.SkipAssociations)
                    db.ExecuteNonQuery(new SqlText("INSERT INTO [PolicyAssociations] ([PolicyId], [ElementId], [Type]) SELECT {1}, s.[ElementId], s.[Type] FROM [PolicyAssociations] s WHERE s.[PolicyId] = {0}"
                        + " AND NOT EXISTS (SELECT 1 FROM [PolicyAssociations] t WHERE t.[PolicyId] = {1} AND t.[ElementId] = s.[ElementId] AND t.[Type] = s.[Type])", a[0].ToString(), a[1].ToString()));
                return PoliciesDataHandler.UpdatePolicy(db, target.Serialize(), target.Id, false, target.Version) ? 1 : 0;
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
                var endpoints = new SqlText("SELECT [ElementId] FROM [PolicyAssociations] WHERE [PolicyId] = {0} AND [Type] = {1}"
                    + " UNION SELECT [EndpointId] FROM [TagsEndpoints] WHERE [TagId] IN (SELECT [ElementId] FROM [PolicyAssociations] WHERE [PolicyId] = {0} AND [Type] = {2})"
                    + " UNION SELECT [Id] FROM [Endpoints] WHERE EXISTS (SELECT 1 FROM [PolicyAssociations] WHERE [PolicyId] = {0} AND [ElementId] = 0 AND [Type] = {2})",
                    a[0].ToString(), (int)DataAssociationType.Endpoint, (int)DataAssociationType.Tag);
                return db.ExecuteNonQuery(new SqlText("UPDATE [Endpoints] SET [State] = IFNULL([State], 0) | {0} WHERE [Id] IN ({1})", state, endpoints));
            };
            procedures[DbSchema.SpDataChangeEndpointState] = (db, a) => ChangeState(db, new SqlText("[Id] = {0}", Convert.ToInt32(a[0])), a);
            procedures[DbSchema.SpDataChangeEndpointsState] = (db, a) => ChangeState(db, Convert.ToInt32(a[0]) == 0 ? new SqlText("1 = 1") : new SqlText("[Id] IN (SELECT [EndpointId] FROM [TagsEndpoints] WHERE [TagId] = {0})", Convert.ToInt32(a[0])), a);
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
                var order = db.ExecuteIntScalar(new SqlText("SELECT IFNULL(MAX([SortOrder]), 0) + 1 FROM [PolicyRemoteComputers] WHERE [PolicyListId] = {0}", EnsureList(db, (Guid)a[1], PolicyListType.RemoteComputers)));
                var more = Secrets(t.User, a[5], t.Password, a[6], (bool)a[7] || a[0] == null, (string)a[8]).Concat(new object[] { t.Type, Convert.ToInt32(a[3]), t.Mode, Convert.ToInt32(a[4]), t.ContextId, a[9] });
                return UpdateListItem(db, t, PolicyListType.RemoteComputers, a[0], (Guid)a[1], t.Address, (string)a[2], (string)a[2], (a[0] == null ? more.Concat(new object[] { t.SortOrder, order }) : more).ToArray());
            };
            // Swaps the item's SortOrder with that of its neighbour in the list, the next one up (increase) or down.
            procedures[DbSchema.SpConsoleMovePolicyRemoteComputer] = (db, a) =>
            {
                var id = Convert.ToInt64(a[0]);
                var neighbour = db.ExecuteNIntScalar(new SqlText("SELECT n.[Id] FROM [PolicyRemoteComputers] n JOIN [PolicyRemoteComputers] i ON i.[Id] = {0} WHERE n.[PolicyListId] = i.[PolicyListId]"
                    + " AND n.[SortOrder] " + ((bool)a[1] ? "> " : "< ") + "i.[SortOrder] ORDER BY n.[SortOrder] " + ((bool)a[1] ? "ASC" : "DESC") + " LIMIT 1", id));
                return neighbour == null ? 0 : db.ExecuteNonQuery(new SqlText("UPDATE [PolicyRemoteComputers] SET [SortOrder] = (SELECT SUM([SortOrder]) FROM [PolicyRemoteComputers] WHERE [Id] IN ({0})) - [SortOrder] WHERE [Id] IN ({0})",
                    new[] { id, (long)neighbour }));
            };
            procedures[DbSchema.SpConsoleRemovePolicyDatabases] = (db, a) => RemoveListItems(db, DbSchema.PolicyDatabases, (IEnumerable<long>)a[0], (Guid)a[1]);
            procedures[DbSchema.SpDataEnsureTag] = EnsureTag;
            procedures[DbSchema.SpDataTagEndpointByMAC] = (db, a) => TagEndpoints(db, (int)a[1], new SqlText("SELECT [EndpointId] FROM [EndpointsMacs] WHERE [MacAddress] = {0}", (byte[])a[0]));
            procedures[DbSchema.SpDataTagEndpointByIP] = (db, a) => TagEndpoints(db, (int)a[4], new SqlText("SELECT [EndpointId] FROM [EndpointsIps] WHERE [Octet1] = {0} AND [Octet2] = {1} AND [Octet3] = {2} AND [Octet4] = {3}",
                Convert.ToInt32(a[0]), Convert.ToInt32(a[1]), Convert.ToInt32(a[2]), Convert.ToInt32(a[3])));
            procedures[DbSchema.SpDataTagEndpointByName] = (db, a) => TagEndpoints(db, (int)a[1], new SqlText("SELECT [Id] AS [EndpointId] FROM [Endpoints] WHERE [Name] = {0} COLLATE NOCASE", (string)a[0]));
            // The tag holds the endpoints with an address in the range (as numbers); the count of them.
            procedures[DbSchema.SpDataUpdateEndpointsInTagIP] = (db, a) =>
            {
                db.ExecuteNonQuery(new SqlText("DELETE FROM [TagsEndpoints] WHERE [TagId] = {0}", Convert.ToInt32(a[0])));
                return new SqlText("SELECT {0}", TagEndpoints(db, Convert.ToInt32(a[0]), new SqlText("SELECT [EndpointId] FROM [EndpointsIps] WHERE (([Octet1] << 24) + ([Octet2] << 16) + ([Octet3] << 8) + [Octet4]) BETWEEN {0} AND {1}",
                    Convert.ToInt64(a[1]), Convert.ToInt64(a[2]))));
            };
            // 1 when a policy is associated with the tag or with all endpoints (tag 0).
            procedures[DbSchema.SpDataHasTagPolicy] = (db, a) => new SqlText("SELECT EXISTS (SELECT 1 FROM [PolicyAssociations] WHERE [Type] = {0} AND [ElementId] IN (0, {1}))",
                (int)DataAssociationType.Tag, Convert.ToInt32(a[0]));
            procedures[DbSchema.SpDataEnsureEndpointInTag] = EnsureEndpointInTag;
            // Data_EnsureTagInTag(id, parentId, name, directoryId): the tag of the id, else the parent's sub-tag of the directory id, made when missing.
            procedures[DbSchema.SpDataEnsureTagInTag] = (db, a) =>
            {
                var t = DbSchema.Tags;
                var id = a[0] != null ? (int?)Convert.ToInt32(a[0]) : db.ExecuteNIntScalar(new SqlText("SELECT [Id] FROM [Tags] WHERE [ParentId] = {0} AND [ActiveDirectoryId] = {1}",
                    Convert.ToInt32(a[1]), a[3]?.ToString()));
                if (id == null)
                    return Insert(db, t, t.ParentId, a[1], t.Name, a[2], t.ActiveDirectoryId, a[3]?.ToString(), t.Type, (int)TagType.Simple);
                db.ExecuteNonQuery(new SqlText("UPDATE [Tags] SET [Name] = {0} WHERE [Id] = {1}", (string)a[2], id));
                return id;
            };
            // Data_OnTaskUpdated(taskId, teamRemoved, teamOptionsChanged): the endpoints of the task's policies recalculate them; a removed
            // or changed discovery team drops the task's distributed searches.
            procedures[DbSchema.SpDataOnTaskUpdated] = (db, a) =>
            {
                var policies = new List<string>();
                using (var reader = db.CreateReader(new SqlText("SELECT [PolicyId] FROM [PolicyElements] WHERE [ElementId] = {0} AND [Type] = {1}", a[0].ToString(), (int)PolicyElementType.ClientTask)))
                    while (reader.Read())
                        policies.Add(reader.GetString(0));
                foreach (var policy in policies)
                    procedures[DbSchema.SpDataSetRecalculationByPolicy](db, new object[] { policy, true });
                if ((bool)a[1] || (bool)a[2])
                {
                    var searches = new SqlText("SELECT [Id] FROM [RemoteSearches] WHERE [ClientTaskId] = {0}", a[0].ToString());
                    db.ExecuteNonQuery(new SqlText("DELETE FROM [RemoteSearchesPartsTargets] WHERE [RemoteSearchPartId] IN (SELECT [Id] FROM [RemoteSearchesParts] WHERE [RemoteSearchId] IN ({0}))", searches));
                    db.ExecuteNonQuery(new SqlText("DELETE FROM [RemoteSearchesParts] WHERE [RemoteSearchId] IN ({0})", searches));
                    db.ExecuteNonQuery(new SqlText("DELETE FROM [RemoteSearches] WHERE [Id] IN ({0})", searches));
                }
                return 0;
            };
            // The tasks of the type that reach the endpoint through a policy: task id, the endpoint's last state, policy id.
            procedures[DbSchema.SpConsoleGetClientTasks] = (db, a) => new SqlText(
                "SELECT t.[Id], (SELECT c.[State] FROM [ClientActivity] c WHERE c.[ClientTaskId] = t.[Id] AND c.[EndpointId] = {1} ORDER BY c.[Timestamp] DESC LIMIT 1), e.[PolicyId]"
                + " FROM [ClientTasks] t JOIN [PolicyElements] e ON e.[ElementId] = t.[Id] AND e.[Type] = {2}"
                + " WHERE t.[Type] = {0} AND EXISTS (SELECT 1 FROM [PolicyAssociations] s WHERE s.[PolicyId] = e.[PolicyId] AND (s.[Type] = {3} AND s.[ElementId] = {1}"
                + " OR s.[Type] = {4} AND (s.[ElementId] = 0 OR s.[ElementId] IN (SELECT [TagId] FROM [TagsEndpoints] WHERE [EndpointId] = {1}))))",
                Convert.ToInt32(a[0]), Convert.ToInt32(a[1]), (int)PolicyElementType.ClientTask, (int)DataAssociationType.Endpoint, (int)DataAssociationType.Tag);
            // Data_EnsureDefaultIP(endpointId, octet1..4): the address (added when missing) becomes the endpoint's default; with none, its first address when it has no default.
            procedures[DbSchema.SpDataEnsureDefaultIP] = (db, a) =>
            {
                var t = DbSchema.EndpointsIps;
                if (a[1] == null)
                    return EnsureSomeDefault(db, t.TableName, a[0]);
                var octets = a.Skip(1).Take(4).Select(o => (object)Convert.ToInt32(o)).ToArray();
                var match = new SqlText("[Octet1] = {0} AND [Octet2] = {1} AND [Octet3] = {2} AND [Octet4] = {3}", octets);
                return EnsureDefault(db, t.TableName, a[0], match, () => Insert(db, t, t.EndpointId, a[0], t.Octet1, octets[0], t.Octet2, octets[1], t.Octet3, octets[2], t.Octet4, octets[3], t.IsDefault, false, t.IsAuto, false));
            };
            // Data_EnsureDefaultMac(endpointId, address): the same for the endpoint's MAC addresses.
            procedures[DbSchema.SpDataEnsureDefaultMac] = (db, a) =>
            {
                var t = DbSchema.EndpointsMacs;
                if (a[1] == null)
                    return EnsureSomeDefault(db, t.TableName, a[0]);
                return EnsureDefault(db, t.TableName, a[0], new SqlText("[MacAddress] = {0}", (byte[])a[1]),
                    () => Insert(db, t, t.EndpointId, a[0], t.MacAddress, a[1], t.IsDefault, false, t.IsAuto, false));
            };
            procedures[DbSchema.SpConsoleRequestClientTask] = RequestClientTask;
            procedures[DbSchema.SpConsoleCancelClientTask] = CancelClientTask;
            // Data_UpdateEndpointsInTagByIds(tagId, toRemove, toAdd): the tag loses and gains the endpoints; the count of rows changed.
            procedures[DbSchema.SpDataUpdateEndpointsInTagByIds] = (db, a) =>
            {
                var tag = Convert.ToInt32(a[0]);
                var removed = db.ExecuteNonQuery(new SqlText("DELETE FROM [TagsEndpoints] WHERE [TagId] = {0} AND [EndpointId] IN ({1})", tag, ((IEnumerable<int>)a[1]).ToList()));
                var added = db.ExecuteNonQuery(new SqlText("INSERT INTO [TagsEndpoints] ([TagId], [EndpointId]) SELECT {0}, [Id] FROM [Endpoints] WHERE [Id] IN ({1})"
                    + " AND [Id] NOT IN (SELECT [EndpointId] FROM [TagsEndpoints] WHERE [TagId] = {0})", tag, ((IEnumerable<int>)a[2]).ToList()));
                return new SqlText("SELECT {0}", removed + added);
            };
            // func_Data_HasEndpointNewPolicies(id): 1 when a policy reaching the endpoint (directly, by its tags or by all) is not applied there at its version.
            procedures[DbSchema.FuncDataHasEndpointNewPolicies] = (db, a) => new SqlText("SELECT EXISTS (SELECT 1 FROM [Policies] p WHERE p.[Id] IN ("
                + "SELECT [PolicyId] FROM [PolicyAssociations] WHERE [Type] = {1} AND [ElementId] = {0}"
                + " UNION SELECT [PolicyId] FROM [PolicyAssociations] WHERE [Type] = {2} AND ([ElementId] = 0 OR [ElementId] IN (SELECT [TagId] FROM [TagsEndpoints] WHERE [EndpointId] = {0})))"
                + " AND NOT EXISTS (SELECT 1 FROM [PoliciesApplied] x WHERE x.[PolicyId] = p.[Id] AND x.[EndpointId] = {0} AND x.[Version] IS p.[Version]))",
                Convert.ToInt32(a[0]), (int)DataAssociationType.Endpoint, (int)DataAssociationType.Tag);
            SQLiteFunction.RegisterFunction(typeof(IPToInt));
            SQLiteFunction.RegisterFunction(typeof(MacToString));
        }

        /// <summary>Makes the endpoint's address of the condition (added when missing) its only default.</summary>
        static int EnsureDefault(IDb db, string table, object endpointId, ISqlClause match, Action add)
        {
            if (db.ExecuteIntScalar(new SqlText("SELECT COUNT(*) FROM " + table + " WHERE [EndpointId] = {0} AND {1}", endpointId, match)) == 0)
                add();
            return db.ExecuteNonQuery(new SqlText("UPDATE " + table + " SET [IsDefault] = CASE WHEN {1} THEN 1 ELSE 0 END WHERE [EndpointId] = {0}", endpointId, match));
        }

        /// <summary>Makes the endpoint's first address its default when none is.</summary>
        static int EnsureSomeDefault(IDb db, string table, object endpointId) => db.ExecuteNonQuery(new SqlText("UPDATE " + table + " SET [IsDefault] = 1 WHERE [Id] = "
            + "(SELECT MIN([Id]) FROM " + table + " WHERE [EndpointId] = {0}) AND NOT EXISTS (SELECT 1 FROM " + table + " WHERE [EndpointId] = {0} AND [IsDefault] = 1)", endpointId));

        /// <summary>
        /// Console_RequestClientTask(endpointId, allEndpoints, endpointIds, isProfileRequest, taskId, minClientVersion): the task's policy
        /// reaches the endpoints (all, or those of the ids) whose client is at least of the version (when one is given), and they have it to apply.
        /// A profile request's policy was held by a stand-in endpoint, which goes.
        /// </summary>
        static object RequestClientTask(IDb db, object[] a)
        {
            var policyId = db.ExecuteScalar<string>(new SqlText("SELECT [PolicyId] FROM [PolicyElements] WHERE [ElementId] = {0} AND [Type] = {1}", a[4].ToString(), (int)PolicyElementType.ClientTask));
            if (policyId == null)
                return 0;
            var holder = Convert.ToInt32(a[0]);
            var minVersion = a[5] == null ? null : new Version((string)a[5]);
            var targets = new List<int>();
            var select = new SqlText("SELECT e.[Id], d.[ClientVersion] FROM [Endpoints] e LEFT JOIN [EndpointDetails] d ON d.[RegisteredId] = e.[RegisteredId]"
                + ((bool)a[1] ? string.Empty : " WHERE e.[Id] IN ({0})"), ((IEnumerable<int>)a[2] ?? new int[0]).ToList());
            using (var reader = db.CreateReader(select))
                while (reader.Read())
                {
                    var version = reader.GetNString(1);
                    if ((bool)a[3] && reader.GetInt(0) == holder || minVersion != null && (string.IsNullOrEmpty(version) || new Version(version) < minVersion))
                        continue;
                    targets.Add(reader.GetInt(0));
                }
            var t = DbSchema.PolicyAssociations;
            foreach (var endpoint in targets)
                if (db.ExecuteIntScalar(new SqlText("SELECT COUNT(*) FROM [PolicyAssociations] WHERE [PolicyId] = {0} AND [ElementId] = {1} AND [Type] = {2}", policyId, endpoint, (int)DataAssociationType.Endpoint)) == 0)
                    Insert(db, t, t.PolicyId, policyId, t.ElementId, endpoint, t.Type, (int)DataAssociationType.Endpoint);
            if ((bool)a[3])
            {
                db.ExecuteNonQuery(new SqlText("DELETE FROM [PolicyAssociations] WHERE [PolicyId] = {0} AND [ElementId] = {1} AND [Type] = {2}", policyId, holder, (int)DataAssociationType.Endpoint));
                Delete(db, DbSchema.Endpoints, DbSchema.Endpoints.Id, holder);
            }
            return ChangeState(db, new SqlText("[Id] IN ({0})", targets), new object[] { null, (int)EndpointStates.HasPolicies, (int)EndpointStates.RecalculatePolicies, true });
        }

        /// <summary>
        /// Console_CancelClientTask(type, allEndpoints, endpointIds): the policies of the tasks of the type no longer reach the endpoints (all,
        /// or those of the ids), which recalculate theirs; a policy that reaches none goes with its tasks. True when any was cancelled.
        /// </summary>
        static object CancelClientTask(IDb db, object[] a)
        {
            var all = (bool)a[1];
            var ids = ((IEnumerable<int>)a[2] ?? new int[0]).ToList();
            var policies = new List<string>();
            using (var reader = db.CreateReader(new SqlText("SELECT DISTINCT e.[PolicyId] FROM [PolicyElements] e JOIN [ClientTasks] t ON t.[Id] = e.[ElementId] WHERE e.[Type] = {0} AND t.[Type] = {1}",
                (int)PolicyElementType.ClientTask, Convert.ToInt32(a[0]))))
                while (reader.Read())
                    policies.Add(reader.GetString(0));
            var cancelled = false;
            foreach (var policy in policies)
            {
                var reached = new SqlText("[PolicyId] = {0} AND ([Type] = {1} AND (" + (all ? "1 = 1" : "[ElementId] IN ({3})") + ")" + (all ? " OR [Type] = {2}" : string.Empty) + ")",
                    policy, (int)DataAssociationType.Endpoint, (int)DataAssociationType.Tag, ids);
                if (all)
                    procedures[DbSchema.SpDataSetRecalculationByPolicy](db, new object[] { policy, true });
                var removed = db.ExecuteNonQuery(new SqlText("DELETE FROM [PolicyAssociations] WHERE {0}", reached)) > 0;
                if (removed && !all)
                    ChangeState(db, new SqlText("[Id] IN ({0})", ids), new object[] { null, (int)EndpointStates.RecalculatePolicies, 0, false });
                cancelled |= removed;
                if (db.ExecuteIntScalar(new SqlText("SELECT COUNT(*) FROM [PolicyAssociations] WHERE [PolicyId] = {0}", policy)) == 0)
                {
                    db.ExecuteNonQuery(new SqlText("DELETE FROM [ClientTasks] WHERE [Id] IN (SELECT [ElementId] FROM [PolicyElements] WHERE [PolicyId] = {0} AND [Type] = {1})", policy, (int)PolicyElementType.ClientTask));
                    Delete(db, DbSchema.PolicyElements, DbSchema.PolicyElements.PolicyId, policy);
                    Delete(db, DbSchema.Policies, DbSchema.Policies.Id, policy);
                }
            }
            return cancelled;
        }

        /// <summary>The list of the type that the policy holds, made when missing.</summary>
        static string EnsureList(IDb db, Guid policyId, PolicyListType type)
        {
            var id = db.ExecuteScalar<string>(new SqlText("SELECT l.[Id] FROM [PolicyLists] l JOIN [PolicyElements] e ON e.[ElementId] = l.[Id] AND e.[Type] = {0} WHERE e.[PolicyId] = {1} AND l.[Type] = {2}",
                (int)PolicyElementType.PolicyList, policyId.ToString(), (int)type));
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
                return new SqlText("SELECT NULL, {0}", list);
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
            return new SqlText("SELECT {0}, {1}", Convert.ToInt64(id), list);
        }

        /// <summary>Console_RemovePolicy*(ids, policyId): removes the items from the policy's lists; the ids of the lists changed.</summary>
        static object RemoveListItems(IDb db, DbTableWithId table, IEnumerable<long> ids, Guid policyId)
        {
            var where = new SqlText("[Id] IN ({0}) AND [PolicyListId] IN (SELECT [ElementId] FROM [PolicyElements] WHERE [PolicyId] = {1} AND [Type] = {2})",
                ids.ToList(), policyId.ToString(), (int)PolicyElementType.PolicyList);
            var changed = new List<string>();
            using (var reader = db.CreateReader(new SqlText("SELECT DISTINCT [PolicyListId] FROM " + table.TableName + " WHERE {0}", where)))
                while (reader.Read())
                    changed.Add(reader.GetString(0));
            db.ExecuteNonQuery(new SqlText("DELETE FROM " + table.TableName + " WHERE {0}", where));
            return Ids(changed);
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
            return new SqlText("SELECT {0}, {1}", id, created ? 1 : 0);
        }

        /// <summary>Adds the endpoints of the select (of [EndpointId]) to the tag; the count of them.</summary>
        static int TagEndpoints(IDb db, int tagId, ISqlClause endpoints)
        {
            db.ExecuteNonQuery(new SqlText("INSERT INTO [TagsEndpoints] ([TagId], [EndpointId]) SELECT DISTINCT {0}, x.[EndpointId] FROM ({1}) x"
                + " WHERE NOT EXISTS (SELECT 1 FROM [TagsEndpoints] t WHERE t.[TagId] = {0} AND t.[EndpointId] = x.[EndpointId])", tagId, endpoints));
            return db.ExecuteIntScalar(new SqlText("SELECT COUNT(DISTINCT [EndpointId]) FROM ({0})", endpoints));
        }

        /// <summary>
        /// Data_EnsureEndpointInTag(tagId, name, ownerId, email, updateEmail, directoryId, directoryPath, autoNameUpdate): the endpoint of
        /// the directory id (else of the name, else a new one, keeping the name in OriginalName) with its directory data, owner and e-mail,
        /// put into the tag; its id.
        /// </summary>
        static object EnsureEndpointInTag(IDb db, object[] a)
        {
            var e = DbSchema.Endpoints;
            var id = db.ExecuteNIntScalar(new SqlText("SELECT [Id] FROM [Endpoints] WHERE [ActiveDirectoryId] = {0}", a[5]?.ToString()))
                ?? db.ExecuteNIntScalar(new SqlText("SELECT [Id] FROM [Endpoints] WHERE [Name] = {0} COLLATE NOCASE", (string)a[1]))
                ?? Insert(db, e, e.Name, a[1], e.OriginalName, a[1], e.State, 0);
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
                db.ExecuteNonQuery(new SqlText("DELETE FROM [EndpointsOwners] WHERE [EndpointId] = {0} AND [IsAuto] = 1", id));
                Insert(db, o, o.EndpointId, id, o.OwnerId, a[2].ToString(), o.IsAuto, true);
            }
            TagEndpoints(db, Convert.ToInt32(a[0]), new SqlText("SELECT {0} AS [EndpointId]", id));
            return new SqlText("SELECT {0}", id);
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
            return Ids(changed);
        }

        /// <summary>The ids as the rows of one column; no row when there are none.</summary>
        internal static ISqlClause Ids(IList<string> ids) =>
            ids.Count == 0 ? new SqlText("SELECT NULL WHERE 0") : new SqlText(string.Join(" UNION ALL ", ids.Select((c, i) => "SELECT {" + i + "}")), ids.ToArray());

        /// <summary>Data_ChangeEndpoint[s]State(id, toSet, toClear, onlyRegistered).</summary>
        static object ChangeState(IDb db, ISqlClause condition, object[] a) => db.ExecuteNonQuery(new SqlText(
            "UPDATE [Endpoints] SET [State] = (IFNULL([State], 0) | {0}) & ~{1} WHERE {2}" + ((bool)a[3] ? " AND [RegisteredId] IS NOT NULL" : string.Empty),
            Convert.ToInt32(a[1]), Convert.ToInt32(a[2]), condition));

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
                db.ExecuteNonQuery(new SqlText("DELETE FROM [ClientActivity] WHERE [EndpointId] = {0} AND [ClientTaskId] = {1}", endpointId, a[3].ToString()));
            Insert(db, t, t.EndpointId, endpointId, t.State, Convert.ToInt32(a[1]), t.Timestamp, a[2], t.ClientTaskId, a[3]?.ToString(), t.Code, Convert.ToInt32(a[4]), t.Information, a[6]);
            db.ExecuteNonQuery(new SqlText("DELETE FROM [ClientActivity] WHERE [EndpointId] = {0} AND [Id] NOT IN (SELECT [Id] FROM [ClientActivity] WHERE [EndpointId] = {0}"
                + " ORDER BY [Timestamp] DESC, [Id] DESC LIMIT {1})", endpointId, Math.Max(0, Convert.ToInt32(a[9]))));
            return 0;
        }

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

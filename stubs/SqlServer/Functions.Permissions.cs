// Stands in for the server's table-valued functions that restrict reports to what a console user may
// see (func_Reports_GetEndpointsForUser, func_Reports_GetTagIdsForUser,
// func_Console_GetAllowedEndpointsByTags). A user's right on a tag is the OR of its roles' rights
// (Sec_GetUserPermissions); a tag without one takes its nearest ancestor's, and a top tag the right on
// all endpoints (tag 0). An endpoint takes the OR of its tags' rights (an untagged one the right on all
// endpoints), unless the user holds a right on the endpoint itself. Each function gives its rows as a
// SELECT over the tables, which the statement runs in the call's place.
using System;
using System.Collections.Generic;
using System.Linq;
using EvneNo.Console.Data;
using EvneNo.Console.Security;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;

namespace SqlServer
{
    static class PermissionsFunctions
    {
        public static void Register(IDictionary<string, StoredProcedure> procedures)
        {
            procedures[DbSchema.FuncReportsGetEndpointsForUser.FuncName] = (db, a) =>
                Ids(DbSchema.Endpoints, DbSchema.Endpoints.Id, AllowedEndpoints(db, a[0], a[1], a[2]));
            procedures[DbSchema.FuncReportsGetTagIdsForUser.FuncName] = (db, a) =>
                Ids(DbSchema.Tags, DbSchema.Tags.Id, AllowedTags(db, a[0], a[1], a[2]));
            procedures[DbSchema.FuncConsoleGetAllowedEndpointsByTags.FuncName] = (db, a) =>
            {
                // The first argument is the table the batch filled with the tag ids.
                var select = Ids(DbSchema.Endpoints, DbSchema.Endpoints.Id, AllowedEndpoints(db, a[1], a[2], a[3]));
                var inTags = new SqlSelect(DbSchema.TagsEndpoints);
                inTags.AddField(DbSchema.TagsEndpoints.EndpointId);
                inTags.Where.Add(DbSchema.TagsEndpoints.TagId, SqlComparisonOperator.In, ValueMode.Verbatim, "SELECT [Id] FROM " + a[0]);
                select.Where.Add(DbSchema.Endpoints.Id, SqlComparisonOperator.In, ValueMode.Verbatim, inTags.ToString());
                return select;
            };
        }

        static SqlSelect Ids(DbTable table, SqlFieldName id, ICollection<int> ids)
        {
            var select = new SqlSelect(table);
            select.AddField(id);
            select.Where.Add(id, SqlComparisonOperator.In, ids);
            return select;
        }

        /// <summary>The user's rights of a type (tag or endpoint ids) as its roles give them.</summary>
        static Dictionary<int, int> Rights(IDb db, object userId, object usersService, PermissionType type)
        {
            var rights = new Dictionary<int, int>();
            if (userId == null)
            {
                return rights;
            }
            using (var reader = db.CreateReader(DbSchema.SpSecGetUserPermissions, new Guid(userId.ToString()), usersService as string, (int)type))
                while (reader.Read())
                    rights[reader.GetInt(0)] = reader.GetNInt(1) ?? 0;
            return rights;
        }

        static List<KeyValuePair<int, int?>> Pairs(IDb db, SqlFieldName first, SqlFieldName second)
        {
            var select = new SqlSelect(first.Table);
            select.AddField(first);
            select.AddField(second);
            var pairs = new List<KeyValuePair<int, int?>>();
            using (var reader = db.CreateReader(select))
                while (reader.Read())
                    pairs.Add(new KeyValuePair<int, int?>(reader.GetInt(0), reader.GetNInt(1)));
            return pairs;
        }

        /// <summary>Each tag's right: its own, else its nearest ancestor's, else the right on all endpoints.</summary>
        static Dictionary<int, int> TagRights(IDb db, object userId, object usersService)
        {
            var own = Rights(db, userId, usersService, PermissionType.Tag);
            var parents = Pairs(db, DbSchema.Tags.Id, DbSchema.Tags.ParentId).ToDictionary(p => p.Key, p => p.Value);
            var all = own.TryGetValue(0, out var allRight) ? allRight : 0;
            var rights = new Dictionary<int, int>();
            foreach (var tag in parents.Keys)
            {
                int? node = tag;
                var seen = new HashSet<int>();
                while (node.HasValue && !own.ContainsKey(node.Value) && seen.Add(node.Value))
                    node = parents.TryGetValue(node.Value, out var parent) ? parent : null;
                rights[tag] = node.HasValue && own.ContainsKey(node.Value) ? own[node.Value] : all;
            }
            return rights;
        }

        static List<int> AllowedTags(IDb db, object userId, object usersService, object permissions)
        {
            var required = Convert.ToInt32(permissions);
            return TagRights(db, userId, usersService).Where(t => (t.Value & required) == required).Select(t => t.Key).ToList();
        }

        static List<int> AllowedEndpoints(IDb db, object userId, object usersService, object permissions)
        {
            var required = Convert.ToInt32(permissions);
            var tagRights = TagRights(db, userId, usersService);
            var own = Rights(db, userId, usersService, PermissionType.Endpoint);
            var all = Rights(db, userId, usersService, PermissionType.Tag).TryGetValue(0, out var allRight) ? allRight : 0;
            var tagsOfEndpoints = Pairs(db, DbSchema.TagsEndpoints.EndpointId, DbSchema.TagsEndpoints.TagId).ToLookup(p => p.Key, p => p.Value);
            var endpoints = new SqlSelect(DbSchema.Endpoints);
            endpoints.AddField(DbSchema.Endpoints.Id);
            var allowed = new List<int>();
            using (var reader = db.CreateReader(endpoints))
                while (reader.Read())
                {
                    var id = reader.GetInt(0);
                    var tags = tagsOfEndpoints[id].Where(t => t.HasValue).Select(t => t.Value).ToList();
                    var right = own.TryGetValue(id, out var endpointRight) ? endpointRight
                        : tags.Count == 0 ? all : tags.Aggregate(0, (r, t) => r | (tagRights.TryGetValue(t, out var tagRight) ? tagRight : 0));
                    if (required != 0 && (right & required) == required)
                        allowed.Add(id);
                }
            return allowed;
        }
    }
}

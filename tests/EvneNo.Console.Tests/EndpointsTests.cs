/*
 * Integration tests for endpoints, tags, policies and client tasks, run against the console
 * database after TestHost.Start. Small helpers insert an endpoint or a tag with the SQL builder
 * and return its rowid, read an endpoint's state flags, and list a tag's endpoints in id order.
 * Tests that change policies or tasks set SystemUser.CurrentUserId first and reset it to null in
 * finally, so the id does not carry over into the next test. SaveSetting and the list services
 * take no database argument, so the tests close their connection before such a call and open a new
 * one to check the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvneNo;
using EvneNo.ClientSettings.Core;
using EvneNo.Console.Data;
using EvneNo.Console.Endpoints;
using EvneNo.Console.Policies;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;
using EvneNo.Ldap;
using EvneNo.Unity;
using EvneNo.Console.Config;
using EvneNo.Console.Reports;
using EvneNo.Console.Security;
using Unity;
using EvneNo.Security;
using Xunit;

public class EndpointsTests
{
    static EndpointsTests()
    {
        TestHost.Start();
    }

    /// <summary>
    /// Inserts an endpoint in state 0 and returns its id through last_insert_rowid. In SQLite that
    /// value is per connection, so it must be read on the same db right after the insert.
    /// </summary>
    static int AddEndpoint(IDb db, string name, Guid? registeredId = null)
    {
        var insert = new SqlInsert(DbSchema.Endpoints);
        insert.AddField(DbSchema.Endpoints.Name, name);
        insert.AddField(DbSchema.Endpoints.State, 0);
        // The registered id is stored as text, or as null when none is given.
        insert.AddField(DbSchema.Endpoints.RegisteredId, registeredId?.ToString());
        db.ExecuteNonQuery(insert);
        return db.ExecuteIntScalar(new SqlSimpleClause("SELECT last_insert_rowid()"));
    }

    /// <summary>
    /// Uses the same insert-then-rowid pattern for a tag, storing its type as the enum's integer
    /// value.
    /// </summary>
    static int AddTag(IDb db, string name, TagType type)
    {
        var insert = new SqlInsert(DbSchema.Tags);
        insert.AddField(DbSchema.Tags.Name, name);
        insert.AddField(DbSchema.Tags.Type, (int)type);
        db.ExecuteNonQuery(insert);
        return db.ExecuteIntScalar(new SqlSimpleClause("SELECT last_insert_rowid()"));
    }

    /// <summary>
    /// Returns the endpoint's raw integer state so tests can compare it with combined flag values.
    /// </summary>
    static int State(IDb db, int id)
    {
        var select = new SqlSelect(DbSchema.Endpoints);
        select.AddField(DbSchema.Endpoints.State);
        select.Where.Add(DbSchema.Endpoints.Id, id);
        return db.ExecuteIntScalar(select);
    }

    [Fact]
    public void PolicyIsCreatedGivenASettingAndRemoved()
    {
        // The policy calls run under a newly generated user id, and finally sets it back to null
        // even when an assert fails.
        SystemUser.CurrentUserId = Guid.NewGuid();
        try
        {
            Guid id;
            using (var db = DbHelper.Create())
                id = PoliciesDataHandler.CreatePolicy(db, Policy.CreateHelperPolicy(0, "Laptops"), false);
            // A multi-value text setting arrives as one newline-separated string; the blank line
            // between the two folders is dropped, so exactly two values come back.
            var data = new SaveSettingData { Path = new List<string> { "Search", "Locations" }, Name = "Folders", IsMulti = true, Type = SettingType.Text, Value = "C:\\a\n\nC:\\b" };
            Assert.True(PoliciesDataHandler.SaveSetting(id, false, data));
            using (var db = DbHelper.Create())
            {
                var policy = PoliciesDataHandler.LoadPolicy(db, id);
                Assert.Equal("Laptops", policy.Name);
                Assert.Equal(new[] { "C:\\a", "C:\\b" }, policy.FindCategory(data.Path).Settings.Find("Folders").Values);
                // RemovePolicy with audit on returns true, and loading the same id afterwards
                // throws InformationException.
                Assert.True(PoliciesDataHandler.RemovePolicy(db, id, audit: true));
                Assert.Throws<InformationException>(() => PoliciesDataHandler.LoadPolicy(db, id));
            }
        }
        finally
        {
            SystemUser.CurrentUserId = null;
        }
    }

    [Fact]
    public void EndpointAddressesStateAndRemoval()
    {
        using (var db = DbHelper.Create())
        {
            var registeredId = Guid.NewGuid();
            var id = AddEndpoint(db, "pc-1", registeredId);
            // The address is given twice but stored once, so SelectIps returns a single row.
            EndpointsDataHandler.InsertIps(db, id, EndpointsDataHandler.ParseIps(new List<string> { "10.0.0.7", "10.0.0.7" }), false);
            EndpointsDataHandler.InsertMacs(db, id, EndpointsDataHandler.ParseMacs(new List<string> { "00:1a:2B:3c:4d:5e" }), true);
            Assert.Equal("10.0.0.7", EndpointsDataHandler.SelectIps(db, id).Single().ToString());
            // MAC text in mixed case with colons reads back in upper case with dashes.
            Assert.Equal("00-1A-2B-3C-4D-5E", EndpointsDataHandler.SelectMacs(db, id).Single().ToString());
            // An octet of 256 fails to parse and throws InformationException.
            Assert.Throws<InformationException>(() => EndpointsDataHandler.ParseIps(new List<string> { "10.0.0.256" }));

            // The state changes from 0 to RecalculatePolicies plus Failure; SetHasPolicy then
            // swaps RecalculatePolicies for HasPolicies and leaves Failure in place.
            EndpointsDataHandler.ChangeEndpointState(db, id, EndpointStates.RecalculatePolicies | EndpointStates.Failure, EndpointStates.None, false);
            PolicyRecalculationHandler.SetHasPolicy(db, id);
            Assert.Equal((int)(EndpointStates.HasPolicies | EndpointStates.Failure), State(db, id));

            // Activity is looked up by registered id, not by row id. An unknown registered id
            // returns EndpointNotFound and adds no row, so the count stays at 1.
            Assert.Equal(ManagementCallResult.Success, ClientActivityDataHandler.AddClientActivityEntry(db, registeredId, ClientActivityState.TaskExecuted, taskId: Guid.NewGuid()));
            Assert.Equal(ManagementCallResult.EndpointNotFound, ClientActivityDataHandler.AddClientActivityEntry(db, Guid.NewGuid(), ClientActivityState.TaskExecuted, taskId: Guid.NewGuid()));
            Assert.Equal(1, db.ExecuteIntScalar(TestHost.Sql("SELECT COUNT(*) FROM [ClientActivity] WHERE [EndpointId] = {0}", id)));

            EndpointsDataHandler.RemoveEndpoints(db, new List<int> { id }, () => false);
            Assert.Equal(0, db.ExecuteIntScalar(TestHost.Sql("SELECT COUNT(*) FROM [Endpoints] WHERE [Id] = {0}", id)));
            // The endpoint's addresses and activity go with it.
            Assert.Empty(EndpointsDataHandler.SelectIps(db, id));
            Assert.Empty(EndpointsDataHandler.SelectMacs(db, id));
            // AddField also takes a raw expression such as COUNT(*), not only a schema column.
            var activity = new SqlSelect(DbSchema.ClientActivity);
            activity.AddField("COUNT(*)");
            activity.Where.Add(DbSchema.ClientActivity.EndpointId, id);
            Assert.Equal(0, db.ExecuteIntScalar(activity));
        }
    }

    [Fact]
    public void RemovingAnEndpointLeavesNoMatchWithoutItsLocation()
    {
        using (var db = DbHelper.Create())
        {
            var id = AddEndpoint(db, "pc-matches");
            // The endpoint is both the owner and the source of the location, and one match refers
            // to that location.
            var location = new SqlInsert(DbSchema.MatchLocations);
            location.AddField(DbSchema.MatchLocations.EndpointId, id);
            location.AddField(DbSchema.MatchLocations.SourceEndpointId, id);
            location.AddField(DbSchema.MatchLocations.Location, "C:\\removed.txt");
            db.ExecuteNonQuery(location);
            var locationId = db.ExecuteIntScalar(new SqlSimpleClause("SELECT last_insert_rowid()"));
            var match = new SqlInsert(DbSchema.Matches);
            match.AddField(DbSchema.Matches.MatchLocationId, locationId);
            match.AddField(DbSchema.Matches.MatchTypeId, 10001);
            db.ExecuteNonQuery(match);

            // Removing the endpoint also deletes the location and the match that refers to it.
            EndpointsDataHandler.RemoveEndpoints(db, new List<int> { id }, () => false);
            Assert.Equal(0, db.ExecuteIntScalar(TestHost.Sql("SELECT COUNT(*) FROM [MatchLocations] WHERE [Id] = {0}", locationId)));
            Assert.Equal(0, db.ExecuteIntScalar(TestHost.Sql("SELECT COUNT(*) FROM [Matches] WHERE [MatchLocationId] = {0}", locationId)));
        }
    }

    [Fact]
    public void PolicyDatabasesAreListedAndRemoved()
    {
        SystemUser.CurrentUserId = Guid.NewGuid();
        try
        {
            Guid policyId;
            using (var db = DbHelper.Create())
                policyId = PoliciesDataHandler.CreatePolicy(db, Policy.CreateHelperPolicy(0, "Servers"), false);
            var service = new PolicyDatabasesService();
            // Update returns the stored item's id in Value. A second connection string is
            // accepted, but repeating the first throws InformationException.
            var first = service.Update(policyId, new DatabaseItem { Connection = "Server=db1" }, true).Value;
            service.Update(policyId, new DatabaseItem { Connection = "Server=db2" }, true);
            Assert.Throws<InformationException>(() => service.Update(policyId, new DatabaseItem { Connection = "Server=db1" }, true));
            using (var db = DbHelper.Create())
            {
                // Descending order by connection with a limit of 1 returns only db2, while Total
                // still counts both rows.
                var info = new DataRequestParams { Limit = 1, Order = new FieldOrderCollection { new FieldOrder(DbSchema.PolicyDatabases.Connection.FieldName, false) } };
                var page = service.LoadData(db, info, policyId);
                Assert.Equal(2, page.Total);
                Assert.Equal("Server=db2", page.Data.Single().Connection);
            }
            // Remove takes the ids as longs; an unpaged request afterwards returns only db2.
            service.Remove(new List<long> { first }, policyId);
            using (var db = DbHelper.Create())
                Assert.Equal("Server=db2", service.LoadData(db, new DataRequestParams(), policyId).Data.Single().Connection);
        }
        finally
        {
            SystemUser.CurrentUserId = null;
        }
    }

    [Fact]
    public void ClientTaskIsStoredAndRenamed()
    {
        SystemUser.CurrentUserId = Guid.NewGuid();
        try
        {
            using (var db = DbHelper.Create())
            {
                var policyId = PoliciesDataHandler.CreatePolicy(db, Policy.CreateHelperPolicy(0, "Tasks"), false);
                // DiscoveryTeam 4 must survive the round trip along with the task's id, name and
                // type.
                var task = new ClientTask { Name = "Scan", TaskType = TaskType.SearchNow, Configuration = new TaskConfiguration { DiscoveryTeam = 4 } };
                Assert.True(TasksDataHandler.CreateTask(db, task, policyId, true));
                var stored = TasksDataHandler.GetTasksForPolicy(db, policyId).Single();
                Assert.Equal(new object[] { task.Id, "Scan", TaskType.SearchNow, 4 }, new object[] { stored.Id, stored.Name, stored.TaskType, stored.Configuration.DiscoveryTeam });

                stored.Name = "Scan now";
                // A change to the name alone does not count as a version change against the stored
                // task.
                Assert.False(stored.IsVersionChange(TasksDataHandler.LoadTask(db, task.Id)));
                Assert.True(TasksDataHandler.UpdateTask(db, stored, true));
                Assert.Equal("Scan now", TasksDataHandler.LoadTask(db, task.Id).Name);
                Assert.True(TasksDataHandler.RemoveTask(db, task.Id, true));
                // Once the task is removed, LoadTask throws ApplicationException instead of
                // returning null.
                Assert.Throws<ApplicationException>(() => TasksDataHandler.LoadTask(db, task.Id));
            }
        }
        finally
        {
            SystemUser.CurrentUserId = null;
        }
    }

    [Fact]
    public void CustomDictionaryBecomesASQLiteFile()
    {
        // The header gives a name and a MinReq of 2. The word red has a leading space, and it
        // comes back sorted after blue, so the space must have been trimmed; untrimmed, it would
        // sort first.
        var bytes = CustomDictionaryInfo.FromString("[HEADER]\nName = Colours\nMinReq=2\n[WORDS]\n red\nblue\n").ToSQLiteDb();
        using (var file = new TempFile())
        {
            System.IO.File.WriteAllBytes(file.Path, bytes);
            using (var db = SQLiteDataHelper.Create(file.Path, PolicyAttachmentHelper.Data))
            {
                // One query reads the name only if MinReq was stored as 2, and reads the words
                // sorted and joined with commas.
                var reader = db.CreateReader(new SqlSimpleClause("SELECT (SELECT Name FROM Info WHERE MinReq = 2), (SELECT group_concat(Word) FROM (SELECT Word FROM Dictionary ORDER BY Word))"));
                reader.Read();
                Assert.Equal(new[] { "Colours", "blue,red" }, new[] { reader.GetString(0), reader.GetString(1) });
                reader.Dispose();
            }
        }
        // Text with a words section but no header throws BaseException.
        Assert.Throws<BaseException>(() => CustomDictionaryInfo.FromString("[WORDS]\nred"));
    }

    /// <summary>
    /// Sorted by endpoint id, so results can be compared with ids in the order the endpoints were
    /// created.
    /// </summary>
    static List<int> Tagged(IDb db, int tagId)
    {
        var select = new SqlSelect(DbSchema.TagsEndpoints);
        select.AddField(DbSchema.TagsEndpoints.EndpointId);
        select.Where.Add(DbSchema.TagsEndpoints.TagId, tagId);
        select.Order.Add(new FieldOrder(DbSchema.TagsEndpoints.EndpointId));
        var ids = new List<int>();
        using (var reader = db.CreateReader(select))
            while (reader.Read())
                ids.Add(reader.GetInt(0));
        return ids;
    }

    [Fact]
    public void EndpointsAreTaggedFromAListAndByAnIPRange()
    {
        using (var db = DbHelper.Create())
        {
            // Three endpoints, one to be found by its MAC, one by its IP and one by its name.
            int byMac = AddEndpoint(db, "pc-21"), byIp = AddEndpoint(db, "pc-22"), byName = AddEndpoint(db, "pc-23");
            EndpointsDataHandler.InsertMacs(db, byMac, EndpointsDataHandler.ParseMacs(new List<string> { "00-AA-00-AA-00-01" }), true);
            EndpointsDataHandler.InsertIps(db, byIp, EndpointsDataHandler.ParseIps(new List<string> { "10.9.0.5" }), true);
            EndpointsDataHandler.InsertIps(db, byName, EndpointsDataHandler.ParseIps(new List<string> { "10.9.1.5" }), true);
            var log = new List<string>();
            // The part of the key after the arrow becomes the tag Oslo. The entries match a MAC
            // written without separators, an IP, and a name in a different case. The entry that
            // matches nothing is only reported through the log callback, and the call still
            // returns true.
            Assert.True(TagProcessor.TagEndpoints(new Dictionary<string, List<string>> { ["Sites -> Oslo"] = new List<string> { "00aa00aa0001", "10.9.0.5", "PC-23", "nope" } }, log.Add));
            Assert.Equal(new[] { "Invalid endpoint: \"nope\"" }, log);
            var oslo = db.ExecuteIntScalar(new SqlSimpleClause("SELECT [Id] FROM [Tags] WHERE [Name] = 'Oslo'"));
            Assert.Equal(new[] { byMac, byIp, byName }, Tagged(db, oslo));

            // A /24 range keeps the first three octets, so only the endpoint whose IP shares them
            // is tagged; the name-matched endpoint's IP differs in the third octet, and the
            // MAC-only endpoint has no IP.
            var range = new TagNodeItem(AddTag(db, "Range", TagType.IPRange), "Range", TagType.IPRange) { Query = "10.9.0.0/24" };
            new TagProcessor(db).ProcessTag(range);
            Assert.Equal(new[] { byIp }, Tagged(db, range.Id));
        }
    }

    [Fact]
    public void AnIPRangeOf32BitsIsItsOneAddress()
    {
        // A /32 prefix fixes all 32 bits, so the range starts and ends at the same address.
        var range = IPRange.Parse("10.9.0.5/32");
        Assert.Equal(range.Start, range.End);
    }

    [Fact]
    public void SeveralSearchesKeepOnlyTheRowsOfTheListedEndpointAndSearchPairs()
    {
        // Each pair gives the search id first, then the endpoint id: search 5 belongs to endpoint
        // 1 and search 6 to endpoint 2.
        var filter = new GlobalFilter { Nodes = new NodesState(new List<int> { 1, 2 }, NodeType.Endpoint), SearchFilterIds = { new SearchFilterPair(5, 1), new SearchFilterPair(6, 2) } };
        var t = DbSchema.LastSearchesByEndpoint;
        // A derived table holding all four endpoint-search combinations is aliased with the
        // table's name, so the schema's column references resolve against it.
        var select = new SqlSelect("(SELECT 1 AS [EndpointId], 5 AS [SearchId] UNION ALL SELECT 1, 6 UNION ALL SELECT 2, 5 UNION ALL SELECT 2, 6) AS " + t.TableName);
        select.AddField(t.EndpointId);
        select.AddField(t.SearchId);
        filter.AddEndpointsOrSearchesFilter(select.Where, t.EndpointId, t.SearchId);
        var rows = new List<string>();
        using (var db = DbHelper.Create())
        using (var reader = db.CreateReader(select))
            while (reader.Read())
                rows.Add(reader.GetInt(0) + "/" + reader.GetInt(1));
        // Only the listed pairs survive; 1/6 and 2/5 are dropped even though each of their ids
        // appears somewhere in the filter.
        Assert.Equal(new[] { "1/5", "2/6" }, rows.OrderBy(r => r));
    }

    [Fact]
    public void ImportExclusionsAreRead()
    {
        var t = DbSchema.MatchDataImportExclude;
        using (var db = DbHelper.Create())
        {
            // The table is emptied first, so the enumeration sees only the row inserted here.
            db.ExecuteNonQuery(new SqlDelete(t));
            var insert = new SqlInsert(t);
            // The match text is stored encrypted with the database password and is expected back
            // as plain text.
            insert.AddField(t.Match, EncryptionHelper.EncryptData("4111*", DbHelper.DatabasePassword));
            // Of the two type GUIDs, only the fixed one yields a type; the random one yields none,
            // which is why Single succeeds on the types read back.
            insert.AddField(t.MatchType, ImportExcludesHandler.CreateGuidTypesSerializer().Write(new List<Guid> { new Guid("8108CF4B-8288-4344-BCFA-00BAB1A6FE41"), Guid.NewGuid() }));
            insert.AddField(t.Location, "C:\\Temp\\*");
            insert.AddField(t.LocationType, ImportExcludesHandler.CreateStringTypesSerializer().Write(new List<string> { "txt" }));
            db.ExecuteNonQuery(insert);
            var read = new List<object>();
            // The callback also receives the row id, which the test ignores.
            ImportExcludesHandler.EnumerateMatchDataExcludes(db, (id, match, types, location, fileTypes) => read.AddRange(new object[] { match, types.Single(), location, fileTypes.Single() }));
            Assert.Equal(new object[] { "4111*", 10001, "C:\\Temp\\*", "txt" }, read);
        }
    }

    [Fact]
    public void LdapTagFollowsTheDirectory()
    {
        // Slapd runs a directory for the length of the using block; the assertions expect a Staff
        // unit holding one workstation and a Laptops subunit.
        using (new Slapd())
        using (var db = DbHelper.Create())
        {
            var tagId = AddTag(db, "Staff", TagType.LdapQuery);
            // The tag's query is a serialized list of named directory paths.
            var paths = new List<NameStringValuePair> { new NameStringValuePair("Corp", "OU=Staff,DC=corp,DC=test") };
            new TagProcessor(db).ProcessTag(new TagNodeItem(tagId, "Staff", TagType.LdapQuery) { Query = ConversionHelper.GetStringFromObject(paths) });

            // Only one endpoint is tagged directly under the tag, and its name and email are taken
            // from the directory.
            var ws = Tagged(db, tagId).Single();
            var endpoint = new SqlSelect(DbSchema.Endpoints);
            endpoint.AddField(DbSchema.Endpoints.Name);
            endpoint.AddField(DbSchema.Endpoints.Email);
            endpoint.Where.Add(DbSchema.Endpoints.Id, ws);
            using (var reader = db.CreateReader(endpoint))
            {
                Assert.True(reader.Read());
                Assert.Equal(new[] { "ws-1", "ws1@corp.test" }, new[] { reader.GetString(0), reader.GetString(1) });
            }
            // The endpoint's owner is also filled in from the directory.
            var owner = new SqlSelect(DbSchema.EndpointsOwners);
            owner.AddField(DbSchema.EndpointsOwners.OwnerId);
            owner.Where.Add(DbSchema.EndpointsOwners.EndpointId, ws);
            using (var reader = db.CreateReader(owner))
            {
                Assert.True(reader.Read());
                Assert.Equal(new Guid("c0a7e100-0000-4000-8000-000000000004"), reader.GetGuid(0));
            }
            // The Laptops subunit becomes a child tag of the directory tag, and its computer is
            // tagged there instead of on the parent.
            var laptops = new SqlSelect(DbSchema.Tags);
            laptops.AddField(DbSchema.Tags.Id);
            laptops.Where.Add(DbSchema.Tags.Name, "Laptops");
            laptops.Where.Add(DbSchema.Tags.ParentId, tagId);
            var endpoints = new SqlSelect(DbSchema.Endpoints);
            endpoints.AddField(DbSchema.Endpoints.Name);
            endpoints.Where.Add(DbSchema.Endpoints.Id, Tagged(db, db.ExecuteIntScalar(laptops)).Single());
            Assert.Equal("lt-1", db.ExecuteNStringScalar(endpoints));
        }
    }

    [Fact]
    public void LdapTagWhosePathMovesLosesWhatLeftAndKeepsOtherTags()
    {
        using (new Slapd())
        using (var db = DbHelper.Create())
        {
            var kept = AddTag(db, "Kept", TagType.Simple);
            var tag = new TagNodeItem(AddTag(db, "Moving", TagType.LdapQuery), "Moving", TagType.LdapQuery);
            // Points the tag at one directory path, processes it, and returns the names of the
            // tag's endpoints and of its child tags, separated by a slash; the part after the
            // slash is empty when the tag has no children.
            Func<string, string> sync = path =>
            {
                tag.Query = ConversionHelper.GetStringFromObject(new List<NameStringValuePair> { new NameStringValuePair("Corp", path) });
                new TagProcessor(db).ProcessTag(tag);
                return db.ExecuteNStringScalar(TestHost.Sql("SELECT (SELECT group_concat(e.[Name]) FROM [Endpoints] e JOIN [TagsEndpoints] t ON t.[EndpointId] = e.[Id]"
                    + " WHERE t.[TagId] = {0}) || '/' || IFNULL((SELECT group_concat([Name]) FROM [Tags] WHERE [ParentId] = {0}), '')", tag.Id));
            };

            // At the Staff unit, ws-1 is tagged directly and Laptops is the only child tag.
            Assert.Equal("ws-1/Laptops", sync("OU=Staff,DC=corp,DC=test"));
            var laptops = db.ExecuteIntScalar(TestHost.Sql("SELECT [Id] FROM [Tags] WHERE [ParentId] = {0}", tag.Id));
            // Pointed at the Laptops unit itself, lt-1 is tagged directly, ws-1 is gone, and the
            // tag has no child tags left.
            Assert.Equal("lt-1/", sync("OU=Laptops,OU=Staff,DC=corp,DC=test"));
            // The old Laptops id keeps no endpoints.
            Assert.Empty(Tagged(db, laptops));
            // Both the untouched simple tag and the directory tag itself still exist.
            Assert.Equal(2, db.ExecuteIntScalar(TestHost.Sql("SELECT COUNT(*) FROM [Tags] WHERE [Id] IN ({0}, {1})", kept, tag.Id)));
        }
    }

    [Fact]
    public void TagTreeGivesThePermittedSubtreesAndEditsStopAtTheLicence()
    {
        using (var db = DbHelper.Create())
        {
            int sites = AddTag(db, "Sites", TagType.Simple), oslo = AddTag(db, "Oslo-2", TagType.Simple), other = AddTag(db, "Other", TagType.Simple);
            // Oslo-2 is moved under Sites, while Other stays at the top level.
            db.ExecuteNonQuery(TestHost.Sql("UPDATE [Tags] SET [ParentId] = {0} WHERE [Id] = {1}", sites, oslo));
            // The user holds only view permission, and only on Sites.
            var permissions = new PermissionInfoCollection { new PermissionInfo<int>(sites, PermissionType.Tag, (int)EndpointPermissions.View) };
            var tree = TagIdNode.Read(db);
            // With no ids requested, the safe ids are Sites and its child; Other is left out.
            Assert.Equal(new[] { sites, oslo }, tree.GetSafeIds(permissions, null, DataDestination.View));
            // Requested ids are cut down to the permitted ones: Oslo-2 sits under Sites, Other
            // does not.
            Assert.Equal(new[] { oslo }, tree.GetSafeIds(permissions, new[] { oslo, other }, DataDestination.View));
            // The same permission used for export returns only the root node id.
            Assert.Equal(new[] { TagIdNode.RootNodeId }, tree.GetSafeIds(permissions, new[] { sites }, DataDestination.Export));

            // Without a valid licence the user holds no tag permission: every edit is refused.
            EvneNo.Console.Security.Authorization.RegisterForUnity();
            SystemUser.CurrentUserId = Guid.NewGuid();
            try
            {
                Assert.Throws<SecurityException>(() => TagProcessor.VerifyTagEditPermissions(db, sites));
                // The list overload with throwException false does not throw and returns both ids
                // it was given.
                Assert.Equal(new[] { sites, other }, TagProcessor.VerifyTagEditPermissions(db, new List<Pair<int, Guid?>> { new Pair<int, Guid?>(sites, null), new Pair<int, Guid?>(other, null) }, throwException: false));
            }
            finally
            {
                SystemUser.CurrentUserId = null;
            }
        }
    }

    [Fact]
    public void PolicyIsClonedPrioritiesAreFixedAndTheGlobalPolicyKept()
    {
        SystemUser.CurrentUserId = Guid.NewGuid();
        try
        {
            Guid source, target;
            using (var db = DbHelper.Create())
            {
                source = PoliciesDataHandler.CreatePolicy(db, Policy.CreateHelperPolicy(0, "Source"), false);
                target = PoliciesDataHandler.CreatePolicy(db, Policy.CreateHelperPolicy(0, "Target"), false);
            }
            var data = new SaveSettingData { Path = new List<string> { "Search", "Locations" }, Name = "Folders", IsMulti = true, Type = SettingType.Text, Value = "D:\\x" };
            Assert.True(PoliciesDataHandler.SaveSetting(source, false, data));
            using (var db = DbHelper.Create())
            {
                // Only the Settings container is copied, after which the target loads the source's
                // folder value.
                PoliciesDataHandler.ClonePolicyData(db, source, target, ContainerTypes.Settings, null, PolicyCloneDataScope.All);
                Assert.Equal(new[] { "D:\\x" }, PoliciesDataHandler.LoadPolicy(db, target).FindCategory(data.Path).Settings.Find("Folders").Values);

                // Source gets priority 90 and target 70. FixPolicyPriorities renumbers all
                // non-negative priorities as 0, 1, 2 and so on with no gaps, and target and source
                // are expected to end second-last and last.
                db.ExecuteNonQuery(TestHost.Sql("UPDATE [Policies] SET [Priority] = CASE [Id] WHEN {0} THEN 90 ELSE 70 END WHERE [Id] IN ({0}, {1})", source, target));
                PoliciesDataHandler.FixPolicyPriorities(db);
                var priorities = new List<int>();
                // Negative priorities are left out of the gap check.
                using (var reader = db.CreateReader(new SqlSimpleClause("SELECT [Priority] FROM [Policies] WHERE [Priority] >= 0 ORDER BY [Priority]")))
                    while (reader.Read())
                        priorities.Add(reader.GetInt(0));
                Assert.Equal(Enumerable.Range(0, priorities.Count), priorities);
                Assert.Equal(new[] { priorities.Count - 2, priorities.Count - 1 }, new[] { target, source }.Select(id => db.ExecuteIntScalar(TestHost.Sql("SELECT [Priority] FROM [Policies] WHERE [Id] = {0}", id))));

                // The global attachment policy is made once, keeps only its association with all endpoints (tag 0) and is marked modified.
                var global = PoliciesDataHandler.EnsureGlobalPolicy(db, PolicyAttachmentType.CustomDictionaries);
                // An extra endpoint association with element 5 gives UpdateGlobalPolicy one to
                // drop.
                PoliciesDataHandler.AddPolicyAssociation(db, global.First, 5, DataAssociationType.Endpoint);
                PoliciesDataHandler.UpdateGlobalPolicy(db, PolicyAttachmentType.CustomDictionaries);
                var again = PoliciesDataHandler.EnsureGlobalPolicy(db, PolicyAttachmentType.CustomDictionaries);
                // A second EnsureGlobalPolicy returns the same policy id in First and the same
                // attachment id in Second.
                Assert.Equal(new[] { global.First, global.Second }, new[] { again.First, again.Second });
                // The concatenated element and type pairs hold one entry only, so the added
                // endpoint association is gone.
                Assert.Equal("0|" + (int)DataAssociationType.Tag, db.ExecuteNStringScalar(TestHost.Sql("SELECT group_concat([ElementId] || '|' || [Type]) FROM [PolicyAssociations] WHERE [PolicyId] = {0}", global.First)));
                Assert.Equal((int)PolicyAttachmentState.Modified, db.ExecuteIntScalar(TestHost.Sql("SELECT [State] FROM [PolicyAttachments] WHERE [Id] = {0}", global.Second)));
            }
        }
        finally
        {
            SystemUser.CurrentUserId = null;
        }
    }

    [Fact]
    public void PolicyDataCloneKeepsTheTargetsNameAndOtherContainers()
    {
        SystemUser.CurrentUserId = Guid.NewGuid();
        // The ids are initialised outside try because C# needs them definitely assigned before
        // finally uses them.
        Guid source = Guid.Empty, target = Guid.Empty;
        try
        {
            using (var db = DbHelper.Create())
            {
                source = PoliciesDataHandler.CreatePolicy(db, Policy.CreateHelperPolicy(0, "Clone source"), false);
                var targetPolicy = Policy.CreateHelperPolicy(0, "Clone target");
                // The target gets a Tasks container that the source lacks.
                targetPolicy.AddContainer(new PolicyContainer { ContainerType = ContainerTypes.Tasks });
                target = PoliciesDataHandler.CreatePolicy(db, targetPolicy, false);
                // The source gets an association with element -1, which SkipAssociations must not
                // copy.
                PoliciesDataHandler.AddPolicyAssociation(db, source, -1, DataAssociationType.Endpoint);
            }
            var data = new SaveSettingData { Path = new List<string> { "Search", "Locations" }, Name = "Folders", IsMulti = true, Type = SettingType.Text, Value = "E:\\y" };
            Assert.True(PoliciesDataHandler.SaveSetting(source, false, data));
            using (var db = DbHelper.Create())
            {
                // Only settings are cloned and associations are skipped, so the target keeps its
                // name and Tasks container and gains no association.
                PoliciesDataHandler.ClonePolicyData(db, source, target, ContainerTypes.Settings, null, PolicyCloneDataScope.SkipAssociations);
                var policy = PoliciesDataHandler.LoadPolicy(db, target);
                Assert.Equal("Clone target", policy.Name);
                Assert.Equal(new[] { "E:\\y" }, policy.FindCategory(data.Path).Settings.Find("Folders").Values);
                Assert.Contains(policy.Containers, c => c.ContainerType == ContainerTypes.Tasks);
                Assert.Equal(0, db.ExecuteIntScalar(TestHost.Sql("SELECT COUNT(*) FROM [PolicyAssociations] WHERE [PolicyId] = {0}", target)));
            }
        }
        finally
        {
            // Both policies are removed without audit even when an assert fails.
            using (var db = DbHelper.Create())
                foreach (var id in new[] { source, target })
                    PoliciesDataHandler.RemovePolicy(db, id, false);
            SystemUser.CurrentUserId = null;
        }
    }

    [Fact]
    public void PolicySitesAreImportedAndComputersReordered()
    {
        SystemUser.CurrentUserId = Guid.NewGuid();
        try
        {
            Guid policyId;
            using (var db = DbHelper.Create())
                policyId = PoliciesDataHandler.CreatePolicy(db, Policy.CreateHelperPolicy(0, "Lists"), false);
            var source = System.IO.Path.GetTempFileName();
            // Rewrites one temp file and stores its content under a new file id in the files
            // storage, returning that id.
            Func<string, Guid> upload = text =>
            {
                var fileId = Guid.NewGuid();
                System.IO.File.WriteAllText(source, text);
                using (var db = DbHelper.Create())
                    EvneNo.Console.Files.FilesStorageHelper.CreateFilesStorage(db).ReplaceWithFile(fileId, source);
                return fileId;
            };
            var sites = new PolicySharePointSitesService();
            // A line without credentials needs the ones given for the import.
            Assert.False(sites.Import(upload("http://sp0\n"), policyId, null, null));
            // The first line has its own credentials and the blank line is skipped; the second
            // line has none, so it takes the credentials given to Import.
            var file = upload("http://sp1, ann, pw1\n\nhttp://sp2\n");
            Assert.True(sites.Import(file, policyId, "bob", "pw2"));
            System.IO.File.Delete(source);
            using (var db = DbHelper.Create())
            {
                // After a successful import, the uploaded file is no longer in storage.
                Assert.False(EvneNo.Console.Files.FilesStorageHelper.CreateFilesStorage(db).Exists(file));
                var info = new DataRequestParams { Order = new FieldOrderCollection { new FieldOrder(DbSchema.PolicySharePointSites.Url.FieldName, true) } };
                // Sorted by URL ascending, each row reads as its URL, user and password joined
                // with pipes.
                Assert.Equal(new[] { "http://sp1|ann|pw1", "http://sp2|bob|pw2" }, sites.LoadData(db, info, policyId).Data.Select(i => i.Url + "|" + i.User + "|" + i.Password));
            }

            var computers = new PolicyRemoteComputersService();
            // Three computers are added in the order a, b, c, and their ids are kept in that
            // order.
            var ids = new[] { "pc-a", "pc-b", "pc-c" }.Select(a => computers.Update(policyId, new RemoteComputerItem { Address = a, Type = RemoteComputerType.NetBiosName, Mode = RemoteComputerMode.AuthOnly }, true).Value).ToList();
            // ChangeOrder with false moves an item one place up. Moving c up gives a, c, b; a is
            // already first, so moving it up changes nothing.
            computers.ChangeOrder(ids[2], false, policyId);
            computers.ChangeOrder(ids[0], false, policyId);
            using (var db = DbHelper.Create())
            {
                var info = new DataRequestParams { Order = new FieldOrderCollection { new FieldOrder(DbSchema.PolicyRemoteComputers.SortOrder.FieldName, true) } };
                Assert.Equal(new[] { "pc-a", "pc-c", "pc-b" }, computers.LoadData(db, info, policyId).Data.Select(i => i.Address));
            }
        }
        finally
        {
            SystemUser.CurrentUserId = null;
        }
    }

    [Fact]
    public void ClientTasksAreRequestedAndCancelledOnlyUpToTheLicence()
    {
        EvneNo.Console.Security.Authorization.RegisterForUnity();
        using (var db = DbHelper.Create())
        {
            var id = AddEndpoint(db, "pc-31", Guid.NewGuid());
            var one = new NodesState(new List<int> { id }, NodeType.Endpoint);
            var tasks = new SqlSimpleClause("SELECT COUNT(*) FROM [ClientTasks]");
            // The task count before the calls shows that the refused calls add nothing.
            var before = db.ExecuteIntScalar(tasks);
            // An empty node list of Invalid type is rejected with ApplicationException.
            Assert.Throws<ApplicationException>(() => EndpointsDataHandler.RequestClientTask(db, TaskType.SearchNow, new NodesState(new List<int>(), NodeType.Invalid), new TaskConfiguration(), null));
            // Without a valid licence the user holds no task permission.
            Assert.Throws<SecurityException>(() => EndpointsDataHandler.RequestClientTask(db, TaskType.SearchNow, one, new TaskConfiguration(), null));
            Assert.Throws<SecurityException>(() => EndpointsDataHandler.CancelClientTask(db, TaskType.SearchNow, one));
            // Neither the refused request nor the refused cancel changed the number of task rows.
            Assert.Equal(before, db.ExecuteIntScalar(tasks));
        }
    }
}

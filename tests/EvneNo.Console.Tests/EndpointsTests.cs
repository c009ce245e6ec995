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
using EvneNo.Security;
using Xunit;

public class EndpointsTests
{
    static EndpointsTests()
    {
        TestHost.Start();
    }

    static int AddEndpoint(IDb db, string name, Guid? registeredId = null)
    {
        var insert = new SqlInsert(DbSchema.Endpoints);
        insert.AddField(DbSchema.Endpoints.Name, name);
        insert.AddField(DbSchema.Endpoints.State, 0);
        insert.AddField(DbSchema.Endpoints.RegisteredId, registeredId?.ToString());
        db.ExecuteNonQuery(insert);
        return db.ExecuteIntScalar(new SqlSimpleClause("SELECT last_insert_rowid()"));
    }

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
        SystemUser.CurrentUserId = Guid.NewGuid();
        try
        {
            Guid id;
            using (var db = DbHelper.Create())
                id = PoliciesDataHandler.CreatePolicy(db, Policy.CreateHelperPolicy(0, "Laptops"), false);
            var data = new SaveSettingData { Path = new List<string> { "Search", "Locations" }, Name = "Folders", IsMulti = true, Type = SettingType.Text, Value = "C:\\a\n\nC:\\b" };
            Assert.True(PoliciesDataHandler.SaveSetting(id, false, data));
            using (var db = DbHelper.Create())
            {
                var policy = PoliciesDataHandler.LoadPolicy(db, id);
                Assert.Equal("Laptops", policy.Name);
                Assert.Equal(new[] { "C:\\a", "C:\\b" }, policy.FindCategory(data.Path).Settings.Find("Folders").Values);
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
            var id = AddEndpoint(db, "pc-1");
            EndpointsDataHandler.InsertIps(db, id, EndpointsDataHandler.ParseIps(new List<string> { "10.0.0.7", "10.0.0.7" }), false);
            EndpointsDataHandler.InsertMacs(db, id, EndpointsDataHandler.ParseMacs(new List<string> { "00:1a:2B:3c:4d:5e" }), true);
            Assert.Equal("10.0.0.7", EndpointsDataHandler.SelectIps(db, id).Single().ToString());
            Assert.Equal("00-1A-2B-3C-4D-5E", EndpointsDataHandler.SelectMacs(db, id).Single().ToString());
            Assert.Throws<InformationException>(() => EndpointsDataHandler.ParseIps(new List<string> { "10.0.0.256" }));

            EndpointsDataHandler.ChangeEndpointState(db, id, EndpointStates.RecalculatePolicies | EndpointStates.Failure, EndpointStates.None, false);
            PolicyRecalculationHandler.SetHasPolicy(db, id);
            // only registered endpoints are changed
            Assert.Equal((int)(EndpointStates.RecalculatePolicies | EndpointStates.Failure), State(db, id));

            EndpointsDataHandler.RemoveEndpoints(db, new List<int> { id }, () => false);
            Assert.Equal(0, db.ExecuteIntScalar(new SqlSimpleClause("SELECT COUNT(*) FROM [Endpoints] WHERE [Id] = " + id)));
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
            var first = service.Update(policyId, new DatabaseItem { Connection = "Server=db1" }, true).Value;
            service.Update(policyId, new DatabaseItem { Connection = "Server=db2" }, true);
            Assert.Throws<InformationException>(() => service.Update(policyId, new DatabaseItem { Connection = "Server=db1" }, true));
            using (var db = DbHelper.Create())
            {
                var info = new DataRequestParams { Limit = 1, Order = new FieldOrderCollection { new FieldOrder(DbSchema.PolicyDatabases.Connection.FieldName, false) } };
                var page = service.LoadData(db, info, policyId);
                Assert.Equal(2, page.Total);
                Assert.Equal("Server=db2", page.Data.Single().Connection);
            }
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
                var task = new ClientTask { Name = "Scan", TaskType = TaskType.SearchNow, Configuration = new TaskConfiguration { DiscoveryTeam = 4 } };
                Assert.True(TasksDataHandler.CreateTask(db, task, policyId, true));
                var stored = TasksDataHandler.GetTasksForPolicy(db, policyId).Single();
                Assert.Equal(new object[] { task.Id, "Scan", TaskType.SearchNow, 4 }, new object[] { stored.Id, stored.Name, stored.TaskType, stored.Configuration.DiscoveryTeam });

                stored.Name = "Scan now";
                Assert.False(stored.IsVersionChange(TasksDataHandler.LoadTask(db, task.Id)));
                Assert.True(TasksDataHandler.UpdateTask(db, stored, true));
                Assert.Equal("Scan now", TasksDataHandler.LoadTask(db, task.Id).Name);
                Assert.True(TasksDataHandler.RemoveTask(db, task.Id, true));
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
        var bytes = CustomDictionaryInfo.FromString("[HEADER]\nName = Colours\nMinReq=2\n[WORDS]\n red\nblue\n").ToSQLiteDb();
        using (var file = new TempFile())
        {
            System.IO.File.WriteAllBytes(file.Path, bytes);
            using (var db = SQLiteDataHelper.Create(file.Path, PolicyAttachmentHelper.Data))
            {
                var reader = db.CreateReader(new SqlSimpleClause("SELECT (SELECT Name FROM Info WHERE MinReq = 2), (SELECT group_concat(Word) FROM (SELECT Word FROM Dictionary ORDER BY Word))"));
                reader.Read();
                Assert.Equal(new[] { "Colours", "blue,red" }, new[] { reader.GetString(0), reader.GetString(1) });
                reader.Dispose();
            }
        }
        Assert.Throws<BaseException>(() => CustomDictionaryInfo.FromString("[WORDS]\nred"));
    }
}

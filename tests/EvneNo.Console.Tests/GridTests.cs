/*
 * Tests of the event log and search results grids: paging, sorting, filtering, masking, export and
 * scheduled purges. Without a valid licence, GetRows returns nothing. The same grid state's Export
 * still writes its SQL into the config, and the tests run that SQL themselves to check the page.
 * SchedulePurgeAndRun stores a purge job through the grid, reads it back from ServiceTasks and
 * processes it as the service would. Add inserts a row from field and value pairs and returns its
 * SQLite row id, which the tests use to match rows after a purge or an export.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvneNo;
using EvneNo.Console.Data;
using EvneNo.Console.Endpoints;
using EvneNo.Console.Export;
using EvneNo.Console.Reports;
using EvneNo.Console.Reports.Filtering;
using EvneNo.Console.ServiceTasks;
using EvneNo.Scheduling;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;
using Xunit;

/// <summary>The grids of the endpoint event log and search results, their export and purge.</summary>
public class GridTests
{
    /// <summary>
    /// Runs once before the first GridTests test, starting the host and registering authorization.
    /// </summary>
    static GridTests()
    {
        TestHost.Start();
        EvneNo.Console.Security.Authorization.RegisterForUnity();
    }

    [Fact]
    public void TheEventLogIsPagedSortedAndFilteredUpToTheLicence()
    {
        // Maps each message to its row id, so the exported page can be compared by id.
        var ids = new Dictionary<string, int>();
        using (var db = DbHelper.Create())
        {
            foreach (var message in new[] { "disk a", "disk b", "net c", "disk d" })
            {
                var insert = new SqlInsert(DbSchema.LogData);
                insert.AddField(DbSchema.LogData.Message, message);
                insert.AddField(DbSchema.LogData.Timestamp, DateTime.UtcNow);
                db.ExecuteNonQuery(insert);
                // last_insert_rowid gives the id of the last insert on this connection, which is
                // the row just added.
                ids[message] = db.ExecuteIntScalar(new SqlSimpleClause("SELECT last_insert_rowid()"));
            }
        }
        // A factory, because GetRows and Export each use a fresh grid with the same filter and
        // order.
        Func<LogGridState> create = () =>
        {
            var state = new LogGridState(DataDestination.Datagrid) { Nodes = new NodesState(new List<int>(), NodeType.AllEndpoints), Filter = new FilterGroup() };
            state.Filter.Add(new StringFilterCondition(LogFilterId.Message.ToString()) { Operator = StringConditionOperator.Contains, Value = "disk" });
            state.Order.Add(new FieldOrder("Message", false));
            return state;
        };
        var grid = create();
        // Traced: "disk" keeps a, b and d; descending by message gives d, b, a; start 1 with limit
        // 2 gives b, a.
        grid.SetPagingParams(1, 2);

        // Without a valid licence the user may view no endpoint: no rows.
        Assert.Empty(grid.GetRows(null));
        // Count is zero as well, not only the returned page.
        Assert.Equal(0, grid.Count);

        // The export builds the same statements before it stops for the licence; run as the exporter would, they give the page.
        var config = new SqlExportConfig();
        // Export returns null here but leaves the generated statements in config.Sql; the progress
        // callback does nothing.
        Assert.Null(create().Export(config, new ExportInfo { Range = DataRange.Visible }, new ExportRequestParams { Start = 1, Limit = 2, ColumnsOrder = new List<int>() }, g => { }));
        using (var db = DbHelper.Create())
        using (var reader = db.CreateReader(new SqlSimpleClause(config.Sql)))
        {
            var page = new List<int>();
            // The ids are taken from the first column of each result set the loop visits.
            while (reader.NextResult())
                while (reader.Read())
                    page.Add(reader.GetInt(0));
            Assert.Equal(new[] { ids["disk b"], ids["disk a"] }, page);
        }
    }

    [Fact]
    public void AScheduledPurgeOfTheEventLogRemovesTheFilteredRows()
    {
        using (var db = DbHelper.Create())
        {
            foreach (var message in new[] { "stale x", "kept y" })
            {
                var insert = new SqlInsert(DbSchema.LogData);
                insert.AddField(DbSchema.LogData.Message, message);
                db.ExecuteNonQuery(insert);
            }
        }
        var filter = new FilterGroup();
        filter.Add(new StringFilterCondition(LogFilterId.Message.ToString()) { Operator = StringConditionOperator.Contains, Value = "stale" });
        // The purge filter matches only messages containing "stale".
        SchedulePurgeAndRun(filter);

        var count = new SqlSelect(DbSchema.LogData);
        count.AddField("COUNT(*)");
        using (var db = DbHelper.Create())
        {
            count.Where.Add(DbSchema.LogData.Message, SqlComparisonOperator.Like, "stale%");
            Assert.Equal(0, db.ExecuteIntScalar(count));
            // The same select is reused, so the first condition is cleared before the second is
            // added.
            count.Where.Clear();
            count.Where.Add(DbSchema.LogData.Message, SqlComparisonOperator.Equal, "kept y");
            Assert.Equal(1, db.ExecuteIntScalar(count));
        }
    }

    [Fact]
    public void AScheduledPurgeOfResultsByEndpointRemovesThatEndpointsResultsAndKeepsTheOthers()
    {
        // For each endpoint, results receives a location, a match and a history id, in this table
        // order, so results[i] lies in tables[i % 3]; indexes 0 to 2 belong to pc-purged and 3 to
        // 5 to pc-kept.
        var tables = new DbTableWithId[] { DbSchema.MatchLocations, DbSchema.Matches, DbSchema.MatchDataHistory };
        var endpoints = new List<long>();
        var results = new List<long>();
        using (var db = DbHelper.Create())
        {
            foreach (var name in new[] { "pc-purged", "pc-kept" })
            {
                var endpoint = Add(db, DbSchema.Endpoints, DbSchema.Endpoints.Name, name);
                var location = Add(db, DbSchema.MatchLocations, DbSchema.MatchLocations.EndpointId, endpoint, DbSchema.MatchLocations.SourceEndpointId, endpoint);
                var match = Add(db, DbSchema.Matches, DbSchema.Matches.MatchLocationId, location);
                endpoints.Add(endpoint);
                results.AddRange(new[] { location, match, Add(db, DbSchema.MatchDataHistory, DbSchema.MatchDataHistory.MatchId, match) });
            }
        }
        var filter = new FilterGroup();
        // The filter names only the first endpoint, pc-purged; its long id is cast to int to fit
        // the filter's value list.
        filter.Add(new IntListFilterCondition(MatchesFilterId.Endpoints.ToString()) { Operator = ListConditionOperator.Contains, Value = new List<int> { (int)endpoints[0] } });
        // Passing a results grid makes the purge work on the results tables rather than on the
        // event log.
        SchedulePurgeAndRun(filter, new ResultsGridState(DataDestination.Datagrid));

        using (var db = DbHelper.Create())
        {
            Func<int, ISqlClause> rows = i => new SqlSelect(tables[i % 3]) { Fields = { new SqlSelectField("COUNT(*)") }, Where = { { tables[i % 3].Id, SqlComparisonOperator.Equal, results[i] } } };
            // The purged endpoint's three rows are gone (0) and the kept endpoint's three rows
            // remain (1).
            Assert.Equal(new[] { 0, 0, 0, 1, 1, 1 }, results.Select((id, i) => db.ExecuteIntScalar(rows(i))));
            // Removes the kept rows and both endpoints, so the rows added here do not stay in the
            // database.
            for (var i = 3; i < 6; i++)
                db.ExecuteNonQuery(new SqlDelete(tables[i % 3]) { Where = { { tables[i % 3].Id, SqlComparisonOperator.Equal, results[i] } } });
            foreach (var endpoint in endpoints)
                db.ExecuteNonQuery(new SqlDelete(DbSchema.Endpoints) { Where = { { DbSchema.Endpoints.Id, SqlComparisonOperator.Equal, endpoint } } });
        }
    }

    /// <summary>Schedules a purge of the grid's rows (the event log's by default) that the filter finds, then runs its job as the service does.</summary>
    internal static void SchedulePurgeAndRun(FilterGroup filter, DataGridState grid = null)
    {
        // The start boundary lies in the future; the job is processed directly below instead of
        // waiting for the schedule.
        var schedule = new ServiceSchedule { ScheduleByDay = new ScheduleByDay { DaysInterval = 1 }, StartBoundary = new DateTime(2030, 1, 1) };
        var all = new NodesState(new List<int>(), NodeType.AllEndpoints);
        grid = grid ?? new LogGridState(DataDestination.Datagrid);
        grid.Nodes = all;
        // ScheduleDataPurge stores the job in ServiceTasks under the schedule's id, which the
        // select below reads back.
        grid.ScheduleDataPurge(schedule, filter, new GlobalFilter { Nodes = all });

        var task = new SqlSelect(DbSchema.ServiceTasks);
        task.AddField(DbSchema.ServiceTasks.Definition);
        task.Where.Add(DbSchema.ServiceTasks.Id, SqlComparisonOperator.Equal, schedule.Id.ToString());
        // The deserialized contract is processed with the test processor and a debug log, as the
        // service would process it.
        using (var db = DbHelper.Create())
            ServiceTask.Deserialize<PurgeDataContract>(db.ExecuteNStringScalar(task)).Process(new ServiceTasksTests.Processor(), EventLogger.CreateDebugLog(), schedule);
    }

    /// <summary>
    /// The fields alternate between a field name and its value, e.g. Name, "pc-r", State, 0 gives
    /// two fields; an odd count fails on the missing value.
    /// </summary>
    static long Add(IDb db, DbTable table, params object[] fields)
    {
        var insert = new SqlInsert(table);
        for (int i = 0; i < fields.Length; i += 2)
            insert.AddField((SqlFieldName)fields[i], fields[i + 1]);
        db.ExecuteNonQuery(insert);
        // The id comes from the connection's last insert, widened to long for the callers.
        return db.ExecuteIntScalar(new SqlSimpleClause("SELECT last_insert_rowid()"));
    }

    [Fact]
    public void AnExportMapsTheColumnOrderOntoTheColumnsItShows()
    {
        // Without column rights a user sees only the results grid's unguarded columns: 15, 16, 17, 19, 22 and 24.
        var state = new ResultsGridState(DataDestination.Datagrid) { Nodes = new NodesState(new List<int>(), NodeType.AllEndpoints), Filter = new FilterGroup() };
        var request = new ExportRequestParams { Start = 0, Limit = 1, ColumnsOrder = new List<int> { 24, 15, 22 } };
        Assert.Null(state.Export(new SqlExportConfig(), new ExportInfo { Range = DataRange.Visible }, request, g => { }));
        // Traced over the visible columns 15, 16, 17, 19, 22 and 24: column 24 is at index 5, 15
        // at 0 and 22 at 4, so the order becomes 5, 0, 4.
        Assert.Equal(new[] { 5, 0, 4 }, request.ColumnsOrder);
    }

    [Fact]
    public void SearchResultsArePagedSortedFilteredAndMaskedUpToTheLicence()
    {
        var ids = new Dictionary<string, long>();
        using (var db = DbHelper.Create())
        {
            var endpoint = Add(db, DbSchema.Endpoints, DbSchema.Endpoints.Name, "pc-r", DbSchema.Endpoints.State, 0);
            // Kept: SSNs masked as "*****000n" at a location with "00"; left out: a card number and a mask without "***0".
            foreach (var match in new[] { "5500 0004", "4111 0001", "7700 0007", "8800 1234" })
            {
                var location = Add(db, DbSchema.MatchLocations, DbSchema.MatchLocations.EndpointId, endpoint, DbSchema.MatchLocations.SourceEndpointId, endpoint,
                    DbSchema.MatchLocations.Location, "C:\\" + match);
                // Matches starting with '7' get type 10002 and the others 10001; the match text is
                // stored encrypted with the database password.
                var id = Add(db, DbSchema.Matches, DbSchema.Matches.MatchLocationId, location, DbSchema.Matches.MatchTypeId, match[0] == '7' ? 10002 : 10001,
                    DbSchema.Matches.Match, EncryptionHelper.EncryptData(match, DbHelper.DatabasePassword));
                ids[match] = id;
                var history = Add(db, DbSchema.MatchDataHistory, DbSchema.MatchDataHistory.MatchId, id, DbSchema.MatchDataHistory.ActionType, 1, DbSchema.MatchDataHistory.IsDefault, 1);
                // Each match points at its history row as its last action.
                db.ExecuteNonQuery(TestHost.Sql("UPDATE [Matches] SET [LastActionId] = {0} WHERE [Id] = {1}", history, id));
            }
        }
        Func<ResultsGridState> create = () =>
        {
            var state = new ResultsGridState(DataDestination.Datagrid) { Nodes = new NodesState(new List<int>(), NodeType.AllEndpoints), Filter = new FilterGroup() };
            state.Filter.Add(new StringFilterCondition(MatchesFilterId.Location.ToString()) { Operator = StringConditionOperator.Contains, Value = "00" });
            state.Filter.Add(new StringFilterCondition(MatchesFilterId.Match.ToString()) { Operator = StringConditionOperator.Contains, Value = "***0" });
            state.Filter.Add(new StringFilterCondition(MatchesFilterId.MatchTypeName.ToString()) { Operator = StringConditionOperator.Equals, Value = IdentityType.SocialSecurityNumber.GetNameFromValue() });
            state.Order.Add(new FieldOrder("Location", true));
            return state;
        };
        var grid = create();
        // Without a valid licence this page comes back empty, as in the event log test.
        grid.SetPagingParams(0, 1);
        Assert.Empty(grid.GetRows(null));

        var config = new SqlExportConfig();
        // Of the two rows the filter keeps, ascending location puts C:\4111 0001 before C:\5500
        // 0004, so start 1 with limit 1 gives 5500 0004.
        Assert.Null(create().Export(config, new ExportInfo { Range = DataRange.Visible }, new ExportRequestParams { Start = 1, Limit = 1, ColumnsOrder = new List<int>() }, g => { }));
        using (var db = DbHelper.Create())
        using (var reader = db.CreateReader(new SqlSimpleClause(config.Sql)))
        {
            var page = new List<long>();
            while (reader.NextResult())
                while (reader.Read())
                    page.Add(reader.GetLong(0));
            Assert.Equal(new[] { ids["5500 0004"] }, page);
        }
    }
}

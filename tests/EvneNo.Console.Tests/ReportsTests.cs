/*
 * Tests of the reports engine, run end to end against the test host's database. They cover SQL
 * generated for report definitions over joins and custom tables, date mnemonics being resolved,
 * and stored reports that keep filter values out of their XML and refer to other reports. They
 * also cover filter configuration carrying value lists, and grid filters turning into SQL and
 * being saved to the profile. The static constructor prepares the host and authorization before
 * any test runs. The helpers below seed endpoint rows and build a user whose report batch has no
 * local-time preamble.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using EvneNo;
using EvneNo.Console;
using EvneNo.Console.Config;
using EvneNo.Console.Data;
using EvneNo.Console.DataFiltering;
using EvneNo.Console.Reports;
using EvneNo.Console.Reports.Design;
using EvneNo.Console.Reports.Entities;
using EvneNo.Console.Reports.Filtering;
using EvneNo.Console.Reports.Serialization;
using EvneNo.Console.Security;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;
using EvneNo.Serialization;
using Xunit;

public class ReportsTests
{
    /// <summary>
    /// A static constructor runs once, before the class is first used, so every Fact sees a started
    /// host and registered authorization.
    /// </summary>
    static ReportsTests()
    {
        TestHost.Start();
        Authorization.RegisterForUnity();
    }

    [Fact]
    public void GeneratesTheSqlOfAReportOverItsJoins()
    {
        // Counting Matches.Match next to the plain Endpoints.Name column makes the generator add
        // GROUP BY on the name. Reaching Matches from Endpoints goes through MatchLocations, as
        // the expected FROM clause shows.
        var engine = new Engine(Engine.LoadDefinition());
        var report = new ReportDefinition(engine);
        report.AddColumn(engine.FindField("Endpoints.Name"));
        report.AddColumn(engine.FindField("Matches.Match")).Aggregate = new Aggregation(AggregationType.Count);
        var sql = report.GenerateSql(new RuntimeConfig(DataDestination.View, UserInfo.Create()), CountSqlPlacement.Separate);
        // The user is no administrator: the rows are those of the endpoints it may see (ReportsPermissionsTests).
        Assert.StartsWith("DECLARE @LocalTimeDiff datetime;SET @LocalTimeDiff = (GETDATE() - GETUTCDATE());\n;\n", sql.Select.ToString());
        // Only the preamble and the final SELECT are pinned. The statements in between, which fill
        // #AllowedEndpointsIds1, are left unchecked.
        Assert.EndsWith(";\nSELECT [Endpoints].[Name] AS [Endpoints_Name], COUNT([Matches].[Match]) AS [Matches_Match] FROM Endpoints"
            + " INNER JOIN [MatchLocations] ON [Endpoints].[Id] = [MatchLocations].[EndpointId]"
            + " INNER JOIN [Matches] ON [MatchLocations].[Id] = [Matches].[MatchLocationId]"
            + " WHERE (EXISTS (SELECT * FROM [#AllowedEndpointsIds1] [#AllowedEndpointsIds1] WHERE [#AllowedEndpointsIds1].[Id] = [Endpoints].[Id])) GROUP BY [Endpoints].[Name]", sql.Select.ToString());
    }

    [Fact]
    public void ATableOfItsOwnSqlJoinedOnItsOwnConditionRunsUnderItsName()
    {
        // Counts is declared as a derived table: its Definition is a subquery, and the join's
        // Definition gives the ON condition. The test passes if the generated SELECT executes
        // without error.
        var definition = Serializer.Deserialize<Definition>("<Definition><Entities><Entity Name=\"Endpoints\"><Fields>"
            + "<Field Name=\"Name\" Type=\"String\" Table=\"Endpoints\" Column=\"Name\" />"
            + "<Field Name=\"Matches\" Type=\"Int\" Table=\"Counts\" Column=\"Total\" /></Fields></Entity></Entities>"
            + "<Tables><Table Name=\"Endpoints\" /><Table Name=\"Counts\" Definition=\"(SELECT [EndpointId], COUNT(*) AS [Total] FROM [MatchLocations] GROUP BY [EndpointId])\" /></Tables>"
            + "<Joins><Join Name=\"EndpointsCounts\" PrimaryTable=\"Endpoints\" ForeignTable=\"Counts\" Definition=\"[Counts].[EndpointId] = [Endpoints].[Id]\" /></Joins>"
            + "<SharedFilters><Filter Name=\"Endpoints\" Type=\"Int\" List=\"Endpoints\" /></SharedFilters>"
            + "<ValuesLists><List Name=\"Endpoints\" Type=\"Data\" Definition=\"Endpoints\" KeyColumn=\"Id\" DisplayColumn=\"Name\" /></ValuesLists></Definition>");
        // As Engine.LoadDefinition readies the definition that the settings hold.
        typeof(Definition).GetMethod("Initialize", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(definition, null);
        var engine = new Engine(definition);
        var report = new ReportDefinition(engine);
        report.AddColumn(engine.FindField("Endpoints.Name"));
        report.AddColumn(engine.FindField("Endpoints.Matches"));
        var sql = report.GenerateSql(new RuntimeConfig(DataDestination.View, ReportsPermissionsTests.User(null)), CountSqlPlacement.Separate);
        // Every row is read so that an error anywhere in executing the batch surfaces as an
        // exception. There are no value assertions.
        using (var db = DbHelper.Create())
        using (var reader = db.CreateReader(sql.Select))
            while (reader.Read()) { }
    }

    [Fact]
    public void DateMnemonicsResolveToDatesWhenRun()
    {
        var condition = new DateFilterCondition { UseMnemonics = true, Operator = DateConditionOperator.Today };
        // With mnemonics on, the condition text carries a DATECOND marker until ResolveMnemonics
        // replaces it. Here, Today must become today's date in SqlHelper.GetDateString form.
        var sql = DateFilterCondition.ResolveMnemonics(condition.CreateCondition("[Matches].[Timestamp]").ToString());
        Assert.Contains(SqlHelper.GetDateString(DateTime.Now.Date), sql);
        Assert.DoesNotContain("DATECOND", sql);
    }

    /// <summary>
    /// Each name is inserted as its own statement on one connection, with only Name set. An empty
    /// call opens the connection and inserts nothing.
    /// </summary>
    static void AddEndpoints(params string[] names)
    {
        using (var db = DbHelper.Create())
            foreach (var name in names)
            {
                var insert = new SqlInsert(DbSchema.Endpoints);
                insert.AddField(DbSchema.Endpoints.Name, name);
                db.ExecuteNonQuery(insert);
            }
    }

    static UserInfo UserWithoutLocalTimes()
    {
        // The report batch then starts without DECLARE @LocalTimeDiff ... GETDATE() - GETUTCDATE(), which SQLite cannot run.
        var user = new UserInfo { Id = Guid.NewGuid() };
        user.Profile.Data.DisplayLocalTime.Value = false;
        return user;
    }

    [Fact]
    public void StoredReportsSerializeCompareAndLoadWithTheReportsTheyUse()
    {
        // used is the referenced report and main the referencing one. usedName is the column
        // inside used that main links to, and name is main's own column.
        Guid used = Guid.NewGuid(), main = Guid.NewGuid(), owner = Guid.NewGuid(), usedName = Guid.NewGuid(), name = Guid.NewGuid();
        Func<Guid, string, string, bool, StoredColumnConfig> column = (id, entity, field, custom) =>
            new StoredColumnConfig { Id = id, Reference = new ColumnReference { Entity = entity, Field = field, IsCustom = custom } };
        var usedReport = new StoredReport();
        usedReport.Columns.Add(column(usedName, "Endpoints", "Name", false));
        var report = new StoredReport();
        report.Columns.Add(column(name, "Endpoints", "Name", false));
        // A custom column refers to another report by putting the report id in Entity and that
        // report's column id in Field. This is why GetUsedReports below yields exactly used.
        report.Columns.Add(column(Guid.NewGuid(), used.ToString(), usedName.ToString(), true));
        report.Links.Add(new ColumnsLink { From = new LinkedColumn { ColumnId = name }, To = new LinkedColumn { ReportId = used, ColumnId = usedName } });
        // The filter is keyed by the column id as a string, and its plain value is what must stay
        // out of the XML.
        report.Filter.AddFilterItemValue(name.ToString(), StringConditionOperator.Equals, "secret name");

        // The plain value must not appear in the serialized XML, yet it stays readable in memory.
        // Reading the XML back with ReportFlags.Encrypted gives columns equal to the original's,
        // ids included.
        var xml = report.SerializeToXml();
        Assert.DoesNotContain("secret name", xml);
        Assert.Equal("secret name", report.Filter.Values.OfType<FilterItemValue>().Single().Value);
        Assert.Equal(new[] { used }, report.GetUsedReports().Keys);
        var read = StoredReport.DeserializeFromXml<StoredReportWrapper>(xml, ReportFlags.Encrypted);
        Assert.True(read.AreColumnsTheSame(report, ColumnConfigComparisonOptions.CompareId));
        // usedReport has one column while report has two, so the comparison must fail.
        Assert.False(read.AreColumnsTheSame(usedReport));

        using (var db = DbHelper.Create())
        {
            // used is stored without an owner and main with one, and both rows exist before
            // LoadReport runs. The UsedReports column gets the referenced ids from
            // GetUsedReportsAsXml.
            foreach (var stored in new[] { Tuple.Create(used, usedReport, (Guid?)null), Tuple.Create(main, report, (Guid?)owner) })
            {
                var insert = new SqlInsert(DbSchema.Reports);
                insert.AddField(DbSchema.Reports.Id, stored.Item1);
                insert.AddField(DbSchema.Reports.Title, "Report " + stored.Item1);
                insert.AddField(DbSchema.Reports.Definition, stored.Item2.SerializeToXml());
                insert.AddField(DbSchema.Reports.Flags, (int)ReportFlags.Encrypted);
                insert.AddField(DbSchema.Reports.UsedReports, stored.Item2.GetUsedReportsAsXml());
                insert.AddField(DbSchema.Reports.OwnerId, stored.Item3);
                db.ExecuteNonQuery(insert);
            }
            // LoadReport returns the owner through its out parameter. The filter value appearing
            // in the generated SQL proves it was restored from the encrypted definition on load.
            var definition = new Engine(Engine.LoadDefinition()).LoadReport(db, main, out var ownerId);
            Assert.Equal(owner, ownerId);
            var sql = definition.GenerateSql(new RuntimeConfig(DataDestination.View, UserWithoutLocalTimes()), CountSqlPlacement.Separate).Select.ToString();
            Assert.Contains("secret name", sql);
        }

        // ChangeReportId returns true here because read refers to used. Afterwards the only used
        // report is main.
        Assert.True(read.ChangeReportId(used, main));
        Assert.Equal(new[] { main }, read.GetUsedReports().Keys);
    }

    /// <summary>
    /// The provider gives red then blue, while the test expects blue then red from ValuesList.Load,
    /// so Load orders the pairs by name.
    /// </summary>
    public class Colours : IValuesListProvider
    {
        public List<NameValuePair<object>> GetValues() => new List<NameValuePair<object>> { new NameValuePair<object>("red", 1), new NameValuePair<object>("blue", 2) };
    }

    [Fact]
    public void FilterConfigurationCarriesTheValueLists()
    {
        AddEndpoints("listed endpoint");
        var engine = new Engine(Engine.LoadDefinition());
        var report = new ReportDefinition(engine);
        report.AddColumn(engine.FindField("Endpoints.Id"));
        using (var db = DbHelper.Create())
        {
            // The seeded endpoint name must appear in the list item's Data, so a data-type list is
            // filled from the database when the filter configuration is built.
            var item = report.GetFilterConfig(db, UserWithoutLocalTimes()).OfType<ListFilterItem>().Single(i => i.Id == "Endpoints.Id.Endpoints");
            Assert.Contains(item.Data, p => p.Name == "listed endpoint");
        }
        // A Code-type list names its provider by assembly-qualified type name in Definition.
        var list = new ValuesList { Name = "Colours", Type = ValuesListType.Code, Definition = typeof(Colours).AssemblyQualifiedName };
        Assert.Equal(new[] { "blue", "red" }, list.Load().Select(p => p.Name));
    }

    [Fact]
    public void AGridFilterBecomesSqlAndIsSavedToTheProfile()
    {
        // FilterConfigurationKey is the key under which SaveToProfile stores the filter and under
        // which it is read back below.
        var filter = new GridFilter { Filter = new FilterItemValueGroup(), FilterConfigurationKey = "users" };
        filter.Filter.AddFilterItemValue("Name", StringConditionOperator.Contains, "adm");
        filter.Filter.AddFilterItemValue("LastLogOnTime", DateConditionOperator.Today, null);
        var provider = new SystemUsersFilterInfoProvider(DbSchema.SystemUsers);
        var select = new SqlSelect(DbSchema.SystemUsers);
        select.AddField(DbSchema.SystemUsers.Name);
        // BuildFilter turns the grid filter into a condition, and BuildFilterConditionsAndJoins
        // applies it to the select. Mnemonics are resolved last, so the text can run as plain SQL.
        var sql = DateFilterCondition.ResolveMnemonics(provider.BuildFilterConditionsAndJoins(provider.BuildFilter(filter), select).ToString());
        Assert.Contains(SqlHelper.GetDateString(DateTime.Now.Date), sql);
        using (var db = DbHelper.Create())
        using (var reader = db.CreateReader(new SqlSimpleClause(sql)))
            Assert.False(reader.Read());

        filter.SaveToProfile();
        // The saved value is read through fresh UserSettings for the current user id and must
        // equal the filter group itself.
        Assert.Equal(filter.Filter, new UserSettings(ServicesRegistry.UserSettings.UserId).UI.Filters.Get("users", false).Value);
    }
}

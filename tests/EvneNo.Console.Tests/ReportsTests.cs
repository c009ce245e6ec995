using System;
using System.IO;
using System.Linq;
using EvneNo.Console.Reports;
using EvneNo.Console.Reports.Design;
using EvneNo.Console.Reports.Entities;
using EvneNo.Console.Reports.Filtering;
using EvneNo.Console.Security;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;
using Xunit;

public class ReportsTests
{
    static ReportsTests()
    {
        TestHost.Start();
    }

    [Fact]
    public void LoadsTheReportDataModel()
    {
        var definition = Engine.LoadDefinition();
        Assert.Equal(new[] { "Endpoints", "Locations", "Matches" }, definition.Entities.Select(e => e.Name));
    }

    [Fact]
    public void GeneratesTheSqlOfAReportOverItsJoins()
    {
        var engine = new Engine(Engine.LoadDefinition());
        var report = new ReportDefinition(engine);
        report.AddColumn(engine.FindField("Endpoints.Name"));
        report.AddColumn(engine.FindField("Matches.Match")).Aggregate = new Aggregation(AggregationType.Count);
        var sql = report.GenerateSql(new RuntimeConfig(DataDestination.View, UserInfo.Create()), CountSqlPlacement.Separate);
        Assert.Equal("DECLARE @LocalTimeDiff datetime;SET @LocalTimeDiff = (GETDATE() - GETUTCDATE());\n;\nSELECT [Endpoints].[Name] AS [Endpoints_Name], COUNT([Matches].[Match]) AS [Matches_Match] FROM Endpoints"
            + " INNER JOIN [MatchLocations] ON [Endpoints].[Id] = [MatchLocations].[EndpointId]"
            + " INNER JOIN [Matches] ON [MatchLocations].[Id] = [Matches].[MatchLocationId] GROUP BY [Endpoints].[Name]", sql.Select.ToString());
    }

    [Fact]
    public void DateMnemonicsResolveToDatesWhenRun()
    {
        var condition = new DateFilterCondition { UseMnemonics = true, Operator = DateConditionOperator.Today };
        var sql = DateFilterCondition.ResolveMnemonics(condition.CreateCondition("[Matches].[Timestamp]").ToString());
        Assert.Contains(SqlHelper.GetDateString(DateTime.Now.Date), sql);
        Assert.DoesNotContain("DATECOND", sql);
    }
}

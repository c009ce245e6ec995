/*
 * Checks that report data, report counts, column filters, linked reports and tag filters return
 * only the endpoints and tags that a user's role rights reach. Also checks that a purge filtered
 * through a joined table deletes only the matching log rows, and that the default system policy
 * can be stored. Rows are added through Insert, and users come from User, which can grant a role
 * View rights on one tag. Every test uses its own name prefix and a fresh tag, so the rows left by
 * other tests in the shared database never reach its assertions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EvneNo;
using EvneNo.Console;
using EvneNo.ClientSettings.Core;
using EvneNo.Console.Config;
using EvneNo.Console.Data;
using EvneNo.Console.Endpoints;
using EvneNo.Console.Export;
using EvneNo.Console.Policies;
using EvneNo.Console.Reports;
using EvneNo.Console.Reports.Design;
using EvneNo.Console.Reports.Entities;
using EvneNo.Console.Reports.Filtering;
using EvneNo.Console.Reports.Serialization;
using EvneNo.Console.Security;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;
using EvneNo.Security;
using Xunit;

public class ReportsPermissionsTests
{
    /// <summary>
    /// This runs once, before the first test of the class, so the host and the authorization
    /// registration are ready before any database or service call.
    /// </summary>
    static ReportsPermissionsTests()
    {
        TestHost.Start();
        Authorization.RegisterForUnity();
    }

    /// <summary>
    /// Fields come as alternating name and value pairs. For example, (Tags.Name, "x", Tags.Type, 1)
    /// adds two fields. An odd count throws IndexOutOfRangeException at fields[i + 1]. The method
    /// returns the new row's id.
    /// </summary>
    static int Insert(IDb db, DbTable table, params object[] fields)
    {
        var insert = new SqlInsert(table);
        for (int i = 0; i < fields.Length; i += 2)
            insert.AddField((SqlFieldName)fields[i], fields[i + 1]);
        db.ExecuteNonQuery(insert);
        // last_insert_rowid is per connection, so it must run on the same db that ran the insert.
        return db.ExecuteIntScalar(new SqlSimpleClause("SELECT last_insert_rowid()"));
    }

    /// <summary>
    /// A console user, in a role of its own with the right to view the tag's endpoints when a tag is given. Its
    /// profile shows server times: the report batch then has no DECLARE, which SQLite cannot run.
    /// </summary>
    internal static UserInfo User(int? tag)
    {
        using (var membership = new MembershipHelper())
        {
            // The GUID makes the user name, and the role name that reuses it, unique even though
            // every test shares one database.
            var name = "reports " + Guid.NewGuid().ToString("N");
            var user = ServicesRegistry.SystemUsersService.CreateUser(new SystemUser(Guid.Empty, name, false), "pw " + name);
            // With a null tag the user gets no role at all, so it has no endpoint rights.
            if (tag != null)
            {
                Assert.True(membership.CreateRole(new RoleInfo(name)));
                // Value throws if the role lookup finds nothing. The CreateRole assertion above
                // catches that case first.
                var roleId = membership.GetRoleId(name).Value;
                membership.AddUserToRole(user.Id, roleId);
                using (var db = DbHelper.Create())
                    ServicesRegistry.PermissionsProvider.SetEndpointsPermission(db, roleId, tag.Value, EndpointPermissions.View);
            }
            var settings = new UserSettings(user.Id);
            settings.Data.DisplayLocalTime.Value = false;
            settings.Save();
            // Only the id and the users service key are returned. The report code has to resolve
            // the user's rights from these two values.
            return new UserInfo { Id = user.Id, UsersService = MembershipHelper.CurrentUsersServiceKey };
        }
    }

    /// <summary>
    /// Builds a one-column report from an "Entity.Field" name, loads it for the View destination as
    /// the given user, and reads each row's first cell as a string.
    /// </summary>
    static List<string> Rows(string field, UserInfo user)
    {
        var engine = ReportsHelper.CreateEngine();
        var report = new ReportDefinition(engine);
        report.AddColumn(engine.FindField(field));
        using (var db = DbHelper.Create())
            return ReportsHelper.LoadReportData(db, report, new RuntimeConfig(DataDestination.View, user), false).Data.Select(r => (string)r[0]).ToList();
    }

    [Fact]
    public void AReportShowsAUserOnlyTheEndpointsAndTagsItsRightsReach()
    {
        int tag;
        using (var db = DbHelper.Create())
        {
            // The second tag and the "rights unseen" endpoint are never linked to the granted tag,
            // so they must stay hidden from the owner as well.
            tag = Insert(db, DbSchema.Tags, DbSchema.Tags.Name, "rights tag", DbSchema.Tags.Type, (int)TagType.Simple);
            Insert(db, DbSchema.Tags, DbSchema.Tags.Name, "rights other tag", DbSchema.Tags.Type, (int)TagType.Simple);
            var seen = Insert(db, DbSchema.Endpoints, DbSchema.Endpoints.Name, "rights seen");
            Insert(db, DbSchema.Endpoints, DbSchema.Endpoints.Name, "rights unseen");
            Insert(db, DbSchema.TagsEndpoints, DbSchema.TagsEndpoints.TagId, tag, DbSchema.TagsEndpoints.EndpointId, seen);
        }

        // Without rights (and, here, without a licence) a report has no rows.
        var nobody = User(null);
        Assert.Empty(Rows("Endpoints.Name", nobody));
        Assert.Empty(Rows("Tags.Name", nobody));

        // The owner's role can view only the tag's endpoints, so exactly one endpoint and one tag
        // are expected.
        var owner = User(tag);
        Assert.Equal(new[] { "rights seen" }, Rows("Endpoints.Name", owner));
        Assert.Equal(new[] { "rights tag" }, Rows("Tags.Name", owner));
    }

    /// <summary>A tag on the endpoint "NAME seen", beside an endpoint "NAME unseen" that has no tag.</summary>
    static int TagOfOneOfTwoEndpoints(string name)
    {
        using (var db = DbHelper.Create())
        {
            // Only the "seen" endpoint is linked to the fresh tag. The "unseen" one shares its
            // name prefix, so a filter on the prefix alone would match both.
            var tag = Insert(db, DbSchema.Tags, DbSchema.Tags.Name, name + " tag", DbSchema.Tags.Type, (int)TagType.Simple);
            var seen = Insert(db, DbSchema.Endpoints, DbSchema.Endpoints.Name, name + " seen");
            Insert(db, DbSchema.Endpoints, DbSchema.Endpoints.Name, name + " unseen");
            Insert(db, DbSchema.TagsEndpoints, DbSchema.TagsEndpoints.TagId, tag, DbSchema.TagsEndpoints.EndpointId, seen);
            return tag;
        }
    }

    [Fact]
    public void ACountCoversOnlyTheRowsTheUserMaySee()
    {
        int tag = TagOfOneOfTwoEndpoints("total");

        var engine = ReportsHelper.CreateEngine();
        var report = new ReportDefinition(engine);
        report.AddColumn(engine.FindField("Endpoints.Name"));
        // Prepend puts the count query into sql.Select, so the first column of the first row is
        // the row count. Unrestricted, the count would include "total unseen" and every endpoint
        // from other tests. With the rights applied it is 1.
        var sql = report.GenerateSql(new RuntimeConfig(DataDestination.View, User(tag)), CountSqlPlacement.Prepend);
        using (var db = DbHelper.Create())
        using (var reader = db.CreateReader(sql.Select))
        {
            Assert.True(reader.Read());
            Assert.Equal(1, reader.GetNInt(0));
        }
    }

    [Fact]
    public void AColumnFilterKeepsTheRightsOfTheUser()
    {
        int tag = TagOfOneOfTwoEndpoints("colfilter");

        var engine = ReportsHelper.CreateEngine();
        var report = new ReportDefinition(engine);
        var column = report.AddColumn(engine.FindField("Endpoints.Name"));
        // The Contains "colfilter" condition matches both endpoints. Only the user's rights can
        // remove "colfilter unseen", so a result of one row shows that the filter did not replace
        // the rights clause.
        report.FilterPolicy = FilterPolicy.Greedy;
        var value = new FilterItemValue { Id = column.Id.ToString(), Operator = (int)StringConditionOperator.Contains, Value = "colfilter" };
        report.ColumnFilter.Values.Add(new ColumnFilterItemValue(column, value));
        using (var db = DbHelper.Create())
            Assert.Equal(new[] { "colfilter seen" }, ReportsHelper.LoadReportData(db, report, new RuntimeConfig(DataDestination.View, User(tag)), false).Data.Select(r => (string)r[0]));
    }

    [Fact]
    public void AReportOfAnotherReportCountsOnlyTheEndpointsTheUserMaySee()
    {
        int tag;
        using (var db = DbHelper.Create())
        {
            tag = Insert(db, DbSchema.Tags, DbSchema.Tags.Name, "linked count tag", DbSchema.Tags.Type, (int)TagType.Simple);
            // Both endpoints share platform 7301, so a count that ignored rights would give 2 for
            // that platform.
            var seen = Insert(db, DbSchema.Endpoints, DbSchema.Endpoints.Name, "linked seen", DbSchema.Endpoints.Platform, 7301);
            Insert(db, DbSchema.Endpoints, DbSchema.Endpoints.Name, "linked unseen", DbSchema.Endpoints.Platform, 7301);
            Insert(db, DbSchema.TagsEndpoints, DbSchema.TagsEndpoints.TagId, tag, DbSchema.TagsEndpoints.EndpointId, seen);
        }

        // The used report counts the endpoints of each platform; the main report shows each endpoint with that count.
        Guid used = Guid.NewGuid(), main = Guid.NewGuid(), usedPlatform = Guid.NewGuid(), count = Guid.NewGuid(), platform = Guid.NewGuid();
        // When custom is true, Entity holds the used report's id and Field holds that report's
        // column id, as the third main column does.
        Func<Guid, string, string, bool, StoredColumnConfig> column = (id, entity, field, custom) =>
            new StoredColumnConfig { Id = id, Reference = new ColumnReference { Entity = entity, Field = field, IsCustom = custom } };
        var usedReport = new StoredReport();
        usedReport.Columns.Add(column(usedPlatform, "Endpoints", "Platform", false));
        usedReport.Columns.Add(column(count, "Endpoints", "Name", false));
        usedReport.Columns.Last().Aggregate = new Aggregation(AggregationType.Count);
        var report = new StoredReport();
        report.Columns.Add(column(Guid.NewGuid(), "Endpoints", "Name", false));
        report.Columns.Add(column(platform, "Endpoints", "Platform", false));
        report.Columns.Add(column(Guid.NewGuid(), used.ToString(), count.ToString(), true));
        // This link joins the main report's platform column to the used report's platform column.
        // Each endpoint row therefore receives the count for its own platform.
        report.Links.Add(new ColumnsLink { From = new LinkedColumn { ColumnId = platform }, To = new LinkedColumn { ReportId = used, ColumnId = usedPlatform } });
        using (var db = DbHelper.Create())
        {
            // Each report is stored with its XML definition and its list of used reports, so that
            // LoadReport can find the linked one.
            foreach (var stored in new[] { Tuple.Create(used, usedReport), Tuple.Create(main, report) })
            {
                var insert = new SqlInsert(DbSchema.Reports);
                insert.AddField(DbSchema.Reports.Id, stored.Item1);
                insert.AddField(DbSchema.Reports.Title, "Report " + stored.Item1);
                insert.AddField(DbSchema.Reports.Definition, stored.Item2.SerializeToXml());
                insert.AddField(DbSchema.Reports.UsedReports, stored.Item2.GetUsedReportsAsXml());
                db.ExecuteNonQuery(insert);
            }
            var definition = ReportsHelper.CreateEngine().LoadReport(db, main, out _);
            var rows = ReportsHelper.LoadReportData(db, definition, new RuntimeConfig(DataDestination.View, User(tag)), false).Data;
            // Each row is joined with spaces as name, platform and count. The expected "linked
            // seen 7301 1" rather than a count of 2 shows that the rights also apply inside the
            // used report.
            Assert.Equal(new[] { "linked seen 7301 1" }, rows.Select(r => string.Join(" ", r.Select(Convert.ToString))));
        }
    }

    [Fact]
    public void AFilterTagTakesTheEndpointsItsFilterFindsThatItsOwnerMaySee()
    {
        int tag;
        var ids = new Dictionary<string, int>();
        using (var db = DbHelper.Create())
        {
            // The tag holds "ft-seen" and "other seen". "ft-unseen" has no tag.
            tag = Insert(db, DbSchema.Tags, DbSchema.Tags.Name, "filter sites", DbSchema.Tags.Type, (int)TagType.Simple);
            foreach (var name in new[] { "ft-seen", "ft-unseen", "other seen" })
                ids[name] = Insert(db, DbSchema.Endpoints, DbSchema.Endpoints.Name, name);
            foreach (var name in new[] { "ft-seen", "other seen" })
                Insert(db, DbSchema.TagsEndpoints, DbSchema.TagsEndpoints.TagId, tag, DbSchema.TagsEndpoints.EndpointId, ids[name]);
        }

        var filter = new FilterItemValueGroup();
        using (var db = DbHelper.Create())
        {
            var config = TagProcessor.GetTagFilterConfig(db, filter);
            // The filter configuration offered for tags must not contain the
            // "Endpoints.ID.Endpoints" field.
            Assert.DoesNotContain(config.Config, f => f.Id == "Endpoints.ID.Endpoints");
            // Name Contains "ft-" matches "ft-seen" and "ft-unseen" but not "other seen".
            filter.AddFilterItemValue(config.Config.Single(f => f.Title == "Name").Id, StringConditionOperator.Contains, "ft-");

            List<int> found = null;
            // The callback captures the endpoint ids found for the owner. "ft-unseen" passes the
            // filter but lies outside the owner's rights, so only "ft-seen" should remain.
            new TagProcessor(db).ProcessFilter(filter, User(tag).Id, null, endpoints => { found = endpoints; return false; });
            Assert.Equal(new[] { ids["ft-seen"] }, found);
        }
    }

    [Fact]
    public void APurgeFilteredOnAJoinedTableRemovesOnlyTheMatchingRows()
    {
        using (var db = DbHelper.Create())
        {
            var target = Insert(db, DbSchema.Endpoints, DbSchema.Endpoints.Name, "purge target");
            var other = Insert(db, DbSchema.Endpoints, DbSchema.Endpoints.Name, "purge other");
            // There are two "joined stale" rows on different endpoints and one "joined kept" row
            // on the target. Only one row matches both filter conditions.
            foreach (var row in new[] { Tuple.Create("joined stale", target), Tuple.Create("joined stale", other), Tuple.Create("joined kept", target) })
                Insert(db, DbSchema.LogData, DbSchema.LogData.Message, row.Item1, DbSchema.LogData.EndpointId, row.Item2);
        }
        var filter = new FilterGroup();
        filter.Add(new StringFilterCondition(LogFilterId.Message.ToString()) { Operator = StringConditionOperator.Contains, Value = "joined stale" });
        filter.Add(new StringFilterCondition(LogFilterId.EndpointName.ToString()) { Operator = StringConditionOperator.Equals, Value = "purge target" });
        GridTests.SchedulePurgeAndRun(filter);

        // This reads back every "joined %" log row together with its endpoint name through the
        // join, to see what the purge left.
        var rows = new SqlSelect(DbSchema.LogData);
        rows.AddField(DbSchema.LogData.Message);
        rows.AddField(DbSchema.Endpoints.Name);
        rows.Joins.Add(new SqlJoin(DbSchema.Endpoints, DbSchema.Endpoints.Id, DbSchema.LogData.EndpointId));
        rows.Where.Add(DbSchema.LogData.Message, SqlComparisonOperator.Like, "joined %");
        using (var db = DbHelper.Create())
        {
            var left = new List<string>();
            using (var reader = db.CreateReader(rows))
                while (reader.Read())
                    left.Add(reader.GetString(0) + " / " + reader.GetString(1));
            // Descending order makes the comparison fixed: "joined stale…" sorts before "joined
            // kept…" because 's' comes after 'k'.
            Assert.Equal(new[] { "joined stale / purge other", "joined kept / purge target" }, left.OrderByDescending(r => r));
        }
    }

    [Fact]
    public void TheDefaultSystemPolicyLoadsAndIsStored()
    {
        var policy = PoliciesDataHandler.GetDefaultSystemPolicy();
        Assert.Equal(ContainerTypes.Settings, policy.FirstContainer.ContainerType);
        // A current user id is set only around the create and cleared in finally, so later tests
        // never run with it.
        SystemUser.CurrentUserId = Guid.NewGuid();
        try
        {
            using (var db = DbHelper.Create())
            {
                var id = PoliciesDataHandler.CreatePolicy(db, policy, false);
                // Reloading by the returned id and comparing names checks that the policy was
                // stored.
                Assert.Equal(policy.Name, PoliciesDataHandler.LoadPolicy(db, id).Name);
            }
        }
        finally
        {
            SystemUser.CurrentUserId = null;
        }
    }
}

/*
 * Tests the policy item services against the test host's database: web sites, Exchange servers,
 * custom folders, cloud storage, SharePoint sites and remote computers. It also covers replacing
 * the Exchange server configuration, filtering the audit log on its formatted information, and
 * grouping a report's rows into week and month periods. The generic Check helper creates a policy
 * of its own and drives each item service through Update, using the load and remove delegates it
 * is given. It then compares the list, rendered as strings by show, after each step.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EvneNo;
using EvneNo.ClientSettings.Core;
using EvneNo.Console;
using EvneNo.Console.Auditing;
using EvneNo.Console.Data;
using EvneNo.Console.DataFiltering;
using EvneNo.Console.Policies;
using EvneNo.Console.Reports;
using EvneNo.Console.Reports.Design;
using EvneNo.Console.Reports.Entities;
using EvneNo.Console.Reports.Filtering;
using EvneNo.Console.Security;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;
using EvneNo.Security;
using Xunit;

/// <summary>The policy item lists, the audit log's formatted information and the time series of a report.</summary>
public class PoliciesTests
{
    /// <summary>
    /// Runs once before the first test of the class, so every test finds the host started and
    /// Authorization registered for Unity.
    /// </summary>
    static PoliciesTests()
    {
        TestHost.Start();
        Authorization.RegisterForUnity();
    }

    /// <summary>
    /// Adds an item, refuses another with the same key, edits the first into a second item (its key is then free
    /// again) and removes the edited one: the list shows each step.
    /// </summary>
    static void Check<T>(PolicyItemsService<T> service, Func<IDb, DataRequestParams, Guid, PagedDataResult<T>> load, Action<List<long>, Guid> remove,
        Func<T, string> show, T first, T same, T edited) where T : PolicyBaseListItem
    {
        // A new policy for each call keeps the items of one kind apart from those of the other
        // kinds.
        Guid policyId;
        using (var db = DbHelper.Create())
            policyId = PoliciesDataHandler.CreatePolicy(db, Policy.CreateHelperPolicy(0, typeof(T).Name), false);
        // Reloads through a new connection each time, ordered by Id ascending, and renders each
        // item with show so lists compare as plain strings.
        Func<IEnumerable<string>> list = () =>
        {
            using (var db = DbHelper.Create())
                return load(db, new DataRequestParams { Order = new FieldOrderCollection { new FieldOrder("Id", true) } }, policyId).Data.Select(show).ToList();
        };
        // Update with true adds the item and returns its new id; the next call, with an item of
        // the same key, must throw InformationException.
        var id = service.Update(policyId, first, true).Value;
        Assert.Throws<InformationException>(() => service.Update(policyId, same, true));
        // Giving edited the first item's id makes Update with false change that row in place,
        // moving it off first's key.
        edited.Id = id;
        service.Update(policyId, edited, false);
        // Adding first again now succeeds because the edit freed its key; its row gets a higher
        // Id, so the Id-ordered list shows edited before first.
        service.Update(policyId, first, true);
        Assert.Equal(new[] { show(edited), show(first) }, list());
        // Removing the original id drops the edited row and leaves only the re-added first.
        remove(new List<long> { id }, policyId);
        Assert.Equal(new[] { show(first) }, list());
    }

    [Fact]
    public void EachPolicyListKindTakesEditsAndRemovesItemsAndRefusesDuplicates()
    {
        // A current user is set for the checks and cleared in finally, so later tests start
        // without one.
        SystemUser.CurrentUserId = Guid.NewGuid();
        try
        {
            var sites = new PolicyWebSitesService();
            // Here same repeats first's Url with the default Type but no credentials, and is still
            // refused. Edited keeps the Url but changes Type, which lets first be added again
            // after the edit.
            Check(sites, sites.LoadData, sites.Remove, i => i.Url + "|" + i.Type + "|" + i.User + "|" + i.Password,
                new WebSiteItem { Url = "http://w1", User = "ann", Password = "pw" }, new WebSiteItem { Url = "http://w1" },
                new WebSiteItem { Url = "http://w1", Type = ItemIncludeType.ExcludeFromSearch, User = "bob", Password = "pw2", PasswordHandler = { ChangePassword = true } });

            var exchange = new PolicyExchangeServersService();
            // Two servers are stored first so items can refer to real server ids; servers[0] and
            // servers[1] are their ids in the order they are loaded.
            exchange.UpdateServersConfiguration(new List<ExchangeServerConfig> { new ExchangeServerConfig { HostUrl = "https://mail1" }, new ExchangeServerConfig { HostUrl = "https://mail2" } });
            List<int> servers;
            using (var db = DbHelper.Create())
                servers = PolicyExchangeServersService.LoadServersConfiguration(db, false).Select(s => s.Id).ToList();
            // The duplicate points at the same server with no mailbox; the edit moves the item to
            // the second server with the mailbox ann.
            Check(exchange, exchange.LoadData, exchange.Remove, i => i.ServerId + "|" + i.Mailbox,
                new ExchangeServerItem { ServerId = servers[0] }, new ExchangeServerItem { ServerId = servers[0] }, new ExchangeServerItem { ServerId = servers[1], Mailbox = "ann" });

            var folders = new PolicyCustomFoldersService();
            // The edit keeps the Path but sets Type to IncludeInSearch, which frees the key of
            // first's Path with the default Type.
            Check(folders, folders.LoadData, folders.Remove, i => i.Path + "|" + i.Type,
                new CustomFolderItem { Path = "C:\\a" }, new CustomFolderItem { Path = "C:\\a" }, new CustomFolderItem { Path = "C:\\a", Type = ItemIncludeType.IncludeInSearch });

            var clouds = new PolicyCloudStorageService();
            // Two random provider ids; the items differ only by provider, with the same account.
            Guid box = Guid.NewGuid(), drive = Guid.NewGuid();
            Check(clouds, clouds.LoadData, clouds.Remove, i => i.Provider + "|" + i.UserAccount,
                new CloudStorageItem { Provider = box, UserAccount = "ann" }, new CloudStorageItem { Provider = box, UserAccount = "ann" }, new CloudStorageItem { Provider = drive, UserAccount = "ann" });

            var sharePoint = new PolicySharePointSitesService();
            Check(sharePoint, sharePoint.LoadData, sharePoint.Remove, i => i.Url,
                new SharePointSiteItem { Url = "http://sp1" }, new SharePointSiteItem { Url = "http://sp1" }, new SharePointSiteItem { Url = "http://sp2" });

            var computers = new PolicyRemoteComputersService();
            // Items built here differ only by Address; type and mode stay fixed.
            Func<string, RemoteComputerItem> computer = address => new RemoteComputerItem { Address = address, Type = RemoteComputerType.NetBiosName, Mode = RemoteComputerMode.AuthOnly };
            Check(computers, computers.LoadData, computers.Remove, i => i.Address, computer("pc-1"), computer("pc-1"), computer("pc-2"));
        }
        finally
        {
            SystemUser.CurrentUserId = null;
        }
    }

    [Fact]
    public void TheExchangeServersListIsReplacedKeepingPasswordsNotChanged()
    {
        var service = new PolicyExchangeServersService();
        Func<List<ExchangeServerConfig>> load = () =>
        {
            using (var db = DbHelper.Create())
                return PolicyExchangeServersService.LoadServersConfiguration(db, false);
        };
        // The second server leaves Type unset, so it reads back as 0, while Server2007Sp1 reads
        // back as 1.
        service.UpdateServersConfiguration(new List<ExchangeServerConfig>
        {
            new ExchangeServerConfig { HostUrl = "https://ex1", User = "ann", Password = "pw1", Type = ExchangeServerType.Server2007Sp1 },
            new ExchangeServerConfig { HostUrl = "https://ex2", User = "bob", Password = "pw2" },
        });
        var servers = load();
        Assert.Equal(new[] { "https://ex1|ann|pw1|1", "https://ex2|bob|pw2|0" }, servers.Select(s => s.HostUrl + "|" + s.User + "|" + s.Password + "|" + (int)s.Type));

        // The first is edited without a new password, the second left out, a third added.
        servers[0].HostUrl = "https://ex1b";
        // With a null password, the stored one is kept: the renamed server still reads back with
        // pw1.
        servers[0].Password = null;
        // The list replaces the stored configuration as a whole: ex2, left out here, is gone
        // afterwards, and ex3 is added.
        service.UpdateServersConfiguration(new List<ExchangeServerConfig> { servers[0], new ExchangeServerConfig { HostUrl = "https://ex3", User = "cy", Password = "pw3" } });
        Assert.Equal(new[] { "https://ex1b|ann|pw1", "https://ex3|cy|pw3" }, load().Select(s => s.HostUrl + "|" + s.User + "|" + s.Password));
    }

    [Fact]
    public void TheAuditLogIsFilteredOnTheInformationAsItsTypeFormatsIt()
    {
        var storage = new AuditStorageProvider();
        using (var db = DbHelper.Create())
        {
            // Rolled back at the end: the audit log is left as it was.
            db.BeginTransaction(IsolationLevel.ReadCommitted);
            // The information comes from a delegate. The first two rows carry the same user name
            // and differ only by type.
            storage.Store(db, new AuditLogItem(AuditType.AdminPasswordChange, () => "carol"));
            storage.Store(db, new AuditLogItem(AuditType.UserPasswordChange, () => "carol"));
            // JoinStrings packs the user, old login and new login into one information value,
            // which this type formats as "Old login: old, new login: new".
            storage.Store(db, new AuditLogItem(AuditType.AdminUserChange, () => AuditInfoArgs.JoinStrings(new[] { "dan", "old", "new" })));
            // Builds a Contains condition on Information, selects only Type, and lets
            // AuditFilterInfoProvider add the conditions and joins. It runs on the same
            // connection, inside the transaction, so the uncommitted rows are seen.
            Func<string, List<AuditType>> find = text =>
            {
                var filter = new FilterGroup();
                filter.Add(new StringFilterCondition("Information") { Operator = StringConditionOperator.Contains, Value = text });
                var select = new SqlSelect(DbSchema.AuditLog);
                select.AddField(DbSchema.AuditLog.Type);
                var types = new List<AuditType>();
                using (var reader = db.CreateReader(new AuditFilterInfoProvider().BuildFilterConditionsAndJoins(filter, select)))
                    while (reader.Read())
                        types.Add((AuditType)reader.GetInt(0));
                return types;
            };
            // "Windows user: carol" matches the AdminPasswordChange row but not the
            // UserPasswordChange row with the same argument, so matching follows each type's own
            // wording.
            Assert.Equal(AuditType.AdminPasswordChange, Assert.Single(find("Windows user: carol")));
            Assert.Equal(AuditType.AdminUserChange, Assert.Single(find("Old login: old, new login: new")));
            db.RollbackTransaction();
        }
    }

    [Fact]
    public void AReportGroupsItsRowsByWeekAndByMonth()
    {
        using (var db = DbHelper.Create())
        {
            // An endpoint and then a match location pointing to it are inserted; SQLite's
            // last_insert_rowid() gives each new row's id.
            var endpoint = new SqlInsert(DbSchema.Endpoints);
            endpoint.AddField(DbSchema.Endpoints.Name, "series endpoint");
            db.ExecuteNonQuery(endpoint);
            var location = new SqlInsert(DbSchema.MatchLocations);
            location.AddField(DbSchema.MatchLocations.EndpointId, db.ExecuteIntScalar(new SqlSimpleClause("SELECT last_insert_rowid()")));
            db.ExecuteNonQuery(location);
            var locationId = db.ExecuteIntScalar(new SqlSimpleClause("SELECT last_insert_rowid()"));
            // Four matches, all in February 1999 at 13:30, on days 2, 6, 7 and 28.
            foreach (var day in new[] { 2, 6, 7, 28 })
            {
                var insert = new SqlInsert(DbSchema.Matches);
                insert.AddField(DbSchema.Matches.MatchLocationId, locationId);
                insert.AddField(DbSchema.Matches.Match, "series " + day);
                insert.AddField(DbSchema.Matches.Timestamp, new DateTime(1999, 2, day, 13, 30, 0));
                db.ExecuteNonQuery(insert);
            }
        }
        // A user with the right to view all endpoints (tag 0) sees the rows.
        var user = ReportsPermissionsTests.User(0);
        // Weeks start on Sunday. Days 2 and 6 fall in the week of Sunday 31 January (count 2), and
        // days 7 and 28 are Sundays, each starting its own week (count 1 each).
        Func<AggregationType, IEnumerable<string>> run = type =>
        {
            // A new engine and report for each run: the first column is the timestamp grouped by
            // the given type as a simple time series, the second counts matches.
            var engine = new Engine(Engine.LoadDefinition());
            var report = new ReportDefinition(engine);
            report.AddColumn(engine.FindField("Matches.Timestamp")).Aggregate = new Aggregation(type) { SimpleTimeSeries = true };
            report.AddColumn(engine.FindField("Matches.Match")).Aggregate = new Aggregation(AggregationType.Count);
            // Only periods starting with 1999 are kept, so other rows in the shared database don't
            // affect the result; sorting fixes the order.
            using (var db = DbHelper.Create())
                return ReportsHelper.LoadReportData(db, report, new RuntimeConfig(DataDestination.View, user), false).Data
                    .Where(r => Convert.ToString(r[0]).StartsWith("1999")).Select(r => r[0] + "|" + r[1]).OrderBy(r => r).ToList();
        };
        // 7 February 1999 was a Sunday: it starts a week.
        Assert.Equal(new[] { "1999-01-31 00:00:00|2", "1999-02-07 00:00:00|1", "1999-02-28 00:00:00|1" }, run(AggregationType.Week));
        // All four days fall in February, so a single month row keyed 1999-02-01 counts 4.
        Assert.Equal(new[] { "1999-02-01 00:00:00|4" }, run(AggregationType.Month));
    }
}

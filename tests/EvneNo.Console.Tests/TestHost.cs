using System;
using System.IO;
using EvneNo;
using EvneNo.Config;
using EvneNo.Console;
using EvneNo.Console.Auditing;
using EvneNo.Console.Config;
using EvneNo.Console.Security;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;
using EvneNo.Unity;
using Unity;
using Xunit;

// The tests share the process-wide container, settings and database: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>What a host of the library sets up: the stand-in database and the container's services.</summary>
static class TestHost
{
    static TestHost()
    {
        DbHelper.DatabaseFile = Path.Combine(Path.GetTempPath(), "evneno-tests-" + Guid.NewGuid() + ".db");
        DbHelper.DatabasePassword = "db passphrase";
        SqlServer.Server.Start();
        var container = UnityContainerProvider.Instance;
        container.RegisterInstance<IEventLogger>(EventLogger.CreateGeneralLog());
        container.RegisterInstance<SettingsRepository>(new ConsoleSettingsRepository(false));
        container.RegisterType<UserSettings>();
        container.RegisterInstance<IDataCache>(new SimpleDataCache());
        container.RegisterInstance<IAuditStorageProvider>(new AuditStorageProvider());
        container.RegisterInstance<IPermissionsProvider>(new PermissionsProvider());
        CommonAuthProvider.RegisterForUnity();
        MembershipHelper.RegisterSystemUsersServicesForUnity();
        container.RegisterInstance<IActiveDirectoryConfiguration>(GlobalSettings.Current.AD);
    }

    public static void Start()
    {
    }

    /// <summary>SQL text whose {0}, {1}, ... are values that go to the command as parameters.</summary>
    public static ISqlClause Sql(string sql, params object[] values) => new SqlWithValues(sql, values);

    class SqlWithValues : SqlPart, ISqlClause
    {
        readonly string sql;
        readonly object[] values;

        public SqlWithValues(string sql, object[] values)
        {
            this.sql = sql;
            this.values = values;
        }

        public override string Render(SqlRender render) => string.Format(sql, Array.ConvertAll(values, v => (object)render.Value(v)));
    }
}

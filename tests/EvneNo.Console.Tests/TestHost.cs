/*
 * Sets up once per test process what the library needs from its host: a new password-protected
 * database file in the temp folder, a started server, and container registrations for logging,
 * settings, caching, auditing, permissions, authorization and Active Directory configuration.
 * Tests call the empty Start only to make the static constructor run. Sql builds a clause whose
 * values are rendered through the renderer. Slapd starts a directory server through a script on a
 * free loopback port, registers it as an enabled, active forest in the global settings, and
 * removes it again when disposed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using EvneNo;
using EvneNo.Config;
using EvneNo.Console;
using EvneNo.Console.Auditing;
using EvneNo.Console.Config;
using EvneNo.Console.Security;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;
using EvneNo.Ldap;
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
        // The Guid in the file name gives each test process its own database.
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
        // GlobalSettings.Current is read only after the settings repository has been registered
        // above.
        container.RegisterInstance<IActiveDirectoryConfiguration>(GlobalSettings.Current.AD);
    }

    /// <summary>
    /// The body is empty; the first call triggers the static constructor, and later calls do
    /// nothing.
    /// </summary>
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

        /// <summary>
        /// Each {n} is replaced by what render.Value returns for the n-th value; for Sql("Name =
        /// {0}", "x") the result of render.Value("x") takes the place of {0}.
        /// </summary>
        public override string Render(SqlRender render) => string.Format(sql, Array.ConvertAll(values, v => (object)render.Value(v)));
    }
}

/// <summary>
/// The Active Directory stand-in: slapd with the sample domain corp.test of stubs/ActiveDirectory, on
/// 127.0.0.1 and a free port, as the active forest "Corp" while it runs.
/// </summary>
sealed class Slapd : IDisposable
{
    readonly string folder = Path.Combine(Path.GetTempPath(), "evneno-slapd-" + Guid.NewGuid());
    readonly Process process;

    public Slapd()
    {
        // Binding to port 0 lets the OS pick a free port, and the listener is stopped to release
        // that port for the server.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        var stubs = AppContext.BaseDirectory;
        // Walks up from the base directory until it finds stubs/ActiveDirectory; TrimEnd('/')
        // makes GetDirectoryName move to the parent folder, not merely strip a trailing slash.
        while (!Directory.Exists(Path.Combine(stubs, "stubs", "ActiveDirectory")))
            stubs = Path.GetDirectoryName(stubs.TrimEnd('/'));
        process = Process.Start("sh", $"\"{Path.Combine(stubs, "stubs", "ActiveDirectory", "slapd.sh")}\" {port} \"{folder}\"");
        // Polls the port every 100 ms; once 100 retries have failed (about 10 s) or the process
        // has exited, the filter lets the SocketException escape.
        for (var wait = 0; ; wait++)
        {
            try
            {
                // The first successful connection ends the loop, and the probe client is disposed
                // at once.
                using (new TcpClient("127.0.0.1", port))
                    break;
            }
            catch (SocketException) when (wait < 100 && !process.HasExited)
            {
                Thread.Sleep(100);
            }
        }
        Forest = new Forest { Name = "Corp", Server = "127.0.0.1:" + port, IsEnabled = true, Active = true, ComputerOwnerAttribute = "managedBy", ComputerEmailAttr = "mail" };
        GlobalSettings.Current.AD.Forests.Value.Add(Forest);
    }

    public Forest Forest { get; }

    public void Dispose()
    {
        // The forest is removed from the settings before the process is killed, waited for and its
        // data folder deleted.
        GlobalSettings.Current.AD.Forests.Value.Remove(Forest);
        process.Kill();
        process.WaitForExit();
        Directory.Delete(folder, true);
    }
}

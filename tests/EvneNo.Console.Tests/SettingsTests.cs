/*
 * Checks that settings persist and load with their defaults: global settings in the database with
 * encrypted values kept encrypted, per-user settings keyed by a Guid, the setup config file with
 * its protected password and the https check on the IIS site, replication and user sections, and
 * the editing of service endpoints in a web.config. The static constructor calls TestHost.Start
 * once, before any test in the class runs, so the container and database are ready.
 */
using System;
using System.IO;
using EvneNo;
using EvneNo.Config;
using EvneNo.Console.Config;
using EvneNo.Console.Data;
using EvneNo.Console.Replication;
using EvneNo.Console.Workflow;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;
using EvneNo.Unity;
using Unity;
using Xunit;

public class SettingsTests
{
    static SettingsTests()
    {
        TestHost.Start();
    }

    [Fact]
    public void GlobalAndUserSettingsAreStoredAndEncryptedValuesStayEncrypted()
    {
        var global = GlobalSettings.Current;
        global.General.DbTimeout.Value = 42;
        global.General.RsaPrivateKey.Value = "private key";
        global.Save();

        // A new GlobalSettings instance loads from storage, so these assertions test what Save
        // wrote and not the Current object in memory.
        var reread = new GlobalSettings();
        Assert.Equal(42, (int)reread.General.DbTimeout);
        Assert.Equal("private key", reread.General.RsaPrivateKey.Value);
        // DbBatchSize is never set here, so 500 is its default.
        Assert.Equal(500u, (uint)reread.General.DbBatchSize);

        var select = new SqlSelect(DbSchema.GlobalSettings);
        select.Fields.Add(new SqlSelectField(DbSchema.GlobalSettings.Value));
        select.Fields.Add(new SqlSelectField(DbSchema.GlobalSettings.Encrypted));
        // A stored setting is named by its section and property joined with a dot.
        select.Where.Add(DbSchema.GlobalSettings.Name, SqlComparisonOperator.Equal, "General.RsaPrivateKey");
        using (var db = DbHelper.Create())
        using (var reader = db.CreateReader(select))
        {
            Assert.True(reader.Read());
            // The stored text is not the plain value and the Encrypted flag is set, while the
            // reread setting above returned the plain value.
            Assert.DoesNotContain("private key", reader.GetString(0));
            Assert.True(reader.GetBool(1));
        }

        var one = Guid.NewGuid();
        var user = new UserSettings(one);
        user.Data.DisplayLocalTime.Value = false;
        user.Save();
        Assert.False(new UserSettings(one).Data.DisplayLocalTime);
        // A user with nothing saved gets the default value true.
        Assert.True(new UserSettings(Guid.NewGuid()).Data.DisplayLocalTime);

        reread.General.DbTimeout.Reset(true);
        // A fresh instance reads the default 600 after the reset, so the reset reached storage.
        Assert.Equal(600, (int)new GlobalSettings().General.DbTimeout);
    }

    [Fact]
    public void SetupConfigSavesProtectedValuesEncryptedAndLoadsThemBack()
    {
        var folder = Path.Combine(Path.GetTempPath(), "evneno-setup-" + Guid.NewGuid());
        Directory.CreateDirectory(folder);
        SetupConfiguration.DefaultInstallDirectory = folder;

        var config = new SetupConfig { DatabasePassword = "db secret", WebSiteName = "Console" };
        config.Save();
        var text = File.ReadAllText(SetupConfig.ConfigFilePath);
        Assert.DoesNotContain("db secret", text);
        // The application connection string uses Integrated Security.
        Assert.Contains("Integrated Security", config.ApplicationConnectionString);

        // Loading decrypts the password; DatabaseName was never set, so the loaded value is its
        // default, and the loaded config reports IsUpgrade.
        var loaded = SetupConfig.Load(true);
        Assert.Equal("db secret", loaded.DatabasePassword);
        Assert.Equal("MelvizaMC", loaded.DatabaseName);
        Assert.True(loaded.IsUpgrade);

        var iis = Path.Combine(folder, "applicationHost.config");
        File.WriteAllText(iis, "<configuration><system.applicationHost><sites><site name=\"Console\"><bindings>"
            + "<binding protocol=\"http\" /><binding protocol=\"https\" /></bindings></site></sites></system.applicationHost></configuration>");
        // The environment variable points Microsoft.Web.Administration at the written
        // applicationHost.config, so WebSiteHasHttps reads the site bindings from it.
        Environment.SetEnvironmentVariable(Microsoft.Web.Administration.ServerManager.ConfigPathVariable, iis);
        Assert.True(loaded.WebSiteHasHttps());
        loaded.WebSiteName = "Other";
        // No site with the new name exists in that file, so no https binding is found.
        Assert.False(loaded.WebSiteHasHttps());
    }

    [Fact]
    public void ReplicationAndUserSectionsLoadWithTheirDefaults()
    {
        var replication = ReplicationSettings.Current.Replication;
        Assert.Equal(ReplicationNodeType.None, (ReplicationNodeType)replication.NodeType);
        Assert.False(replication.IsReplicationEnabled);
        Assert.Equal(600, (int)replication.MaxDistributorWaitTime);

        var user = new UserSettings(Guid.NewGuid());
        Assert.Equal(ResultsSettings.GetDefaultColors(), user.Results.Colors.Value);
        Assert.Equal(WorkflowNodesSortType.RuleName, user.Workflow.SortType.Value);
        Assert.Equal(EndpointsSettings.MaxItemsPerPanelDefault, (int)user.Endpoints.MaxItemsPerPanel);
        // With both flags false, Get returns null when nothing is stored; the plain Get below
        // returns a default configuration instead.
        Assert.Null(user.UI.GridConfigurations.Get("grid", false, false));
        var grid = user.UI.GridConfigurations.Get("grid");
        Assert.True(grid.IsDefault);
        grid.Value.Hidden = new System.Collections.Generic.List<string> { "Name" };
        // Hidden was replaced in place, so the configuration is marked modified before Save.
        grid.SetModified();
        user.Save();
        // The saved grid is read back through a new UserSettings for the same UserId.
        Assert.Equal(new[] { "Name" }, new UserSettings(user.UserId.Value).UI.GridConfigurations.Get("grid", false, false).Value.Hidden);
    }

    [Fact]
    public void TheServicesEndpointsOfAWebConfigAreEdited()
    {
        var path = Path.Combine(Path.GetTempPath(), "evneno-web-" + Guid.NewGuid() + ".config");
        File.WriteAllText(path, "<configuration><system.serviceModel><behaviors><serviceBehaviors><behavior name=\"b\"><serviceMetadata httpsGetEnabled=\"true\" />"
            + "</behavior></serviceBehaviors></behaviors><services><service name=\"Console.Services.Reports\" behaviorConfiguration=\"b\">"
            + "<endpoint address=\"https://old.example/Reports.svc\" binding=\"basicHttpBinding\" bindingConfiguration=\"bindConfigSecure\" contract=\"IReports\" />"
            + "<endpoint address=\"mex\" binding=\"mexHttpsBinding\" contract=\"IMetadataExchange\" /></service></services></system.serviceModel></configuration>");
        ServicesProtocolType? protocol = null;
        // Only the Reports endpoint's absolute address is returned and not the relative "mex"; its
        // https scheme sets the protocol to Https.
        Assert.Equal(new[] { new Uri("https://old.example/Reports.svc") }, new WebConfigHelper(path).GetAddresses(ref protocol));
        Assert.Equal(ServicesProtocolType.Https, protocol);

        var config = new WebConfigHelper(path);
        // Asking for Both with an http base URL returns the https form with a trailing slash;
        // after Save, the re-read addresses give Both and a base URL without the slash.
        Assert.Equal("https://console.example/Services/", config.UpdateConfiguration(ServicesProtocolType.Both, "http://console.example/Services", true));
        config.Save();
        protocol = null;
        var addresses = new WebConfigHelper(path).GetAddresses(ref protocol);
        Assert.Equal(ServicesProtocolType.Both, protocol);
        Assert.Equal("https://console.example/Services", WebConfigHelper.GetBaseUrl(addresses));
    }
}

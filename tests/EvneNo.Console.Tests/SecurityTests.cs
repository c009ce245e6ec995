/*
 * Tests licence lookup from the stored settings and seat counts from endpoints, database sign-in
 * and lockout, user and role management, licence-gated permissions, audit writing, and the Active
 * Directory user service backed by a test directory server (Slapd). The static constructor starts
 * the test host once. CreateUser regenerates the roles and creates a database user in the named
 * role. StoreLicence writes licence text into the global settings and saves them. Several tests
 * change shared settings or the current user and reset them at the end.
 */
using System;
using System.Linq;
using System.Text;
using EvneNo.Console;
using EvneNo.Console.Auditing;
using EvneNo.Console.Config;
using EvneNo.Console.Data;
using EvneNo.Console.Endpoints;
using EvneNo.Console.Licensing;
using EvneNo.Console.Security;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;
using EvneNo.Ldap;
using EvneNo.Security;
using EvneNo.Unity;
using Unity;
using Xunit;

// No licence here validates: nothing here can verify a stored licence, so each is refused.
public partial class SecurityTests
{
    static SecurityTests()
    {
        TestHost.Start();
    }

    /// <summary>
    /// Roles are regenerated first so the named role exists; GetRoleId(role).Value throws if it
    /// returns null. The user is created with an empty id, and the id the service assigns is the
    /// one added to the role.
    /// </summary>
    static SystemUser CreateUser(string name, string password, string role)
    {
        using (var membership = new MembershipHelper())
        {
            membership.RegenerateRoles();
            var user = ServicesRegistry.SystemUsersService.CreateUser(new SystemUser(Guid.Empty, name, false), password);
            membership.AddUserToRole(user.Id, membership.GetRoleId(role).Value);
            return user;
        }
    }

    /// <summary>
    /// Expires a year after today. Parsed directly it validates as Valid, yet read back from the
    /// stored settings it is refused.
    /// </summary>
    static readonly string LicenceValidAsText = "[MELVIZALicense]\nName=Test\nDCVER_MIN=9.-1\nExpire=" + DateTime.Today.AddYears(1).ToString("yyyyMMdd") + "\n[MELVIZAFeatureAdmin]\nALLFEATURES=Yes";

    static void StoreLicence(string text)
    {
        // Null clears the stored licence; otherwise the text is stored as UTF-8 bytes, and Save
        // persists it.
        GlobalSettings.Current.General.License.Value = text == null ? null : Encoding.UTF8.GetBytes(text);
        GlobalSettings.Current.Save();
    }

    [Fact]
    public void LicenceComesFromTheSettingsAndSeatsFromTheEndpoints()
    {
        using (var db = DbHelper.Create())
        {
            // Three endpoints: two on the Server platform, with no registered id and with id 1,
            // and one Desktop of Database type with id 2.
            foreach (var endpoint in new[] { Tuple.Create(PlatformType.Server, 0, (int?)null), Tuple.Create(PlatformType.Server, 0, (int?)1), Tuple.Create(PlatformType.Desktop, (int)EndpointTypes.Database, (int?)2) })
            {
                var insert = new SqlInsert(DbSchema.Endpoints);
                insert.AddField(DbSchema.Endpoints.PlatformType, (int)endpoint.Item1);
                insert.AddField(DbSchema.Endpoints.Type, endpoint.Item2);
                insert.AddField(DbSchema.Endpoints.RegisteredId, endpoint.Item3);
                db.ExecuteNonQuery(insert);
            }
        }
        // With no stored licence the licence reads back as Missing, while the seat counts still
        // come from the endpoint rows.
        StoreLicence(null);
        var info = LicenseInfo.GetCurrentData();
        Assert.Equal(LicenseValidationResult.Missing, info.License.Validate());
        Assert.Equal(new[] { 2, 1, 1 }, new[] { info.Servers, info.Desktops, info.TotalEndpoints });

        Assert.Equal(LicenseValidationResult.Valid, License.ParseLicense(LicenceValidAsText).Validate());
        StoreLicence(LicenceValidAsText);
        // The same text stored through the settings reads back as InvalidVersion, not Valid.
        Assert.Equal(LicenseValidationResult.InvalidVersion, LicenseInfo.GetCurrentData().License.Validate());
        StoreLicence(null);
    }

    [Fact]
    public void DatabaseUserSignsInAndIsLockedAfterFailedAttempts()
    {
        var user = CreateUser("alice", "first secret", "User");
        var authenticator = new Authenticator(false);

        // A wrong password and an unknown name both fail; the correct pair succeeds and sets the
        // current user id.
        Assert.Equal(LogOnResult.Failed, authenticator.LogOn("alice", "wrong", false).First);
        Assert.Equal(LogOnResult.Failed, authenticator.LogOn("nobody", "first secret", false).First);
        Assert.Equal(LogOnResult.Success, authenticator.LogOn("alice", "first secret", false).First);
        Assert.Equal(user.Id, SystemUser.CurrentUserId);

        // FailedLogOnCount wrong attempts in a row lock the account, after which even the right
        // password gives Locked.
        for (var i = 0; i < GlobalSettings.Current.Auth.FailedLogOnCount; i++)
            Assert.Equal(LogOnResult.Failed, authenticator.LogOn("alice", "wrong", false).First);
        Assert.Equal(LogOnResult.Locked, authenticator.LogOn("alice", "first secret", false).First);
        SystemUser.CurrentUserId = null;
    }

    [Fact]
    public void UsersAndRolesAreManaged()
    {
        var service = ServicesRegistry.SystemUsersService;
        var bob = CreateUser("bob", "pw one", "User");
        using (var membership = new MembershipHelper())
        {
            Assert.True(membership.CreateRole(new RoleInfo("Auditors")));
            // A second role of the same name is refused.
            Assert.False(membership.CreateRole(new RoleInfo("Auditors")));
            var roleId = membership.GetRoleId("Auditors").Value;
            membership.AddUserToRole(bob.Id, roleId);
            Assert.Equal(new[] { "Auditors", "User" }, membership.GetUserRoles(bob.Id).Select(r => r.Name));

            // The edit changes the password from "pw one" to "pw two". ChangePassword with the old
            // "pw one" then fails, and "pw two" validates.
            Assert.True(service.EditUser(new SystemUser(bob.Id, "bob", false) { DisplayName = "Bob", Email = "bob@example.org" }, "pw two", "pw one"));
            Assert.False(service.ChangePassword(bob.Id, "pw three", "pw one"));
            Assert.True(service.ValidateUser(bob, "pw two"));
            Assert.True(service.LockUser(bob.Id, true));
            Assert.True(service.GetUser(bob.Id).IsLocked);
            Assert.Equal("Bob", service.GetUser(bob.Id).DisplayName);

            // DeleteRole with true refuses while bob is still a member, and succeeds once he is
            // removed.
            Assert.False(membership.DeleteRole(roleId, true));
            membership.RemoveUserFromRole(bob.Id, roleId);
            Assert.True(membership.DeleteRole(roleId, true));
        }
    }

    [Fact]
    public void AnEditOfTheDisplayNameAloneIsSaved()
    {
        var service = ServicesRegistry.SystemUsersService;
        var dora = CreateUser("dora", "dora's pw", "User");
        // With null passwords the edit keeps the password and saves only the display name.
        Assert.True(service.EditUser(new SystemUser(dora.Id, "dora", false) { DisplayName = "Dora" }, null, null));
        Assert.Equal("Dora", service.GetUser(dora.Id).DisplayName);
    }

    [Fact]
    public void WithoutAValidLicenceTheRightsOfTheRolesGiveNoPermissions()
    {
        var user = CreateUser("carol", "carol's pw", "User");
        var provider = ServicesRegistry.PermissionsProvider;
        Guid roleId;
        using (var membership = new MembershipHelper())
            roleId = membership.GetRoleId("User").Value;
        using (var db = DbHelper.Create())
        {
            // The User role gets ManagePolicies and View on tag 3. These rights read back as
            // stored, one tag entry and one code permission for the user, while the core
            // permissions stay empty.
            provider.SetCodePermission(db, roleId, Permission.ManagePolicies, true);
            provider.SetEndpointsPermission(db, roleId, 3, EndpointPermissions.View);
        }
        Assert.Single(provider.GetRolePermissions(roleId, PermissionType.Tag, false));
        Assert.Single(provider.GetUserUidPermissions(user.Id, PermissionType.Code));

        Assert.Empty(provider.GetUserCorePermissions(user.Id));
        StoreLicence(LicenceValidAsText);
        // The cached licence is dropped so LicenseHandler reads the stored text again; it still
        // validates as InvalidVersion, so the core permissions remain empty.
        UnityContainerProvider.Instance.Resolve<IDataCache>().RemoveGlobal(CacheKeys.License);
        Assert.Equal(LicenseValidationResult.InvalidVersion, LicenseHandler.GetLicense().Validate());
        Assert.Empty(provider.GetUserCorePermissions(user.Id));
        StoreLicence(null);
        SystemUser.CurrentUserId = user.Id;
        // For carol, Check is false, tag 3 gives None and Verify throws SecurityException, despite
        // her role's rights.
        var authorization = new Authorization(1);
        Assert.False(authorization.Check(Permission.ManagePolicies));
        Assert.Equal(EndpointPermissions.None, authorization.CheckTag(3));
        Assert.Throws<SecurityException>(() => authorization.Verify(Permission.ManagePolicies));
        SystemUser.CurrentUserId = null;
    }

    [Fact]
    public void AuditRecordsAreWrittenWhenAuditIsOn()
    {
        var user = CreateUser("dave", "dave's pw", "User");
        SystemUser.CurrentUserId = user.Id;
        // Logged while audit is off, so it is not stored. After AuditEnabled is saved, "after" is
        // stored under dave, and the reader expects exactly that one row.
        Audit.Log(AuditType.UserLogOn, "before");
        GlobalSettings.Current.General.AuditEnabled.Value = true;
        GlobalSettings.Current.Save();
        Audit.Log(AuditType.UserLogOn, "after");
        SystemUser.CurrentUserId = null;

        var select = new SqlSelect(DbSchema.AuditLog);
        select.AddField(DbSchema.AuditLog.User);
        select.AddField(DbSchema.AuditLog.Information);
        using (var db = DbHelper.Create())
        using (var reader = db.CreateReader(select))
        {
            Assert.True(reader.Read());
            Assert.Equal("dave", reader.GetString(0));
            Assert.Equal("after", reader.GetString(1));
            Assert.False(reader.Read());
        }
    }

    [Fact]
    public void DirectoryUserSignsInThroughTheActiveDirectoryService()
    {
        var erin = new Guid("c0a7e100-0000-4000-8000-000000000003");
        // Sign-in goes through the directory user service; the setting is reset in finally.
        GlobalSettings.Current.Auth.UsersService.Value = MembershipHelper.GetSystemUsersServiceKey<ADSystemUsersService>();
        try
        {
            using (var slapd = new Slapd())
            {
                // Erin's directory id is added to the User role before she signs in.
                using (var membership = new MembershipHelper())
                {
                    membership.RegenerateRoles();
                    membership.AddUserToRole(erin, membership.GetRoleId("User").Value);
                }
                var authenticator = new Authenticator(false);
                Assert.Equal(LogOnResult.Failed, authenticator.LogOn("erin", "wrong", false).First);
                Assert.Equal(LogOnResult.Success, authenticator.LogOn("erin", "erin's pw", false).First);
                var user = ServicesRegistry.SystemUsersService.GetUser(erin);
                // The path is compared ignoring case and is built from the test server's address
                // and her entry's distinguished name.
                Assert.Equal("LDAP://" + slapd.Forest.Server + "/cn=Erin,ou=Staff,dc=corp,dc=test", user.Path, true);
                Assert.Equal("Corp", user.GetForest().Name);
            }
        }
        finally
        {
            GlobalSettings.Current.Auth.UsersService.Reset();
            SystemUser.CurrentUserId = null;
        }
    }

    [Fact]
    public void DirectoryUsersAreFoundByAccountNameAndComputersAreNot()
    {
        using (new Slapd())
        using (var service = new ADSystemUsersService())
        {
            // A lookup by account name gives one user with her directory id, name, display name
            // and mail; the computer account ws-1$ gives none, and a lookup by her Path finds her
            // again.
            var olga = service.GetUsersByName("olga").Single();
            Assert.Equal(new object[] { new Guid("c0a7e100-0000-4000-8000-000000000004"), "olga", "Olga Example", "olga@corp.test" }, new object[] { olga.Id, olga.Name, olga.DisplayName, olga.Email });
            Assert.Empty(service.GetUsersByName("ws-1$"));
            Assert.Equal("olga", service.GetUsersByName(olga.Path).Single().Name);
        }
    }
}

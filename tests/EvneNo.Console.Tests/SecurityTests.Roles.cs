/*
 * Tests role cloning and renaming, handing a policy on when its owner is removed, and listing
 * console users through both the database and the Active Directory user services. Users come from
 * CreateUser, and directory users from a test directory server started by Slapd. Shared settings
 * and the current user are reset in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvneNo;
using EvneNo.ClientSettings.Core;
using EvneNo.Console;
using EvneNo.Console.Config;
using EvneNo.Console.DataFiltering;
using EvneNo.Console.Policies;
using EvneNo.Console.Security;
using EvneNo.Data;
using EvneNo.Ldap;
using EvneNo.Security;
using EvneNo.Unity;
using Unity;
using Xunit;

public partial class SecurityTests
{
    [Fact]
    public void RoleIsClonedWithTheRightsAskedForAndEdited()
    {
        var provider = ServicesRegistry.PermissionsProvider;
        using (var membership = new MembershipHelper())
        {
            membership.RegenerateRoles();
            Assert.True(membership.CreateRole(new RoleInfo("Readers")));
            var readers = membership.GetRoleId("Readers").Value;
            using (var db = DbHelper.Create())
            {
                // Readers gets one code permission and View on tag 5.
                provider.SetCodePermission(db, readers, Permission.ManagePolicies, true);
                provider.SetEndpointsPermission(db, readers, 5, EndpointPermissions.View);
            }
            // Cloning with CloneRolePermissionTypes.Tags copies only tag rights: Writers gets the
            // single tag entry and no code permission.
            Assert.True(membership.CreateRole(new RoleInfo("Writers"), readers, CloneRolePermissionTypes.Tags));
            var writers = membership.GetRoleId("Writers").Value;
            Assert.Single(provider.GetRolePermissions(writers, PermissionType.Tag, false));
            Assert.Empty(provider.GetRoleUidPermissions(writers, PermissionType.Code));

            // Renaming to a free name succeeds; renaming to the existing name Readers makes
            // EditRole return false.
            var role = membership.GetRole(writers);
            role.Name = "Editors";
            Assert.True(membership.EditRole(role));
            Assert.Equal("Editors", membership.GetRole(writers).Name);
            role.Name = "Readers";
            Assert.False(membership.EditRole(role));
        }
    }

    [Fact]
    public void OnlyTheOwnerChangesAPolicyAndARemovedOwnerHandsItOn()
    {
        var frank = CreateUser("frank", "frank's pw", "User");
        var grace = CreateUser("grace", "grace's pw", "User");
        // The same setting is refused for grace before frank is removed, and accepted afterwards.
        var data = new SaveSettingData { Path = new List<string> { "Search", "Locations" }, Name = "Folders", IsMulti = true, Type = SettingType.Text, Value = "C:\\a" };
        try
        {
            SystemUser.CurrentUserId = frank.Id;
            Guid policy;
            // The policy is created while frank is the current user. Grace, another plain User,
            // then gets a SecurityException when saving a setting into it.
            using (var db = DbHelper.Create())
                policy = PoliciesDataHandler.CreatePolicy(db, Policy.CreateHelperPolicy(0, "Frank's"), true);
            SystemUser.CurrentUserId = grace.Id;
            Assert.Throws<SecurityException>(() => PoliciesDataHandler.SaveSetting(policy, false, data));

            using (var membership = new MembershipHelper())
            {
                // Removing frank with grace's id as the second argument hands his policy to grace,
                // so her save then succeeds; frank is left with no roles.
                membership.RemoveUser(frank.Id, grace.Id);
                Assert.Empty(membership.GetUserRoles(frank.Id));
            }
            Assert.True(PoliciesDataHandler.SaveSetting(policy, false, data));
        }
        finally
        {
            SystemUser.CurrentUserId = null;
        }
    }

    [Fact]
    public void BothUsersListsShowTheConsoleUsers()
    {
        CreateUser("henry", "henry's pw", "User");
        var all = new DataRequestParams();
        // The database user service lists henry with default request parameters and an empty grid
        // filter.
        Assert.Contains("henry", new DbSystemUsersService().LoadUsers(all, new GridFilter(), false, out _).Select(u => u.Name));

        // The directory user olga, known by this fixed id, is named the admin user. She is missing
        // from the directory service's list until EnsureAdminUser adds her, and the setting is
        // reset in finally.
        var olga = new Guid("c0a7e100-0000-4000-8000-000000000004");
        GlobalSettings.Current.Auth.AdminUserName.Value = "olga";
        try
        {
            using (new Slapd())
            using (var service = new ADSystemUsersService())
            {
                Assert.DoesNotContain(service.LoadUsers(all, new GridFilter(), false, out _), u => u.Id == olga);
                service.EnsureAdminUser();
                Assert.Equal("Olga Example", service.LoadUsers(all, new GridFilter(), false, out _).Single(u => u.Id == olga).DisplayName);
            }
        }
        finally
        {
            GlobalSettings.Current.Auth.AdminUserName.Reset();
        }
    }
}

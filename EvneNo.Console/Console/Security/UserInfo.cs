/*
 * Identifies a user by id and users service, and supplies that user's permissions and profile on
 * demand. Create with any mode other than None takes the id and service from the current session
 * and can preload permissions and profile. Otherwise both load on first access. Setting Id or
 * UsersService to a different value drops the loaded permissions and profile, so they reload for
 * the new identity.
 */
using System;
using System.Runtime.Serialization;

using EvneNo.Console.Config;
using EvneNo.Security;

namespace EvneNo.Console.Security
{
    [DataContract(Namespace = Core.Configuration.Namespace)]
    public class UserInfo
    {
        /// <summary>
        /// The cached permissions and profile are not data members, so a deserialized instance
        /// loads them again on first access.
        /// </summary>
        private PermissionInfoCollection permissions;
        private UserSettings profile;
        private Guid? id;
        private string usersService;

        public static UserInfo Create(UserInfoInitializeModes mode = UserInfoInitializeModes.Basic)
        {
            return new UserInfo(mode);
        }

        public UserInfo()
        {
        }

        private UserInfo(UserInfoInitializeModes initializeMode)
        {
            // Mode None leaves every member unset, like the public parameterless constructor.
            if (initializeMode == UserInfoInitializeModes.None)
                return;

            Id = SystemUser.CurrentUserId;
            UsersService = MembershipHelper.CurrentUsersServiceKey;

            if (initializeMode.HasFlag(UserInfoInitializeModes.Permissions))
                permissions = ServicesRegistry.Authorization.Permissions;

            if (initializeMode.HasFlag(UserInfoInitializeModes.Profile))
                profile = ServicesRegistry.UserSettings;
        }

        [DataMember]
        public Guid? Id
        {
            get { return id; }
            set
            {
                if (id == value) return;

                id = value;
                permissions = null;
                profile = null;
            }
        }

        [DataMember]
        public string UsersService
        {
            get { return usersService; }
            set
            {
                if (usersService == value) return;

                usersService = value;
                permissions = null;
                profile = null;
            }
        }

        public PermissionInfoCollection Permissions
        {
            get
            {
                // A user without an id gets an empty collection, which is then cached like a
                // loaded one.
                return permissions != null
                           ? permissions
                           : permissions = Id != null
                                               ? new PermissionsProvider(UsersService).GetUserCorePermissions(Id, CorePermissionsScope.AllWithTagsUpdate)
                                               : new PermissionInfoCollection();
            }
        }

        public UserSettings Profile
        {
            get
            {
                // The profile is built from Id even when Id is null.
                return profile ?? (profile = new UserSettings(Id));
            }
        }
    }
}

/*
 * Manages roles and role membership through stored procedures on one database connection, and
 * registers and resolves the system users service whose key is set in global settings. The Db
 * property opens its own connection on first use when none was passed in, and Dispose closes only
 * a connection opened that way. Regenerate commits and restarts serializable transactions around
 * RegenerateRoles and RegenerateAdmin, so the required roles exist before the admin user is added
 * to the Administrator role. Every role query goes through GetRoles, which reads a fixed column
 * layout into RoleInfo objects.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security;
using EvneNo.Security;
using RoleList = System.Collections.Generic.List<EvneNo.Console.Security.RoleInfo>;
using EvneNo.Data;
using EvneNo.Console.Config;
using EvneNo.Ldap;
using EvneNo.Console.Auditing;
using EvneNo.Unity;
using Unity;
using Unity.Lifetime;
using EvneNo.Data.SqlBuilder;

namespace EvneNo.Console.Security
{
    public class MembershipHelper : IDisposable
    {
        /// <summary>
        /// Runs Regenerate on a helper that borrows the given connection, which must already be
        /// inside a transaction; the helper does not dispose that connection.
        /// </summary>
        internal static void DataRegenerator( IDb db )
        {
            using ( var m = new MembershipHelper( db ) )
            {
                m.Regenerate();
            }
        }

        /// <summary>
        /// The configured key selects which registered ISystemUsersService to resolve and scopes
        /// the role procedures; it is compared with the type-name keys built below.
        /// </summary>
        public static string CurrentUsersServiceKey
        {
            get { return (string)GlobalSettings.Current.Auth.UsersService; }
        }

        public static string GetSystemUsersServiceKey<T>()
            where T : ISystemUsersService
        {
            return GetSystemUsersServiceKey( typeof( T ) );
        }

        public static bool IsAdAuthentication
        {
            get { return CurrentUsersServiceKey.EqualsIgnoreCase( GetSystemUsersServiceKey<ADSystemUsersService>() ); }
        }

        public static string GetSystemUsersServiceKey( Type type )
        {
            if ( type == null ) throw new ArgumentNullException( "type" );
            // The key is the simple type name with no namespace, e.g. "DbSystemUsersService", so
            // it must match the configured value.
            return type.Name;
        }

        static void RegisterSystemUsersServicesForUnity<T>()
            where T : ISystemUsersService
        {
            // The lifetime manager stays with the disposer until registration returns; Detach then
            // leaves it with the container. ContainerControlledLifetimeManager keeps one instance
            // per container for each key.
            using ( var lifetime = new Disposer<ContainerControlledLifetimeManager>() )
            {
                lifetime.Object = new ContainerControlledLifetimeManager();
                UnityContainerProvider.Instance.RegisterType<ISystemUsersService, T>( GetSystemUsersServiceKey<T>(), lifetime.Object );
                lifetime.Detach();
            }
        }

        /// <summary>
        /// Registers both implementations under their type-name keys; GetSystemUsersService later
        /// picks one by the configured key.
        /// </summary>
        public static void RegisterSystemUsersServicesForUnity()
        {
            RegisterSystemUsersServicesForUnity<DbSystemUsersService>();
            RegisterSystemUsersServicesForUnity<ADSystemUsersService>();
        }

        public static ISystemUsersService GetSystemUsersService( bool tryResolve = false )
        {
            // Resolve raises an error when nothing can be built for the key; tryResolve selects
            // the TryResolve path instead.
            if ( !tryResolve )
                return UnityContainerProvider.Instance.Resolve<ISystemUsersService>( CurrentUsersServiceKey );

            return UnityContainerProvider.Instance.TryResolve<ISystemUsersService>( CurrentUsersServiceKey );
        }

        public static void RemoveUserData( IDb db, Guid userId, Guid? newOwnerId )
        {
            if ( db == null ) throw new ArgumentNullException( "db" );
            db.ExecuteStoredProcedure( "dbo.Sec_CleanUpOnUserRemove", userId, "Administrator", newOwnerId );
        }

		public static void UpdateAdminPassword( SystemUser user, string newPassword )
		{
            if ( user == null ) throw new ArgumentNullException( "user" );
            if ( String.IsNullOrEmpty( newPassword ) ) throw new ArgumentException( "newPassword cannot be null or empty.", "newPassword" );
            // Non-admin users return without any change; the admin password lives in global
            // settings and is saved at once.
            if ( !user.IsAdmin ) return;

			var global = GlobalSettings.Current;
			global.Auth.AdminUserPassword.Value = newPassword;
			global.Save();
        }

        /// <summary>
        /// Builds a new list on each call, so callers may change it; RegenerateRoles creates any of
        /// these names that are missing.
        /// </summary>
        internal static List<string> GetRequiredRoleNames()
        {
            return new List<string>()
            {
                "Administrator",
                "User",
            };
        }

        /// <summary>
        /// Either the caller's connection or one opened by the Db getter; dispose is true only in
        /// the second case.
        /// </summary>
        IDb db;
        bool dispose;

        private IDb Db
        {
            get
            {
                // When constructed without a connection, the first access creates and opens one
                // and marks it as owned for Dispose.
                if ( db == null )
                {
                    db = DbHelper.Create();
                    db.OpenConnection();
                    dispose = true;
                }
                return db;
            }
            set
            {
                db = value;
            }
        }
        
        // This must be called inside a transaction.
        private void Regenerate()
        {
            // Commits the caller's open transaction and starts a serializable one, so role
            // creation runs in its own unit of work.
            db.CommitTransaction( true );
            db.BeginTransaction( IsolationLevel.Serializable );

            this.RegenerateRoles();

            // Commits the roles before admin setup, so a failure in RegenerateAdmin cannot roll
            // them back; the last transaction stays open for the caller.
            db.CommitTransaction( true );
            db.BeginTransaction( IsolationLevel.Serializable );

            this.RegenerateAdmin();
        }

        /// <summary>
        /// A null connection defers to lazy creation; a non-null one is borrowed and never disposed
        /// here.
        /// </summary>
        public MembershipHelper( IDb db = null )
        {
            this.Db = db;
        }

        /// <summary>
        /// Returns normally when access is allowed and throws SecurityException otherwise. The
        /// checks run in order: admin, role owner, AssignAllRoles permission on a non-admin role,
        /// then membership. GetRole throws if the role id does not exist.
        /// </summary>
        public void ValidateRoleAccess( Guid roleId, Guid? currentUserId = null )
        {
            if ( !currentUserId.HasValue ) currentUserId = SystemUser.EnsuredCurrentUserId;
            if ( ServicesRegistry.AuthProvider.IsUserInAdminRole() ) return;
            var role = GetRole( roleId );

            // Is owner?
            if ( role.OwnerId == currentUserId.Value ) return;

            // Can assign all roles & role is not admin?
            if ( ServicesRegistry.Authorization.Check( Permission.AssignAllRoles )
                && !role.IsAdmin ) return;

            // Is member of the role?
            var userRoles = GetUserRoles( currentUserId.Value );
            // All is true on an empty list, so a user with no roles is denied.
            if ( userRoles.All( r => r.Id != roleId ) ) throw new SecurityException();
        }

        /// <summary>
        /// Matches names exactly against the required list; e.g. existing roles ["User"] lead to
        /// creating only "Administrator", with no owner.
        /// </summary>
        public void RegenerateRoles()
        {
            var roles = GetAllRoles()
                .Select( role => role.Name )
                .ToArray();

            GetRequiredRoleNames().ForEach( role =>
            {
                if ( !roles.Contains( role ) ) CreateRole( new RoleInfo( role ) );
            } );
        }

        public Guid? GetRoleId( string name )
        {
            // Returns null when the function yields no value; the name lookup is scoped to the
            // current users service key.
            return Db.ExecuteNScalar<Guid>(
                new SqlSelectFunc(
                    new SqlFuncCall( "dbo.func_Sec_GetRoleNameId", CurrentUsersServiceKey, name ) ) );
        }
		
        public void RegenerateAdmin()
        {
			// If admin username is blank then exit.
			if ( String.IsNullOrEmpty((string)GlobalSettings.Current.Auth.AdminUserName) ) return;
			
            var admin = ServicesRegistry.SystemUsersService.EnsureAdminUser();
            if ( admin != null )
            {
                if ( !ServicesRegistry.AuthProvider.IsUserInAdminRole( admin.Id ) )
                {
                    // Add to Administrator role.
                    Guid? roleId = this.GetRoleId( "Administrator" );
                    // The role is looked up by name and must already exist, as RegenerateRoles
                    // ensures.
                    if ( !roleId.HasValue ) throw new ApplicationException( "The Administrator role could not be found." );
                    this.AddUserToRole( admin.Id, roleId.Value );
                }
            }

            // Runs even when EnsureAdminUser returns null.
            PermissionsHelper.AssignAllPermissionsToAdmin( this.Db, CurrentUsersServiceKey );
        }

        public RoleList GetAllRoles( bool includeTemplates = false, string filter = null )
        {
            // An empty filter is treated like no filter; a non-empty one is turned into a
            // match-any pattern before it reaches the procedure.
            if ( filter != null && filter.Length == 0 ) filter = null;
            if ( filter != null ) filter = SqlCondition.GetFilterMatchAny( filter, '\u007F' );
            return GetRoles( "dbo.Sec_GetAllRoles", CurrentUsersServiceKey, includeTemplates, filter );
        }

        private RoleList GetRoles( string spName, params Object[] parameters )
        {
            var roles = new RoleList();
            // Every procedure passed here must return columns in this order: 0 id, 1 name, 2 owner
            // id, 3 AD groups string, 4 AD roots string, 5 template flag, 6 owner name. The reader
            // is disposed even if mapping throws.
            using ( DataRowReader r = Db.CreateReader( spName, parameters ) )
            {
                while ( r.Read() )
                {
                    var role = new RoleInfo(
                        r.GetGuid( 0 ), r.GetString( 1 ), r.GetNGuid( 2 ), r.GetBool( 5 ), r.GetNString( 6 ) );

                    role.SetADGroupsFromString( r.GetNString( 3 ) );
                    role.SetADRootsFromString( r.GetNString( 4 ) );

                    roles.Add( role );
                }
            }

            return roles;
        }

        public void AddUserToRole( Guid userId, Guid roleId )
        {
            this.Db.ExecuteStoredProcedure( "dbo.Sec_AddUserToRole", userId, roleId );
        }

        public bool CreateRole( RoleInfo role, Guid? ownerId = null )
        {
            // Creates a top-level role with no parent and no cloned permissions.
            return this.CreateRole( role, null, CloneRolePermissionTypes.None, ownerId );
        }

        public bool CreateRole( RoleInfo role, Guid? parentId, CloneRolePermissionTypes clonePermissions, Guid? ownerId = null )
        {
            if ( role == null ) throw new ArgumentNullException( "role" );
            // Roots are checked before any database call, so an invalid role writes nothing.
            ValidateADRoots( role );

            return Db.ExecuteStoredProcedureIntScalar( "dbo.Sec_CreateRole",
                role.Name, CurrentUsersServiceKey, ownerId, role.GetADGroupsAsString(), role.GetADRootsAsString(), role.Template, parentId, clonePermissions ) == 1;
        }

        public bool EditRole( RoleInfo role )
        {
            if ( role == null ) throw new ArgumentNullException( "role" );
            ValidateADRoots( role );

            // Also passes the AD auto-role and LDAP tag settings. Outcome 1 returns true, 0
            // returns false, and any other code throws, e.g. -1 gives "Code: -1.".
            int outcome = Db.ExecuteStoredProcedureIntScalar( "dbo.Sec_EditRole",
                role.Id, role.Name, role.GetADGroupsAsString(), GlobalSettings.Current.AD.AllowAutoRoles.Value,
                    role.GetADRootsAsString(),
                GlobalSettings.Current.AD.AllowLdapTags.Value,
                CurrentUsersServiceKey );

            if ( outcome == 1 ) return true;
            if ( outcome == 0 ) return false;

            throw new DataProcessingException( String.Format( "The role could not be updated. Code: {0}.", outcome ) );
        }

        static void ValidateADRoots( RoleInfo role )
        {
            if ( role == null || role.ADRoots.IsEmpty() ) return;
            // A single root whose path is not relative rejects the whole role; a null role or
            // empty root list passes.
            if ( role.ADRoots.Any( r => LdapHelper.GetPathRootType( r.Path ) != PathRootType.Relative ) )
                throw new InformationException( "AD Roots must use relative paths." );
        }

        public RoleList GetUserRoles( Guid? id = null )
        {
            id = SystemUser.GetUserId( id );
            // Returns null rather than an empty list when no user id can be determined.
            if ( id == null ) return null;
            return GetRoles( "dbo.Sec_GetUserRoles", id, CurrentUsersServiceKey );
        }

        public RoleInfo GetRole( Guid id )
        {
            var role = GetRoles( "dbo.Sec_GetRoleById", id ).OneOrDefault();
            // A missing role raises InformationException naming the id instead of returning null.
            if ( role == null ) throw new InformationException( "The role with ID {0} could not be found.", id.ToString() );
            return role;
        }

        public bool DeleteRole( Guid id, bool requiresRoleNotPopulated )
        {
            return Db.ExecuteStoredProcedureIntScalar( "dbo.Sec_DeleteRole", id, requiresRoleNotPopulated ) == 1;
        }

        public void RemoveUser( Guid id, Guid? newOwnerId )
        {
            // The name is read before deletion, and only when user-delete auditing is on; the log
            // falls back to the id string.
            string userName = Audit.CanLog( AuditType.UserDelete )
                ? ServicesRegistry.SystemUsersService.GetUser( id ).Return( r => r.Name, ( _ ) => null )
                : null;

            // Related data is cleaned up before the user is deleted, and the audit entry is
            // written only when deletion reports success.
            MembershipHelper.RemoveUserData( this.Db, id, newOwnerId );
            if ( ServicesRegistry.SystemUsersService.DeleteUser( id ) )
                Audit.Log( this.Db, AuditType.UserDelete, userName ?? id.ToString() );
        }

        public void RemoveUserFromRole( Guid userId, Guid roleId )
        {
            this.Db.ExecuteStoredProcedure( "dbo.Sec_RemoveUserFromRole", userId, roleId );
        }

        public void Dispose()
        {
            this.Dispose( true );
            GC.SuppressFinalize( this );
        }

        protected virtual void Dispose( bool disposing )
        {
            // Only a connection this instance opened is disposed; clearing the field and flag
            // makes a second Dispose do nothing.
            if ( !disposing ) return;
            if ( !this.dispose || db == null ) return;

            db.Dispose();
            db = null;
            dispose = false;
        }
    }
}

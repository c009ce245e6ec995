/*
 * Caches the current user's core permissions from the permissions provider and fetches them again
 * once the cache is cleared or the expiration lapses. Every query calls Refresh first. If the
 * fetch yields null, Permissions returns an empty collection, Check returns false, CheckTag
 * returns None and Verify throws SecurityException.
 */
using System;

using EvneNo.Unity;
using Unity;
using EvneNo.Console.Config;

namespace EvneNo.Console.Security
{
    public class Authorization: IAuthorization
    {
        /// <summary>
        /// Restarted after each fetch, so the cached set stays valid until that period has passed.
        /// </summary>
        private readonly Expiration expiration;   
        private PermissionInfoCollection permissions;   

        public static void RegisterForUnity()
        {
            UnityContainerProvider.Instance.RegisterInstance<IAuthorization>( new Authorization() );
        }

        public Authorization(): this( GlobalSettings.Current.General.PermissionsRefresh )
        {
        }

        public Authorization( int expirationMinutes )
        {
            this.expiration = new Expiration( expirationMinutes );
            // Loads permissions immediately, so the provider is called as soon as the instance is
            // constructed.
            Refresh();
        }

        public void Invalidate()
        {
            // Clearing the cache makes the next query fetch again, even before the expiration
            // lapses.
            this.permissions = null;
        }

        private bool Refresh()
        {
            if( this.permissions != null && this.expiration.IsValid )
                return true;
            
            this.permissions = ServicesRegistry.PermissionsProvider.GetUserCorePermissions( null, CorePermissionsScope.AllWithTagsUpdate );
            this.expiration.Refresh();
            // False only when the provider returned null, which sends callers to their fallbacks.
            return this.permissions != null;
        }

        public PermissionInfoCollection Permissions
        {
            get
            {
                if( !Refresh() )
                    return new PermissionInfoCollection();
                return this.permissions;
            }
        }

        public bool Check( Permission permission )
        {
            // Short-circuiting keeps a null permissions field from being dereferenced.
            return Refresh() && this.permissions.Check( permission );
        }

        public EndpointPermissions CheckTag( int permission )
        {
            if( !Refresh() )
                return EndpointPermissions.None;

            return this.permissions.CheckTag( permission );
        }

        public void Verify( Permission permission )
        {
            if( !Check( permission ) )
                throw new SecurityException();
        }
    }
}

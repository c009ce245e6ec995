using System;
using System.Threading;
using Microsoft.Practices.Prism.Events;
using EvneNo.Config;
using EvneNo.Console.Config;
using EvneNo.Console.Endpoints;
using EvneNo.Console.Security;
using EvneNo.Security;
using EvneNo.Unity;

namespace EvneNo.Console
{
    /// <summary>
    /// A shortcut for commonly used services.
    /// </summary>
    public static class ServicesRegistry
    {
        /// <summary>
        /// Each property resolves from the container on every access; nothing is held here.
        /// </summary>
        public static AuthProvider AuthProvider
        {
            get { return UnityContainerProvider.Resolve<AuthProvider>(); }
        }

        /// <summary>
        /// Provides authorization for current thread (user).
        /// </summary>
        public static IAuthorization Authorization
        {
            get { return UnityContainerProvider.Resolve<IAuthorization>(); }
        }

        /// <summary>
        /// Creates system users service from current configuration.
        /// This should be short-lived object. Use it only when you need to call its methods and then Dispose it immediately.
        /// </summary>
        public static ISystemUsersService SystemUsersService
        {
            // Each access creates a new service that the caller must dispose.
            get { return MembershipHelper.GetSystemUsersService(tryResolve: false); }
        }

        /// <summary>
        /// Provides effective permissions for authenticated principal.
        /// </summary>
        public static IPermissionsProvider PermissionsProvider
        {
            get { return UnityContainerProvider.Resolve<IPermissionsProvider>(); }
        }

        /// <summary>
        /// Built on first use from the console settings; PublicationOnly lets a failed build be
        /// retried.
        /// </summary>
        static readonly Lazy<DebugLogHelper> debugLog = new Lazy<DebugLogHelper> (() => new DebugLogHelper(GlobalSettings.Current.Console.DebugLog), LazyThreadSafetyMode.PublicationOnly);
        public static EventLogger Log { get { return debugLog.Value.Log; } }

        public static TagIdNode TagsHierarchy { get { return UnityContainerProvider.Resolve<TagIdNode>(); } }

        public static UserSettings UserSettings { get { return UnityContainerProvider.Resolve<UserSettings>(); } }

        public static IDataCache Cache { get { return UnityContainerProvider.Resolve<IDataCache>(); } }

        public static IEventAggregator EventAggregator
        {
            get { return UnityContainerProvider.Resolve<IEventAggregator>(); }
        }
    }
}

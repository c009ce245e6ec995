/*
 * Releases process-wide services at shutdown by running a fixed list of cleanup steps in order,
 * each in its own try/catch so one failing step does not stop the rest.
 */
using System;
using System.Collections.Generic;
using EvneNo.Config;
using EvneNo.Console.Config;
using EvneNo.Console.Replication;
using EvneNo.Console.Security;
using EvneNo.Data;
using EvneNo.Ldap;
using EvneNo.Unity;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace EvneNo.Console
{
    public static class Cleaner
    {
        public static void DisposeGlobalResources ()
        {
            // Steps run top to bottom; the ?. calls turn a users service or repository that does
            // not exist into a no-op instead of a caught NullReferenceException.
            var cleanupActions = new List<Action>
            {
                () => MembershipHelper.GetSystemUsersService(tryResolve: true)?.Dispose(),
                () => LdapHelper.DisposeDirectoryInformation(dispose: true),
                () => GlobalSettings.Current.Repository?.Dispose(),
                () => ReplicationSettings.Current.Repository?.Dispose(),
                () => ConfigHelper.Dispose(),
                () => Logger.Reset(),
                () => UnityContainerProvider.Instance.Dispose(),
                () => SqlDependencyHelper.Stop(),
            };
            foreach (var action in cleanupActions)
            {
                try
                {
                    action();
                }
                catch
                {
                    // ignore
                }
            }
        }
    }
}

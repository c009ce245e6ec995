using System;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Unity;
using Unity.Injection;
using EvneNo.Client.Common;
using EvneNo.Config;
using EvneNo.Console.Config;
using EvneNo.Console.Endpoints;
using EvneNo.Console.Security;
using EvneNo.Console.Services;
using EvneNo.Console.Workflow;
using EvneNo.Data;
using EvneNo.Unity;

namespace EvneNo.Console.Data
{
    /// <summary>
    /// Provides database setup and regeneration support.
    /// </summary>
    public static class DataSetup
    {
        /// <summary>
        /// The database settings suspender
        /// </summary>
        private static readonly Suspender dbTimeoutSuspender = new Suspender(null);

        /// <summary>
        /// Regenerates the specified database.
        /// </summary>
        /// <param name="db">The database.</param>
        /// <exception cref="ArgumentNullException"><paramref name="db"/> is <c>null</c>.</exception>
        public static void Regenerate(IDb db)
        {
            if (db == null)
            {
                throw new ArgumentNullException("db");
            }

            // Regenerators run in this fixed order on the caller's connection and transaction; the
            // version record is written only after all of them succeed.
            foreach (var regenerator in new Action<IDb>[]
                                        {
                                            PermissionsHelper.DataRegenerator,
                                            MembershipHelper.DataRegenerator,
                                            WorkflowHelper.DataRegenerator,
                                            EndpointsDataHandler.DataRegenerator,
                                        })
            {
                regenerator(db);
            }

            SetVersionInfo(db);
        }

        /// <summary>
        /// Sets the verions info configuration setting values.
        /// </summary>
        /// <param name="db">The database instance.</param>
        /// <param name="setInitialized">if set to <c>true</c> if also marks the console as initialized.</param>
        /// <exception cref="ArgumentNullException"><paramref name="db"/> is <c>null</c>.</exception>
        public static void SetVersionInfo(IDb db, bool setInitialized = true)
        {
            if (db == null)
            {
                throw new ArgumentNullException("db");
            }

            var currentVersion = VersionHelper.GetCurrentVersion(true);

            var config = GlobalSettings.Current.Setup;
            // The version is stored without its revision, which is kept in a separate setting.
            config.Version.Value = VersionHelper.StripRevision(currentVersion).ToString();
            config.Revision.Value = currentVersion.Revision;

            if (setInitialized)
            {
                config.Initialized.Value = true;

                // The first initialization date is kept; later calls do not overwrite it.
                if (config.Date.Value == null)
                {
                    config.Date.Value = DateTime.UtcNow;
                }
            }

            config.Save();
        }

        /// <summary>
        /// Initializes the settings repository.
        /// </summary>
        /// <param name="settingsAutoRefresh">if set to <c>true</c> it actives settings auto-refresh feature.</param>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Added to the Unity container.")]
        public static void InitializeSettingsRepository(bool settingsAutoRefresh)
        {
            UnityContainerProvider.Instance.RegisterInstance<SettingsRepository>(new ConsoleSettingsRepository(settingsAutoRefresh));
        }

        /// <summary>
        /// Initializes the database.
        /// </summary>
        /// <param name="regenerate">if set to <c>true</c> it enables the database regeneration in case
        /// the console is not initialized.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void InitializeDatabase(bool regenerate = false)
        {
            // force the initialization of the current logger
            // (Always be on the safe side.)
            try
            {
                // ReSharper disable once UnusedVariable
                LogWriter writer = Logger.Writer;
            }
            catch
            {
                // ignore
            }

            using (var db = DbHelper.Create())
            {
                // Another process holding the initialization lock makes this call return without
                // doing anything, so only one instance initializes at a time.
                if (!db.Lock(DataLockType.Initialization, true))
                {
                    return;
                }

                // Serializable isolation keeps key creation and regeneration atomic against
                // concurrent readers of the settings.
                db.BeginTransaction(IsolationLevel.Serializable, false);

                GlobalSettings settings = GlobalSettings.Current;
                // A key pair is generated when either half is missing, and both halves are
                // replaced together so they always match.
                if (settings.General.RsaPrivateKey.Value.IsNullOrEmpty() || settings.General.RsaPublicKey.Value.IsNullOrEmpty())
                {
                    Pair<string, string> keyPair = EncryptionHelper.GenerateRsaKeyPair();
                    settings.General.RsaPrivateKey.Value = keyPair.First;
                    settings.General.RsaPublicKey.Value = keyPair.Second;
                    settings.Save();
                }

                // Regeneration happens only when asked for and only while the console is not yet
                // marked as initialized; SetVersionInfo then sets that flag.
                if (regenerate && !GlobalSettings.Current.Setup.Initialized)
                {
                    Regenerate(db);
                }

                db.CommitTransaction(true);
            }
        }

        /// <summary>
        /// Initializes it for the console.
        /// </summary>
        /// <param name="setupEnterpriseLibrary">if set to <c>true</c> initialized the Microsoft Enterprise Library.</param>
        /// <param name="settingsAutoRefresh">if set to <c>true</c> it enables settings auto-refresh.</param>
        /// <param name="initializeAuthConfig">if set to <c>true</c> initializes authentication settings.</param>
        /// <param name="throwIfSet">if set to <c>true</c> it uses <c>Set</c> option vice <c>SetIfNotSet</c> when initializing Microsoft Enterprise Library.</param>
        public static void Bootstrap(bool setupEnterpriseLibrary = true, bool settingsAutoRefresh = true, bool initializeAuthConfig = true, bool throwIfSet = true)
        {
            if (setupEnterpriseLibrary)
            {
                using (IConfigurationSource configurationSource = ConfigurationSourceFactory.Create())
                {
                    var logFactory = new LogWriterFactory(configurationSource);
                    // With throwIfSet false, a logger or exception manager set earlier is kept
                    // instead of causing an error.
                    Logger.SetLogWriter(logFactory.Create(), throwIfSet);
                    ExceptionPolicy.SetExceptionManager(new ExceptionPolicyFactory(configurationSource).CreateManager(), throwIfSet);
                }
            }

            // The settings repository is registered before the factories below, which read
            // GlobalSettings.Current when resolved.
            InitializeSettingsRepository(settingsAutoRefresh);

            var container = UnityContainerProvider.Instance;
            // These factories resolve the current settings at each resolution rather than
            // capturing one instance at startup.
            container.RegisterType<IEncryptionConfiguration>(
                new InjectionFactory(c => GlobalSettings.Current.General));
            container.RegisterType<IActiveDirectoryConfiguration>(new InjectionFactory(c => GlobalSettings.Current.AD));
            if (initializeAuthConfig)
            {
                container.RegisterType<IAuthConfiguration>(new InjectionFactory(c => GlobalSettings.Current.Auth));
            }
        }

        /// <summary>
        /// Initializes the database timeout and batch size provider.
        /// </summary>
        public static void InitializeDbTimeoutProvider()
        {
            DbSettingsProvider.RegisterForUnity(
                () =>
                {
                    // Reading the settings can itself ask for a database timeout; while that read
                    // is in progress a fixed 600 is returned instead of recursing.
                    if (dbTimeoutSuspender.Suspended)
                    {
                        return 600;
                    }

                    using (dbTimeoutSuspender.Scope())
                    {
                        return (int)GlobalSettings.Current.General.DbTimeout;
                    }
                },
                () => (uint)GlobalSettings.Current.General.DbBatchSize);
        }
    }
}

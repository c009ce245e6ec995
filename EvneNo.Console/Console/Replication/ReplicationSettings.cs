/*
 * Exposes replication settings stored in the database through a settings aggregate backed by
 * ReplicationSettingsRepository. Current is a lazily built shared instance whose holder the
 * registration detector can swap. ProcessSetting instead builds a short-lived instance over a
 * caller-supplied database and disposes its repository once the action returns. The repository
 * maps each load and save onto replication-specific stored procedures.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using EvneNo.Config;
using EvneNo.Data;
using EvneNo.Console.Config;
using EvneNo.Console.Data;

namespace EvneNo.Console.Replication
{
    public class ReplicationSettings : SectionsAggregate
    {
        /// <summary>
        /// Not readonly because the detector's callback replaces the Lazy, after which Current
        /// returns the new one's value; Lazy&lt;T&gt;() builds that value through the public
        /// parameterless constructor.
        /// </summary>
        private static System.Lazy<ReplicationSettings> instance = new System.Lazy<ReplicationSettings>();
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields", Justification = "We're keeping the reference.")]
        private static readonly SectionsAggregateUnityRegistrationDetector<ReplicationSettings> detector = new SectionsAggregateUnityRegistrationDetector<ReplicationSettings>(instance, newInstance => instance = newInstance);

        public static ReplicationSettings Current => instance.Value;

        public ReplicationConfiguration Replication { get; private set; }

        public static void ProcessSetting(IDb db, System.Action<ReplicationSettings> action)
        {
            if (action == null)
            {
                throw new System.ArgumentNullException(nameof(action));
            }

            using (var repository = new ReplicationSettingsRepository(db))
            {
                // The instance should not be used after the action returns, since its repository
                // is disposed right afterwards.
                action(new ReplicationSettings(repository));
            }
        }

        public ReplicationSettings() : this(null) { }

        /// <summary>
        /// When no repository is given, a new one over a null database is created, which starts
        /// auto-refresh; Replication is assigned before Initialize is called.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "It is disposed in Cleaner")]
        public ReplicationSettings(ReplicationSettingsRepository repository) : base(null, repository ?? new ReplicationSettingsRepository(null))
        {
            Replication = new ReplicationConfiguration(this);
            Initialize();
        }
    }

    public class ReplicationSettingsRepository : DbSettingsRepository
    {
        public ReplicationSettingsRepository(IDb db) : base(db)
        {
            // Auto-refresh starts only when no database is supplied, watching the name, value and
            // encrypted columns of the replication settings table; a repository built over a given
            // database does not start it.
            if (db == null)
            {
                InitiateAutoRefresh(DbSchema.ReplicationSettings, new List<string> { DbSchema.ReplicationSettings.Name, DbSchema.ReplicationSettings.Value, DbSchema.ReplicationSettings.Encrypted });
            }
        }
        protected override DataRowReader CreateGetSettingValueReader(IDb db, ISettingValue setting)
        {
            if (db == null)
            {
                throw new System.ArgumentNullException(nameof(db));
            }

            if (setting == null)
            {
                throw new System.ArgumentNullException(nameof(setting));
            }

            // Each reader passes the repository's Passphrase as the last stored procedure
            // argument, falling back to the database's own passphrase when it is null.
            return db.CreateReader("dbo.Data_GetReplicationSetting", System.Data.CommandBehavior.SingleRow, setting.Name, Passphrase ?? db.Passphrase);
        }

        protected override DataRowReader CreateGetSettingsValuesReader(IDb db, List<ISettingValue> settingsToLoad)
        {
            if (db == null)
            {
                throw new System.ArgumentNullException(nameof(db));
            }

            if (settingsToLoad == null)
            {
                throw new System.ArgumentNullException(nameof(settingsToLoad));
            }

            // The requested setting names are sent as a single table argument built by
            // SqlHelper.ToTable.
            return db.CreateReader("dbo.Data_GetReplicationSettings", SqlHelper.ToTable(settingsToLoad.Select(s => s.Name), false), Passphrase ?? db.Passphrase);
        }

        protected override DataRowReader CreateLoadSettingsFromSectionReader(IDb db, SettingsSection section)
        {
            if (db == null)
            {
                throw new System.ArgumentNullException(nameof(db));
            }

            if (section == null)
            {
                throw new System.ArgumentNullException(nameof(section));
            }

            // The section name is sent with a trailing dot, so a section named Replication is sent
            // as "Replication.".
            return db.CreateReader("dbo.Data_LoadReplicationSettingsBySection", section.Name + ".", Passphrase ?? db.Passphrase);
        }

        protected override void SetSettingValue(IDb db, ISettingValue setting, string passphrase)
        {
            if (db == null)
            {
                throw new System.ArgumentNullException(nameof(db));
            }

            if (setting == null)
            {
                throw new System.ArgumentNullException(nameof(setting));
            }

            // The value is sent in its string form together with the default flag; the passphrase
            // is passed only for encrypted settings, and null otherwise.
            db.ExecuteStoredProcedure("dbo.Data_SetReplicationSetting", setting.Name, setting.ToString(), setting.IsDefault, setting.Encrypted ? passphrase : null);
        }
    }
}

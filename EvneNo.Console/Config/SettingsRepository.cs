/*
 * Keeps section settings as named text values. The abstract base lets sections load and save lists
 * of settings and raises Changed. The database form reads rows of (name, value) from readers that
 * the derived class supplies, matches them to settings by name regardless of case, and writes each
 * setting with one call inside a transaction. A timer can poll chosen columns, comparing a hash of
 * their content with the last one, to notice edits made elsewhere.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;

namespace EvneNo.Config
{
    /// <summary>Where settings are stored.</summary>
    public abstract class SettingsRepository : IDisposable
    {
        /// <summary>Raised when stored settings were changed from outside.</summary>
        public event EventHandler Changed;

        /// <summary>Gives the settings of the section their stored values.</summary>
        public abstract void LoadSection(SettingsSection section);

        /// <summary>Gives the settings their stored values again.</summary>
        public abstract void Load(List<ISettingValue> settings);

        /// <summary>Stores the settings: one that holds its default is removed.</summary>
        public abstract void Save(List<ISettingValue> settings);

        /// <summary>
        /// When auto-refresh is on, this runs on the timer's thread-pool thread, so handlers are
        /// not called on the thread that made the repository.
        /// </summary>
        protected void OnChanged() => Changed?.Invoke(this, EventArgs.Empty);

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The base holds nothing to release; derived types override this.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }
    }

    /// <summary>
    /// Settings in the database, read and written by the derived class's procedure calls. Each
    /// reader gives rows of (Name, Value). Encrypted settings are encrypted with the passphrase:
    /// the repository's own, or else the database's. Without a database of its own, each call
    /// opens the application database.
    /// </summary>
    public abstract class DbSettingsRepository : SettingsRepository
    {
        /// <summary>How often auto-refresh looks at the settings table.</summary>
        public static TimeSpan RefreshInterval { get; set; } = TimeSpan.FromSeconds(30);

        /// <summary>
        /// When null, every operation opens its own database through DbHelper.Create and disposes
        /// it afterwards.
        /// </summary>
        readonly IDb db;
        Timer refreshTimer;
        /// <summary>
        /// Base64 SHA-256 of the polled columns at the last look.
        /// </summary>
        string refreshStamp;

        protected DbSettingsRepository(IDb db)
        {
            this.db = db;
        }

        public string Passphrase { get; set; }

        /// <summary>
        /// Used when exactly one setting is loaded; two or more share the many-settings reader.
        /// </summary>
        protected abstract DataRowReader CreateGetSettingValueReader(IDb db, ISettingValue setting);

        protected abstract DataRowReader CreateGetSettingsValuesReader(IDb db, List<ISettingValue> settingsToLoad);

        protected abstract DataRowReader CreateLoadSettingsFromSectionReader(IDb db, SettingsSection section);

        protected abstract void SetSettingValue(IDb db, ISettingValue setting, string passphrase);

        public override void LoadSection(SettingsSection section) =>
            Use(d => Read(CreateLoadSettingsFromSectionReader(d, section), section.Values));

        public override void Load(List<ISettingValue> settings)
        {
            // An empty list makes no database call.
            if (settings.Count > 0)
            {
                Use(d => Read(settings.Count == 1 ? CreateGetSettingValueReader(d, settings[0]) : CreateGetSettingsValuesReader(d, settings), settings));
            }
        }

        public override void Save(List<ISettingValue> settings)
        {
            if (settings.Count == 0)
            {
                return;
            }
            Use(d =>
            {
                // A transaction the caller already opened is joined, not committed here, so the
                // caller's batch commits or fails as one.
                var ownTransaction = d.Transaction == null;
                if (ownTransaction)
                {
                    d.BeginTransaction(System.Data.IsolationLevel.ReadCommitted);
                }
                foreach (var setting in settings)
                {
                    // The repository's own passphrase wins; the database's is used only when that
                    // is null.
                    SetSettingValue(d, setting, Passphrase ?? d.Passphrase);
                }
                if (ownTransaction)
                {
                    d.CommitTransaction();
                }
            });
            // Reached only after every write and the commit succeed; if one throws, the settings
            // stay modified and a later save writes them again.
            foreach (ISettingValueStore setting in settings)
            {
                setting.Saved();
            }
        }

        /// <summary>
        /// Looks at the columns of the table every <see cref="RefreshInterval"/> and raises
        /// <see cref="SettingsRepository.Changed"/> when their content differs from the last look.
        /// </summary>
        protected void InitiateAutoRefresh(DbTable table, List<string> columns)
        {
            var select = new SqlSelect(table);
            foreach (var column in columns)
            {
                select.Fields.Add(new SqlSelectField(column));
            }
            // The first stamp is read at once, so the first tick reports only changes made after
            // setup; a failure here reaches the caller.
            refreshStamp = ReadStamp(select);
            // Ticks start one interval from now and repeat; errors are logged and not rethrown, so
            // one failed look does not end polling.
            refreshTimer = new Timer(state =>
            {
                try
                {
                    var stamp = ReadStamp(select);
                    if (stamp != refreshStamp)
                    {
                        refreshStamp = stamp;
                        OnChanged();
                    }
                }
                catch (Exception ex)
                {
                    ex.LogException("Settings refresh failed.");
                }
            }, null, RefreshInterval, RefreshInterval);
        }

        string ReadStamp(SqlSelect select)
        {
            var text = new StringBuilder();
            Use(d =>
            {
                using (var reader = d.CreateReader(select))
                {
                    while (reader.Read())
                    {
                        for (var i = 0; i < reader.Reader.FieldCount; i++)
                        {
                            // Each cell ends with a NUL and each row with a newline, so the rows
                            // ("ab","c") and ("a","bc") give different text and hashes.
                            text.Append(reader.GetNString(i)).Append('\0');
                        }
                        text.Append('\n');
                    }
                }
            });
            using (var sha = SHA256.Create())
            {
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(text.ToString())));
            }
        }

        static void Read(DataRowReader reader, IEnumerable<ISettingValue> settings)
        {
            // Rows whose name matches no setting are skipped, and a setting with no row keeps its
            // current value. Two settings whose names differ only in case make ToDictionary throw.
            var byName = settings.ToDictionary(s => s.Name, StringComparer.OrdinalIgnoreCase);
            using (reader)
            {
                while (reader.Read())
                {
                    ISettingValue setting;
                    if (byName.TryGetValue(reader.GetString(0), out setting))
                    {
                        ((ISettingValueStore)setting).Load(reader.GetNString(1));
                    }
                }
            }
        }

        /// <summary>
        /// The repository's own database is used but not disposed, since the repository does not
        /// own it.
        /// </summary>
        void Use(Action<IDb> action)
        {
            if (db != null)
            {
                action(db);
                return;
            }
            using (var own = DbHelper.Create())
            {
                action(own);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Only the polling timer is released; the database passed in is left open.
            refreshTimer?.Dispose();
            refreshTimer = null;
        }
    }
}

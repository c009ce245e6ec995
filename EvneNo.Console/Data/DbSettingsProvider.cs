/*
 * Holds two delegates, for the database timeout and the batch size, and calls them again on each
 * read. A host registers one instance in the shared Unity container through RegisterForUnity, and
 * readers reach it through Current.
 */
using System;
using EvneNo.Unity;
using Unity;

namespace EvneNo.Data
{
    /// <summary>The database timeout (seconds) and batch size a host reads from its settings.</summary>
    public sealed class DbSettingsProvider
    {
        readonly Func<int> timeout;
        readonly Func<uint> batchSize;

        /// <summary>
        /// This constructor is private, so RegisterForUnity is the only way to build an instance.
        /// </summary>
        DbSettingsProvider(Func<int> timeout, Func<uint> batchSize)
        {
            this.timeout = timeout;
            this.batchSize = batchSize;
        }

        public int Timeout => timeout();

        public uint BatchSize => batchSize();

        public static DbSettingsProvider Current => UnityContainerProvider.Instance.TryResolve<DbSettingsProvider>();

        public static void RegisterForUnity(Func<int> timeout, Func<uint> batchSize)
        {
            UnityContainerProvider.Instance.RegisterInstance(new DbSettingsProvider(timeout, batchSize));
        }
    }
}

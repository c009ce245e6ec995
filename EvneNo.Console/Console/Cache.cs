/*
 * Keeps keyed objects in one static dictionary shared by every SimpleDataCache instance, each
 * optionally expiring at an absolute time or after a sliding interval. GetGlobal is the read path,
 * and it works under a lock on that dictionary. It returns a live entry at once. If the key is
 * present but expired, it first purges every expired entry. Then, when a creator is given, it
 * builds the value, stores it through SetGlobal and returns it. The user methods forward to the
 * global ones, so both kinds of key share one namespace.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvneNo.Console
{
    /// <summary>
    /// Returned by a GetGlobal creator to hand over the new value with its expiry; the overloads
    /// only decide which expiry stays null.
    /// </summary>
    public class CacheCreationResult<T> where T : class
    {
        public CacheCreationResult (T data) : this(data, null, null) { }
        public CacheCreationResult (T data, DateTime? absoluteExpiration) : this(data, absoluteExpiration, null) { }
        public CacheCreationResult (T data, TimeSpan? slidingExpiration) : this(data, null, slidingExpiration) { }
        public CacheCreationResult (T data, DateTime? absoluteExpiration, TimeSpan? slidingExpiration)
        {
            Data = data;
            AbsoluteExpiration = absoluteExpiration;
            SlidingExpiration = slidingExpiration;
        }

        public T Data { get; set; }
        public DateTime? AbsoluteExpiration { get; set; }
        public TimeSpan? SlidingExpiration { get; set; }
    }

    public class SimpleDataCache : IDataCache
    {
        /// <summary>
        /// One cached value with its expiry. An entry built with neither expiry has no Expiration
        /// object and never expires, so it is served until removed or replaced.
        /// </summary>
        class CacheInfo
        {
            readonly Expiration expiration;
            readonly bool sliding;
            readonly object data;

            public CacheInfo (object data, DateTime? absoluteExpiration = null, TimeSpan? slidingExpiration = null)
            {
                // A creator result carrying both expiries makes SetGlobal, and so GetGlobal, throw
                // here.
                if (absoluteExpiration.HasValue && slidingExpiration.HasValue)
                    throw new ArgumentException("Absolute and sliding expiration cannot be specified at the same time.");
                this.data = data;
                if (absoluteExpiration.HasValue)
                {
                    expiration = new Expiration(absoluteExpiration.Value);
                }
                else if (slidingExpiration.HasValue)
                {
                    sliding = true;
                    // The sliding interval is passed as total minutes, e.g. 90 seconds becomes
                    // 1.5.
                    expiration = new Expiration(slidingExpiration.Value.TotalMinutes);
                }
            }

            public object Data
            {
                get
                {
                    // Each read of a sliding entry calls Refresh on its Expiration; other entries
                    // are returned without touching their expiry.
                    if (sliding)
                        expiration.Refresh();
                    return data;
                }
            }

            public bool Expired
            {
                get { return expiration != null && !expiration.IsValid; }
            }
        }

        /// <summary>
        /// Static, so all instances see the same entries; every access goes through lock (cache).
        /// </summary>
        static readonly Dictionary<string, CacheInfo> cache = new Dictionary<string, CacheInfo>();

        public T GetGlobal<T> (string key, Func<CacheCreationResult<T>> creator) where T : class
        {
            lock (cache)
            {
                CacheInfo info;
                if (cache.TryGetValue(key, out info))
                {
                    // The cast to T throws InvalidCastException if the key holds an object of
                    // another type.
                    if (!info.Expired)
                        return (T)info.Data;
                    // Housekeeping
                    foreach (var entry in cache.ToList())
                    {
                        // The sweep iterates a ToList copy because removing from a Dictionary
                        // while enumerating it throws; it also drops the requested key, which the
                        // creator below may rebuild.
                        if (entry.Value.Expired)
                            cache.Remove(entry.Key);
                    }
                }
                if (creator != null)
                {
                    // The creator runs inside the lock, so other callers wait for it. SetGlobal
                    // re-enters the same lock, which Monitor allows on the owning thread.
                    var result = creator();
                    var data = result.Data;
                    SetGlobal(key, data, result.AbsoluteExpiration, result.SlidingExpiration);
                    return data;
                }
                // Reached only with a null creator: a missing or expired key yields null.
                return default(T);
            }
        }

        public void SetGlobal<T> (string key, T data, DateTime? absoluteExpiration = null, TimeSpan? slidingExpiration = null) where T : class
        {
            // The entry is built before locking, so an invalid expiry pair throws without changing
            // the dictionary; the indexer replaces any existing entry.
            var info = new CacheInfo(data, absoluteExpiration, slidingExpiration);
            lock (cache)
            {
                cache[key] = info;
            }
        }

        public void RemoveGlobal (string key)
        {
            lock (cache)
            {
                cache.Remove(key);
            }
        }

        public T GetUser<T> (string key, Func<T> creator) where T : class
        {
            // Entries made here have no expiry, so they stay until removed or replaced and the
            // creator runs only when the key is missing.
            return this.GetGlobal(key, () => new CacheCreationResult<T>(creator()));
        }

        public void SetUser<T> (string key, T data) where T : class
        {
            this.SetGlobal(key, data);
        }

        public void RemoveUser (string key)
        {
            RemoveGlobal(key); // no difference for simple cache
        }
    }
}

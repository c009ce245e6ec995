/*
 * Contract for a global cache with optional absolute or sliding expiration and a per-user cache;
 * each Get is given a creator for the value.
 */
using System;

namespace EvneNo.Console {
  public interface IDataCache {
    T GetGlobal<T>(string key, Func<CacheCreationResult<T>> creator) where T : class;

    void SetGlobal<T>(string key, T data, DateTime? absoluteExpiration = null, TimeSpan? slidingExpiration = null) where T : class;

    void RemoveGlobal(string key);

    T GetUser<T>(string key, Func<T> creator) where T : class;

    void SetUser<T>(string key, T data) where T : class;

    void RemoveUser(string key);
  }
}

/*
 * Writes audit log items to the database through stored procedures, first resolving each item's
 * host and IP address unless a cached answer exists. Both Store overloads check a static,
 * case-insensitive cache keyed by IP address. When no lookup is needed they write at once on the
 * caller's thread with the given db. Otherwise the call returns immediately, and a thread-pool
 * work item resolves and caches the addresses, then writes with its own IDb. Errors on that path
 * are logged, not thrown.
 */
using EvneNo.Console.Data;
using EvneNo.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace EvneNo.Console.Auditing {
  public class AuditStorageProvider : IAuditStorageProvider {
    /// <summary>
    /// Raw IP address to resolved name/value pair; a null value is still a hit and leaves the item
    /// as it is. Every access locks the dictionary because pool threads write to it.
    /// </summary>
    private static readonly Dictionary<string, NameStringValuePair> ipAddressMap = new Dictionary<string, NameStringValuePair>(StringComparer.OrdinalIgnoreCase);

    public void Store(IDb db, AuditLogItem item) {
      if (item == null) {
        throw new ArgumentNullException("item");
      }

      // When db is null, a new IDb is created and handed to the Disposer, so only a connection
      // made here is owned here.
      Action logItem = () => {
        using (var disposer = new Disposer<IDb>()) {
          if (db == null) {
            db = disposer.Object = DbHelper.Create();
          }

          db.ExecuteStoredProcedure(
            "dbo.Data_AuditLog",
            item.Timestamp,
            item.Type,
            item.Host,
            item.IPAddress,
            item.User,
            item.Information);
        }
      };

      if (UpdateHostAndAddress(item)) {
        logItem();
        return;
      }

      // The caller's db is not carried onto the pool thread; nulling the captured variable makes
      // logItem create its own.
      db = null;
      ThreadPool.QueueUserWorkItem(state => {
        try {
          ResolveHostAndAddress(item);
          logItem();
        } catch (Exception ex) {
          HandleLogException(ex);
        }
      });
    }

    private static void HandleLogException(Exception ex) {
      ExceptionHelper.LogException(ex, "Saving of an audit log item failed.");
    }

    /// <summary>
    /// True when no lookup is needed (empty IP or a cache hit, applied to the item in place); false
    /// means the IP is unseen.
    /// </summary>
    private static bool UpdateHostAndAddress(AuditLogItem item) {
      if (item.IPAddress.IsNullOrEmpty()) {
        return true;
      }

      NameStringValuePair info;
      var status = false;
      lock (ipAddressMap) {
        status = ipAddressMap.TryGetValue(item.IPAddress, out info);
      }

      if (!status) {
        return false;
      }

      if (info != null) {
        item.Host = info.Name;
        item.IPAddress = info.Value;
      }

      return true;
    }

    private static void ResolveHostAndAddress(AuditLogItem item) {
      try {
        // Read before resolving, so the cache key is the address as received.
        var ip = item.IPAddress;
        var info = item.ResolveHostAndAddress();
        lock (ipAddressMap) {
          ipAddressMap[ip] = info;
        }
      } catch {
        // We want to swallow any exceptions here.
      }
    }

    /// <summary>
    /// All items, resolved or not, go to the items procedure as one table built with the audit log
    /// table type.
    /// </summary>
    public void Store(IDb db, IEnumerable<AuditLogItem> items) {
      var itemsList = items.ToList();

      var itemsToResolve = new List<AuditLogItem>();
      foreach (var item in itemsList) {
        if (!UpdateHostAndAddress(item)) {
          itemsToResolve.Add(item);
        }
      }

      Action logItems = () => {
        using (var disposer = new Disposer<IDb>()) {
          if (db == null) {
            db = disposer.Object = DbHelper.Create();
          }

          db.ExecuteStoredProcedure(
            "dbo.Data_AuditLogItems",
            itemsList.ToTable(DbSchema.AuditLogTableType));
        }
      };

      // Example: two cached items and one with an empty IP are written inline; one unseen IP sends
      // all three to the pool.
      if (itemsToResolve.Count == 0) {
        logItems();
        return;
      }

      db = null;
      ThreadPool.QueueUserWorkItem(state => {
        try {
          foreach (var item in itemsToResolve) {
            ResolveHostAndAddress(item);
          }

          logItems();
        } catch (Exception ex) {
          HandleLogException(ex);
        }
      });
    }
  }
}

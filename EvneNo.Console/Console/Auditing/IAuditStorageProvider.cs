/*
 * Contract for storing one or many audit log items, given a database handle.
 */
using EvneNo.Data;
using System.Collections.Generic;

namespace EvneNo.Console.Auditing {
  public interface IAuditStorageProvider {
    void Store(IDb db, AuditLogItem item);

    void Store(IDb db, IEnumerable<AuditLogItem> items);
  }
}

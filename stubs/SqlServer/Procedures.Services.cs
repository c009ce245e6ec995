// Stands in for the service procedures of the library's SQL Server database: the application
// locks of Data_Lock (sp_getapplock: a named lock held by one connection at a time, given back
// when that connection closes), the file rows of Import_RemoveFiles (Files: Id, Data).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using EvneNo.Console.Data;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;

namespace SqlServer
{
    static class ServicesProcedures
    {
        public static void Register(IDictionary<string, StoredProcedure> procedures)
        {
            procedures[DbSchema.SpDataLock] = (db, a) => Lock(db, (string)a[0], (bool)a[1], Convert.ToInt32(a[2]));
            procedures[DbSchema.SpImportRemoveFiles] = (db, a) => RemoveFiles(db, ((IEnumerable<Guid>)a[0]).ToList());
        }

        static readonly Dictionary<string, IDb> locks = new Dictionary<string, IDb>();

        /// <summary>Takes the named lock for the connection (waiting up to the timeout, in ms) or gives it back.</summary>
        static bool Lock(IDb db, string name, bool acquire, int timeout)
        {
            lock (locks)
            {
                if (!acquire)
                {
                    if (locks.TryGetValue(name, out var owner) && owner == db)
                    {
                        locks.Remove(name);
                        Monitor.PulseAll(locks);
                    }
                    return true;
                }
                var until = DateTime.UtcNow.AddMilliseconds(Math.Max(timeout, 0));
                while (locks.TryGetValue(name, out var holder) && holder != db)
                {
                    var left = until - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero)
                    {
                        return false;
                    }
                    Monitor.Wait(locks, left);
                }
                if (!locks.ContainsValue(db) && db is Db connection)
                {
                    connection.Closed += (sender, e) => Release(connection);
                }
                locks[name] = db;
                return true;
            }
        }

        /// <summary>Gives back every lock the connection holds.</summary>
        static void Release(IDb db)
        {
            lock (locks)
            {
                foreach (var name in locks.Where(l => l.Value == db).Select(l => l.Key).ToList())
                {
                    locks.Remove(name);
                }
                Monitor.PulseAll(locks);
            }
        }

        static int RemoveFiles(IDb db, List<Guid> ids)
        {
            var delete = new SqlDelete(DbSchema.Files);
            delete.Where.Add(DbSchema.Files.Id, SqlComparisonOperator.In, ids.Select(i => i.ToString()).ToList());
            return db.ExecuteNonQuery(delete);
        }
    }
}

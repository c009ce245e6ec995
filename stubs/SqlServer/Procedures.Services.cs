// Stands in for the service procedures of the library's SQL Server database: the application
// locks of Data_Lock (sp_getapplock: a named lock held by one connection at a time), the file
// rows of Data_InitializeFile and Import_RemoveFiles (Files: Id, Data).
using System;
using System.Collections.Generic;
using System.IO;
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
            procedures[DbSchema.SpDataInitializeFile] = (db, a) => InitializeFile(db, (Guid)a[0], (FileMode)a[1]);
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
                locks[name] = db;
                return true;
            }
        }

        /// <summary>Prepares the file's row for the mode; false when the mode cannot go on (CreateNew of an existing file, or a missing one).</summary>
        static bool InitializeFile(IDb db, Guid id, FileMode mode)
        {
            var exists = new SqlSelect(DbSchema.Files);
            exists.AddField("COUNT(*)");
            exists.Where.Add(DbSchema.Files.Id, SqlComparisonOperator.Equal, id.ToString());
            var found = db.ExecuteIntScalar(exists) > 0;
            if (found ? mode == FileMode.CreateNew : mode == FileMode.Open || mode == FileMode.Truncate || mode == FileMode.Append)
            {
                return false;
            }
            if (!found)
            {
                var insert = new SqlInsert(DbSchema.Files);
                insert.AddField(DbSchema.Files.Id, id.ToString());
                insert.AddField(DbSchema.Files.Data, new byte[0]);
                db.ExecuteNonQuery(insert);
            }
            else if (mode == FileMode.Create || mode == FileMode.Truncate)
            {
                var update = new SqlUpdate(DbSchema.Files);
                update.AddField(DbSchema.Files.Data, new byte[0]);
                update.Where.Add(DbSchema.Files.Id, SqlComparisonOperator.Equal, id.ToString());
                db.ExecuteNonQuery(update);
            }
            return true;
        }

        static int RemoveFiles(IDb db, List<Guid> ids)
        {
            var delete = new SqlDelete(DbSchema.Files);
            delete.Where.Add(DbSchema.Files.Id, SqlComparisonOperator.In, ids.Select(i => i.ToString()).ToList());
            return db.ExecuteNonQuery(delete);
        }
    }
}

// Stands in for the replication procedure of the library's SQL Server database:
// Console_EnsureReplicationServiceTask, the replication job of the node (one row of its type in
// ServiceTasks, created when missing) that ReplicationHelper then flags to run now.
using System;
using System.Collections.Generic;
using EvneNo.Console.Data;
using EvneNo.Console.ServiceTasks;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;

namespace SqlServer
{
    static class ReplicationProcedures
    {
        public static void Register(IDictionary<string, StoredProcedure> procedures)
        {
            procedures[DbSchema.SpConsoleEnsureReplicationServiceTask] = (db, a) => EnsureReplicationServiceTask(db);
        }

        /// <summary>Adds the replication job (enabled, with no schedule) when there is none; 0, the return value.</summary>
        static int EnsureReplicationServiceTask(IDb db)
        {
            var count = new SqlSelect(DbSchema.ServiceTasks);
            count.Fields.Add(new SqlAggregateField("*", SqlAggregationType.Count));
            count.Where.Add(DbSchema.ServiceTasks.Type, SqlComparisonOperator.Equal, (int)ServiceTaskTypes.Replication);
            if (db.ExecuteIntScalar(count) == 0)
            {
                var insert = new SqlInsert(DbSchema.ServiceTasks);
                insert.AddField(DbSchema.ServiceTasks.Id, Guid.NewGuid().ToString());
                insert.AddField(DbSchema.ServiceTasks.Type, (int)ServiceTaskTypes.Replication);
                insert.AddField(DbSchema.ServiceTasks.Enabled, true);
                insert.AddField(DbSchema.ServiceTasks.Flags, 0);
                insert.AddField(DbSchema.ServiceTasks.Timestamp, DateTime.UtcNow);
                db.ExecuteNonQuery(insert);
            }
            return 0;
        }
    }
}

// Stands in for the replication module Console.Replication.dll that ReplicationHelper loads from
// beside the library, which drives SQL Server replication between the data node and the processing
// node. Here each node's database is a stand-in SQLite file (an IDb): creating the replication
// records the published tables (ReplicationArticles) on the data node and the subscription
// (ReplicationSubscription) on the processing node, creating there the tables it lacks;
// synchronizing copies the published tables' rows from the data node to the processing node and
// delivers the tracer tokens posted on the data node (ReplicationTracerTokens), whose posting and
// delivery times give the distributor latency. There are no agents: the agents' security and the
// distributor's connection are not used, and a synchronization runs at once.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using EvneNo;
using EvneNo.Console.Data;
using EvneNo.Console.Replication;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;

namespace Console.Replication
{
    /// <summary>The module: it makes the managers.</summary>
    public class ReplicationModule : IReplicationModule
    {
        public IReplicationManager CreateManager(IThreadedProcessor processor = null, IEventLogger logger = null) => new ReplicationManager(processor ?? new DummyThreadedProcessor(), logger);
    }

    /// <summary>Creates, synchronizes and removes the replication between two stand-in databases.</summary>
    public class ReplicationManager : IReplicationManager
    {
        const string Articles = "ReplicationArticles";
        const string Subscription = "ReplicationSubscription";
        const string TracerTokens = "ReplicationTracerTokens";

        readonly IThreadedProcessor processor;
        readonly IEventLogger logger;

        public ReplicationManager(IThreadedProcessor processor, IEventLogger logger)
        {
            this.processor = processor;
            this.logger = logger;
        }

        public void CreateReplication(IDb dataDb, IDb processingDb, IReplicationSecuritySetup securitySetup)
        {
            var tables = PublishedTables(dataDb);
            Log("Creating the replication of {0} tables to {1}.", tables.Count, FileOf(processingDb));
            Execute(dataDb, "CREATE TABLE IF NOT EXISTS " + Articles + " (Name PRIMARY KEY)");
            Execute(dataDb, "CREATE TABLE IF NOT EXISTS " + TracerTokens + " (Id INTEGER PRIMARY KEY AUTOINCREMENT, Posted, Distributed)");
            Execute(processingDb, "CREATE TABLE IF NOT EXISTS " + Subscription + " (Publisher PRIMARY KEY, LastSynchronized)");
            dataDb.ExecuteNonQuery(new SqlDelete(Articles));
            foreach (var table in tables)
            {
                var insert = new SqlInsert(Articles);
                insert.AddField("Name", table);
                dataDb.ExecuteNonQuery(insert);

                // The subscriber gets the table as the publisher defines it.
                if (!SqlHelper.ObjectExists(processingDb, table, DbObjectType.Table))
                {
                    var definition = new SqlSelect("sqlite_master");
                    definition.AddField("sql");
                    definition.Where.Add("name", SqlComparisonOperator.Equal, table);
                    Execute(processingDb, dataDb.ExecuteNStringScalar(definition));
                }
            }
            var subscription = new SqlInsert(Subscription);
            subscription.AddField("Publisher", FileOf(dataDb));
            processingDb.ExecuteNonQuery(new SqlDelete(Subscription));
            processingDb.ExecuteNonQuery(subscription);
        }

        public void RemoveReplication(IDb dataDb, IDb processingDb)
        {
            Log("Removing the replication to {0}.", FileOf(processingDb));
            Execute(dataDb, "DROP TABLE IF EXISTS " + Articles);
            Execute(dataDb, "DROP TABLE IF EXISTS " + TracerTokens);
            Execute(processingDb, "DROP TABLE IF EXISTS " + Subscription);
        }

        public void SynchronizeChanges(IDb dataDb, IDb processingDb, IConnectionInfo processingNodeDistributorConnectionInfo, bool quiesceSystem)
        {
            var publisher = FileOf(dataDb);
            if (!SqlHelper.ObjectExists(processingDb, Subscription, DbObjectType.Table) || !ReadColumn(processingDb, Subscription, "Publisher").Contains(publisher))
            {
                throw new ApplicationException(string.Format("The processing node {0} has no subscription to the data node {1}.", FileOf(processingDb), publisher));
            }
            var started = DateTime.UtcNow.Ticks;
            processingDb.BeginTransaction(IsolationLevel.Serializable);
            foreach (var table in ReadColumn(dataDb, Articles, "Name"))
            {
                if (processor.IsStop)
                {
                    processingDb.RollbackTransaction();
                    return;
                }
                Log("Synchronizing {0}.", table);
                var name = SqlHelper.GetSafeName(table);
                processingDb.ExecuteNonQuery(new SqlDelete(name));
                var select = new SqlSelect(name);
                select.AddField("*");
                using (var reader = dataDb.CreateReader(select))
                {
                    while (reader.Read())
                    {
                        var insert = new SqlInsert(name);
                        for (var i = 0; i < reader.Reader.FieldCount; i++)
                        {
                            insert.AddField(SqlHelper.GetSafeName(reader.Reader.GetName(i)), reader.GetNValue(i));
                        }
                        processingDb.ExecuteNonQuery(insert);
                    }
                }
            }
            var synchronized = new SqlUpdate(Subscription);
            synchronized.AddField("LastSynchronized", DateTime.UtcNow.Ticks);
            processingDb.ExecuteNonQuery(synchronized);
            processingDb.CommitTransaction();

            // The tokens posted before the synchronization went with it.
            var delivered = new SqlUpdate(TracerTokens);
            delivered.AddField("Distributed", DateTime.UtcNow.Ticks);
            delivered.Where.Add("Distributed", SqlComparisonOperator.IsNull, null);
            delivered.Where.Add("Posted", SqlComparisonOperator.LessOrEqual, started);
            dataDb.ExecuteNonQuery(delivered);
        }

        public int? PostTracerToken(IDb db)
        {
            if (!SqlHelper.ObjectExists(db, TracerTokens, DbObjectType.Table))
            {
                return null;
            }
            var insert = new SqlInsert(TracerTokens);
            insert.AddField("Posted", DateTime.UtcNow.Ticks);
            db.ExecuteNonQuery(insert);
            return db.ExecuteIntScalar(new SqlSimpleClause("SELECT last_insert_rowid()"));
        }

        public long? GetDistributorLatency(IDb db)
        {
            if (!SqlHelper.ObjectExists(db, TracerTokens, DbObjectType.Table))
            {
                return null;
            }
            var last = new SqlSelect(TracerTokens);
            last.AddField("Posted");
            last.AddField("Distributed");
            last.Order.Add(new FieldOrder("Id", false));
            last.Top = 1;
            using (var reader = db.CreateReader(last))
            {
                if (!reader.Read() || reader.IsNull(1))
                {
                    return null;
                }
                return (reader.GetLong(1) - reader.GetLong(0)) / TimeSpan.TicksPerMillisecond;
            }
        }

        /// <summary>
        /// The tables the library replicates (as its ReplicatedTable lists them): the tables of
        /// DbSchema that the data node has, less function tables, views and the node's own data
        /// (files, uploads, replication settings, service tasks).
        /// </summary>
        static List<string> PublishedTables(IDb db)
        {
            var excluded = new List<DbTable> { DbSchema.Files, DbSchema.ExtraFilesData, DbSchema.Uploads, DbSchema.ReplicationSettings, DbSchema.ServiceTasks }.Select(t => t.RawTableName);
            return typeof(DbSchema).GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(f => f.FieldType.IsSubclassOf(typeof(DbTable)) && !f.FieldType.IsSubclassOf(typeof(DbFuncTable)) && !f.FieldType.Name.EndsWith("View"))
                .Select(f => ((DbTable)f.GetValue(null)).RawTableName)
                .Except(excluded, StringComparer.OrdinalIgnoreCase)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .Where(t => SqlHelper.ObjectExists(db, t, DbObjectType.Table))
                .ToList();
        }

        static List<string> ReadColumn(IDb db, string table, string column)
        {
            var select = new SqlSelect(table);
            select.AddField(column);
            var values = new List<string>();
            using (var reader = db.CreateReader(select))
            {
                while (reader.Read())
                {
                    values.Add(reader.GetString(0));
                }
            }
            return values;
        }

        static string FileOf(IDb db) => db.CreateConnectionStringBuilder().DataSource;

        static void Execute(IDb db, string sql) => db.ExecuteNonQuery(new SqlSimpleClause(sql));

        void Log(string message, params object[] args) => logger?.Log(message, System.Diagnostics.TraceEventType.Information, args);
    }
}

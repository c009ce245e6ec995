/*
 * Tests replication from the local data database to a second, processing database held in its own
 * temporary file. It covers creating, synchronizing and removing a replication, and queuing the
 * replication service task on the processing node. The static constructor starts the database
 * server while the file name points at the new file, then restores the local name.
 */
using System;
using System.IO;
using EvneNo.Console.Data;
using EvneNo.Console.Replication;
using EvneNo.Console.ServiceTasks;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;
using Xunit;

public class ReplicationTests
{
    /// <summary>The processing node: the remote database, another stand-in server's file.</summary>
    static ReplicationTests()
    {
        TestHost.Start();
        var local = DbHelper.DatabaseFile;
        // The current and remote names both point at a new, uniquely named temp file while the
        // server starts; afterwards only RemoteDatabaseFile keeps it.
        DbHelper.DatabaseFile = DbHelper.RemoteDatabaseFile = Path.Combine(Path.GetTempPath(), "evneno-processing-" + Guid.NewGuid() + ".db");
        SqlServer.Server.Start();
        DbHelper.DatabaseFile = local;
    }

    [Fact]
    public void TheDataNodesRowsReachTheProcessingNode()
    {
        var manager = ReplicationHelper.CreateManager();
        using (var dataDb = DbHelper.Create())
        using (var processingDb = DbHelper.CreateRemote())
        {
            // After CreateReplication a tracer token can be posted, but the latency stays null
            // until a synchronization has run.
            manager.CreateReplication(dataDb, processingDb, null);
            Assert.NotNull(manager.PostTracerToken(dataDb));
            Assert.Null(manager.GetDistributorLatency(dataDb));

            var name = "replicated " + Guid.NewGuid();
            var insert = new SqlInsert(DbSchema.Tags);
            insert.AddField(DbSchema.Tags.Name, name);
            dataDb.ExecuteNonQuery(insert);
            // Synchronizing copies the newly inserted tag. Its unique name makes the count of 1 on
            // the processing side specific to this run.
            manager.SynchronizeChanges(dataDb, processingDb, new ConnectionInfo(), false);

            var select = new SqlSelect(DbSchema.Tags);
            select.AddField("COUNT(*)");
            select.Where.Add(DbSchema.Tags.Name, SqlComparisonOperator.Equal, name);
            Assert.Equal(1, processingDb.ExecuteIntScalar(select));
            Assert.True(manager.GetDistributorLatency(dataDb) >= 0);

            // Once the replication is removed, no tracer token is posted and synchronizing throws
            // ApplicationException.
            manager.RemoveReplication(dataDb, processingDb);
            Assert.Null(manager.PostTracerToken(dataDb));
            Assert.Throws<ApplicationException>(() => manager.SynchronizeChanges(dataDb, processingDb, new ConnectionInfo(), false));
        }
    }

    [Fact]
    public void ADataNodeQueuesTheReplicationJobOnTheProcessingNode()
    {
        var replication = ReplicationSettings.Current.Replication;
        // NodeType is a shared setting; it is put back to None in finally so other tests see no
        // replication role.
        replication.NodeType.Value = ReplicationNodeType.Data;
        try
        {
            using (var db = DbHelper.Create())
            {
                Assert.True(ReplicationHelper.ImmediateServiceTaskExecution(db));
            }
            var flags = new SqlSelect(DbSchema.ServiceTasks);
            flags.AddField(DbSchema.ServiceTasks.Flags);
            flags.Where.Add(DbSchema.ServiceTasks.Type, SqlComparisonOperator.Equal, (int)ServiceTaskTypes.Replication);
            using (var db = DbHelper.Create())
            using (var remote = DbHelper.CreateRemote())
            {
                // On the processing node the Replication task has the ExecuteNow bit set; the
                // local database has no such row at all.
                Assert.Equal((int)ServiceTaskFlags.ExecuteNow, remote.ExecuteIntScalar(flags) & (int)ServiceTaskFlags.ExecuteNow);
                Assert.Null(db.ExecuteNIntScalar(flags));
            }
        }
        finally
        {
            replication.NodeType.Value = ReplicationNodeType.None;
        }
        // With NodeType None, ImmediateServiceTaskExecution returns false even with a null
        // database.
        Assert.False(ReplicationHelper.ImmediateServiceTaskExecution(null));
    }
}

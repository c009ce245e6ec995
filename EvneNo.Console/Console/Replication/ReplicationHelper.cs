/*
 * Connects the console to a separately deployed replication module and to the replication node
 * settings. The module is loaded by reflection once, on the first CreateManager call, and every
 * manager comes from that single instance. ImmediateServiceTaskExecution reads the current
 * replication settings to decide whether to queue the replication service task for immediate
 * execution, and on which database.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using EvneNo.Console.Services;
using EvneNo.Data;

namespace EvneNo.Console.Replication
{
    public static class ReplicationHelper
    {
        [SuppressMessage("Microsoft.Reliability", "CA2001:AvoidCallingProblematicMethods", MessageId = "System.Reflection.Assembly.LoadFrom")]
        private static IReplicationModule LoadReplicationModule()
        {
            // The module assembly is looked up next to this library, so the dll must be deployed in
            // that same folder.
            var assembly = Assembly.LoadFrom(Path.Combine(Path.GetDirectoryName(typeof(ReplicationHelper).Assembly.Location), "Console.Replication.dll"));
            var moduleType = typeof(IReplicationModule);

            // Single throws unless exactly one exported type in the assembly is assignable to
            // IReplicationModule, and Activator.CreateInstance needs that type to have a public
            // parameterless constructor.
            return (IReplicationModule)Activator.CreateInstance(assembly.GetExportedTypes().Single(moduleType.IsAssignableFrom));
        }

        public static ReplicationNodeType GetOppositeNodeType(ReplicationNodeType nodeType)
        {
            // None has no opposite and throws; Data maps to Processing and every other value
            // maps to Data.
            return nodeType switch
            {
                ReplicationNodeType.None => throw new ApplicationException(),
                ReplicationNodeType.Data => ReplicationNodeType.Processing,
                _ => ReplicationNodeType.Data,
            };
        }

        /// <summary>
        /// Returns false without touching any database when this node is not replicated or the
        /// option is off. A Data node works on a new remote connection that the Disposer owns and
        /// disposes; other node types use the caller's localDb, which is not disposed here.
        /// </summary>
        public static bool ImmediateServiceTaskExecution(IDb localDb)
        {
            var repConfig = ReplicationSettings.Current.Replication;
            var nodeType = (ReplicationNodeType)repConfig.NodeType;
            if (nodeType == ReplicationNodeType.None || !repConfig.ImmediateServiceTaskExecution)
            {
                return false;
            }

            using var db = new Disposer<IDb>();
            var dbToUse = nodeType == ReplicationNodeType.Data ? (db.Object = DbHelper.CreateRemote()) : localDb;

            // The stored procedure runs before the task is flagged, and both calls use the same
            // connection.
            dbToUse.ExecuteStoredProcedure("dbo.Console_EnsureReplicationServiceTask");
            ServicesHelper.SetExecuteNow(dbToUse, ServiceTasks.ServiceTaskTypes.Replication);

            return true;
        }

        /// <summary>
        /// Lazy in its default thread-safe mode caches an exception thrown by the loader, so a
        /// failed load is rethrown on every later call.
        /// </summary>
        private static readonly Lazy<IReplicationModule> replicationModule = new Lazy<IReplicationModule>(LoadReplicationModule);

        public static IReplicationManager CreateManager(IThreadedProcessor processor = null, IEventLogger logger = null) => replicationModule.Value.CreateManager(processor, logger);
    }
}

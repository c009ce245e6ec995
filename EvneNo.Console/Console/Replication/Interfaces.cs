using System.DirectoryServices;
using EvneNo.Data;
using Microsoft.Practices.Prism.Modularity;

namespace EvneNo.Console.Replication
{
    /// <summary>
    /// Provides the access to replication manager in order to use its different methods to check the status of the replication setup as well as to apply replication changes.
    /// </summary>
    public interface IReplicationManager
    {
        /// <summary>
        /// Applies the pending changes on the Processing Node.
        /// </summary>
        /// <param name="dataDb">The Data Node database connection object.</param>
        /// <param name="processingDb">The Processing Node database connection object.</param>
        /// <param name="processingNodeDistributorConnectionInfo">The Processing Node connection info.</param>
        /// <param name="quiesceSystem">if set to <c>true</c>, will quiece the processing node prior to this synchronization. This is done for an individual upgrade of a processing node.</param>
        void SynchronizeChanges(IDb dataDb, IDb processingDb, IConnectionInfo processingNodeDistributorConnectionInfo, bool quiesceSystem);

        /// <summary>
        /// Creates the replication on Datatbase node and Processing node
        /// </summary>
        /// <param name="dataDb">Database node instance</param>
        /// <param name="processingDb">Processing node instance</param>
        /// <param name="securitySetup">security configuration for the replication processes.</param>
        void CreateReplication(IDb dataDb, IDb processingDb, IReplicationSecuritySetup securitySetup);
    
        /// <summary>
        /// Removes the existing replication disrupting the connection with the Data Node database.
        /// </summary>
        /// <param name="dataDb">The Data Node database connection object.</param>
        /// <param name="processingDb">The Processing Node database connection object.</param>
        void RemoveReplication(IDb dataDb, IDb processingDb);

        /// <summary>
        /// Posts a tracer token to the replication.
        /// </summary>
        /// <param name="db">The database access object.</param>
        /// <returns>The tracer token identifier or null id token cannot be posted</returns>
        int? PostTracerToken(IDb db);

        /// <summary>
        /// Gets the distributor latency for a data node.
        /// </summary>
        /// <param name="db">The database access object.</param>
        /// <returns>The latency in milliseconds or null if message was not posted or no distribution agent.</returns>
        long? GetDistributorLatency(IDb db);
    }

    /// <summary>
    /// This defines the replication module which one per type of Node
    /// </summary>
    public interface IReplicationModule : IModule
    {
        /// <summary>
        /// Create a manger for this module using indicated source node
        /// </summary>
        /// <param name="processor">Source of events or one will be created in none provided</param>
        /// <param name="logger">Event logger to which module should post</param>
        /// <returns>A new replication manager.</returns>
        IReplicationManager CreateManager(IThreadedProcessor processor = null, IEventLogger logger = null);
    }

    /// <summary>
    /// Security configuration of the replication agents.
    /// </summary>
    public interface IReplicationSecuritySetup
    {
        /// <summary>
        /// Gets the security of the Data Node log reader agent.
        /// </summary>
        IAgentSecurity DataNodeLogReaderSecurity { get; }

        /// <summary>
        /// Gets the security of the Processing Node log reader agent.
        /// </summary>
        IAgentSecurity ProcessingNodeLogReaderSecurity { get; }

        /// <summary>
        /// Gets the security of the pull subscription agent.
        /// </summary>
        IAgentSecurity PullSubscriptionSecurity { get; }

        /// <summary>
        /// Gets the security of the push subscription agent.
        /// </summary>
        IAgentSecurity PushSubscriptionSecurity { get; }
    }
}

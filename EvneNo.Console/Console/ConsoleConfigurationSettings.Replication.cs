/*
 * Declares the replication settings section: each setting is a typed SettingValue created with its
 * default in the constructor. Two members derive values from them: connection info for the
 * processing node's distributor login, and whether replication is on at all.
 */
using EvneNo.Config;
using EvneNo.Console.Replication;

namespace EvneNo.Console
{
    public class ReplicationConfiguration : SettingsSection
    {
        public ReplicationConfiguration(ISectionsAggregate aggregate)
            : base (aggregate, false)
        {
            NodeType = new SettingValue<ReplicationNodeType>();
            SetupDone = new SettingValue<bool> ();
            ProcessingNodeDistributorSqlUser = new SettingValue<string>(null, true);
            ProcessingNodeDistributorSqlPassword = new SettingValue<string>(null, true);
            // Defaults to true. LinkedServersHelper.CanSetupLinkedServers reads this setting, and
            // when it is false both linked server creation and removal are skipped.
            SetupLinkedServers = new SettingValue<bool>(true);
            ImmediateServiceTaskExecution = new SettingValue<bool>(true);
            RunBeforeImport = new SettingValue<bool>(false);
            WaitForDistributor = new SettingValue<bool>(true);
            DefaultDistributorWaitTime = new SettingValue<int>(10);
            MaxDistributorWaitTime = new SettingValue<int>(600);
        }

        public SettingValue<ReplicationNodeType> NodeType { get; }

        public SettingValue<bool> SetupDone { get; private set; }

        public SettingValue<string> ProcessingNodeDistributorSqlUser { get; }

        public SettingValue<string> ProcessingNodeDistributorSqlPassword { get; }

        public SettingValue<bool> SetupLinkedServers { get; private set; }

        public SettingValue<bool> ImmediateServiceTaskExecution { get; private set; }

        public SettingValue<bool> RunBeforeImport { get; private set; }

        public SettingValue<bool> WaitForDistributor { get; private set; }

        public SettingValue<int> DefaultDistributorWaitTime { get; private set; }

        public SettingValue<int> MaxDistributorWaitTime { get; private set; }

        public IConnectionInfo GetProcessingNodeDistributorConnectionInfo()
        {
            return new ConnectionInfo(ProcessingNodeDistributorSqlUser, ProcessingNodeDistributorSqlPassword);
        }

        /// <summary>
        /// Any node type other than None turns replication on. When it is off,
        /// DetectElementsLocations reports every id as local without querying the linked server.
        /// </summary>
        public bool IsReplicationEnabled => NodeType != ReplicationNodeType.None;
    }
}

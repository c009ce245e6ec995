using System;
using System.Xml.Serialization;
using EvneNo.Scheduling;
using EvneNo.Serialization;

namespace EvneNo.ClientSettings.Core
{
    /// <summary>How a client task runs its search.</summary>
    public class TaskConfiguration
    {
        public int? DiscoveryTeam { get; set; }

        public DistributedSearchType DistributedSearchType { get; set; }

        public bool DiscoveryTeamOptionsEqual(TaskConfiguration other) =>
            other != null && DiscoveryTeam == other.DiscoveryTeam && DistributedSearchType == other.DistributedSearchType;
    }

    /// <summary>
    /// A task that a console asks endpoints' clients to run, stored as XML. In the database form
    /// (<see cref="DbSerialization"/>) the Id and Name are left out: they are kept in their own columns.
    /// </summary>
    public class ClientTask
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public TaskType TaskType { get; set; }

        public Guid? PolicyLink { get; set; }

        public ScheduleByDay ScheduleByDay { get; set; }

        public DateTime? EndBoundary { get; set; }

        public TaskConfiguration Configuration { get; set; } = new TaskConfiguration();

        [XmlIgnore]
        public bool DbSerialization { get; set; }

        public bool ShouldSerializeId() => !DbSerialization;

        public bool ShouldSerializeName() => !DbSerialization;

        public string Serialize() => Serializer.Serialize(this);

        /// <summary>Whether the task runs otherwise than the old one: its database forms differ.</summary>
        public bool IsVersionChange(ClientTask old)
        {
            if (old == null)
                return true;
            bool db = DbSerialization, oldDb = old.DbSerialization;
            DbSerialization = old.DbSerialization = true;
            try
            {
                return Serialize() != old.Serialize();
            }
            finally
            {
                DbSerialization = db;
                old.DbSerialization = oldDb;
            }
        }

        /// <summary>The task of the XML; null when the text is empty or not a task.</summary>
        public static ClientTask FromXmlString(string xml)
        {
            try
            {
                return Serializer.Deserialize<ClientTask>(xml);
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }
    }
}

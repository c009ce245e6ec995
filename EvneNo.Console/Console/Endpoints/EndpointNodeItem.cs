/*
 * Models an endpoint as a node item that is serialized as a data contract, carrying its
 * registration, state, platform, last poll time, client version and profile-password flag. A
 * static helper gives the minimum client version some task types need, and a copy constructor
 * clones an existing endpoint.
 */
using System;
using System.Runtime.Serialization;

using EvneNo.ClientSettings.Core;

namespace EvneNo.Console.Endpoints
{
    [DataContract(Namespace = "http://www.vendor.example")]
    public class EndpointNodeItem : NodeItem, IEndpointInfo
    {
        /// <summary>
        /// Gives 6.0.0 for TAG_HUNTER and 7.0.0 for the three storage tasks; every other task type
        /// yields null, so callers must handle null.
        /// </summary>
        public static Version GetMinVersionForTask(TaskType type)
        {
            if (type == TaskType.TAG_HUNTER)
            {
                return new Version(6, 0, 0);
            }
            if (type == TaskType.STORAGE_ENCRYPT || type == TaskType.STORAGE_UNENCRYPT || type == TaskType.STORAGE_SECURE)
            {
                return new Version(7, 0, 0);
            }
            return null;
        }

        #region Constructors

        public EndpointNodeItem()
            : base()
        {
        }

        public EndpointNodeItem(int id, String name)
            : base(id, name)
        {
        }

        /// <summary>
        /// Copies registration, state, platform and last poll on top of what the base copy takes.
        /// </summary>
        public EndpointNodeItem(EndpointNodeItem node)
            : base(node)
        {
            if (node == null) throw new ArgumentNullException("node");

            IsRegistered = node.IsRegistered;
            State = node.State;
            Platform = node.Platform;
            LastPoll = node.LastPoll;
        }
        #endregion

        #region Properties

        [DataMember]
        public bool IsRegistered { get; set; }
        [DataMember]
        public EndpointStates State { get; set; }
        [DataMember]
        public Platform? Platform { get; set; }
        [DataMember]
        public DateTime? LastPoll { get; set; }
        [DataMember]
        public SystemVersion ClientVersion { get; set; }
        [DataMember]
        public bool HasProfilePassword { get; set; }

        /// <summary>
        /// Fixed to Endpoint and not marked as a data member, so it is never serialized.
        /// </summary>
        public override NodeType NodeType
        {
            get { return NodeType.Endpoint; }
        }
        #endregion
    }
}

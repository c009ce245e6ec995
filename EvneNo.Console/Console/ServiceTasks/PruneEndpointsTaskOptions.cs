/*
 * Adds pruning choices to the shared purge options; both are dropped from serialized data while
 * they hold false or zero.
 */
using System;
using System.Runtime.Serialization;

namespace EvneNo.Console.ServiceTasks
{
    [DataContract(Namespace = DataContracts.Namespace)]
    public class PruneEndpointsTaskOptions : PurgeDataTaskOptions
    {
        [DataMember(EmitDefaultValue = false)]
        public bool PruneEmptyOnly { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public uint BatchSize { get; set; }
    }
}

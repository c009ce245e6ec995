/*
 * Base data-contract type for task options. The derived option types it lists can round-trip
 * through members declared with this base type. Information is dropped before saving, and
 * Initialize is a hook that runs once a task has loaded.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using EvneNo.Console.Endpoints;
using EvneNo.Data;
using EvneNo.Scheduling;

namespace EvneNo.Console.ServiceTasks
{
    /// <summary>
    /// The data contract serializer accepts a derived options type through a base-typed member only
    /// when that type is listed here, so a new options type needs its own KnownType entry.
    /// </summary>
    [DataContract(Namespace = "http://www.evneno.com")]
    [KnownType(typeof(PurgeResultsTaskOptions))]
    [KnownType(typeof(PruneEndpointsTaskOptions))]
    [KnownType(typeof(PurgeDataTaskOptions))]
    [KnownType(typeof(DatabaseMaintenanceTaskOptions))]
    [KnownType(typeof(SynchronizeADUsersTaskOptions))]
    [KnownType(typeof(TuneReportsTaskOptions))]
    [KnownType(typeof(TraceLogCleanupTaskOptions))]
    [KnownType(typeof(ExportDataTaskOptions))]
    [KnownType(typeof(PurgeMatchesTaskOptions))]
    [KnownType(typeof(RunWorkflowRulesTaskOptions))]
    public class ServiceTaskOptions
    {
        [DataMember(EmitDefaultValue = false)]
        public string Information { get; set; }


        /// <summary>
        /// Because Information is not emitted when it holds its default value, clearing it here
        /// leaves it out of the saved XML.
        /// </summary>
        public virtual void BeforeSave()
        {
            Information = null;
        }

        /// <summary>
        /// No-op in the base type; AfterLoad and the base CreateTaskOptions call it with the owning
        /// task.
        /// </summary>
        public virtual void Initialize(ServiceTask task)
        {
        }
    }
}

/*
 * Defines a task that removes endpoints by id. Ids is a data member and travels with the task,
 * while the endpoint names are kept only in memory to build Info.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace EvneNo.Console.ServiceTasks
{
    [DataContract(Name = "RemoveEndpoints", Namespace = "http://www.evneno.com")]
    public class RemoveEndpointsContract : ServiceTask
    {
        private readonly List<string> endpointNames;

        public RemoveEndpointsContract()
            : base(ServiceTaskTypes.RemoveEndpoints)
        {
        }

        /// <summary>
        /// Splits the pairs into two lists kept in the same order: values go to Ids and names to
        /// endpointNames. Throws ArgumentNullException when endpoints is null.
        /// </summary>
        public RemoveEndpointsContract(IList<NameIntValuePair> endpoints)
            : base(ServiceTaskTypes.RemoveEndpoints)
        {
            if (endpoints == null)
            {
                throw new ArgumentNullException("endpoints", "endpoints is null.");
            }

            this.Ids = endpoints.Select(e => e.Value).ToList();
            this.endpointNames = endpoints.Select(e => e.Name).ToList();
        }

        public override bool HasDefinition
        {
            get
            {
                return true;
            }
        }
 
        #region Properties

        /// <summary>
        /// Ids has a protected setter, so outside code sets it only through the constructor or
        /// deserialization.
        /// </summary>
        [DataMember]
        [DebugLog]
        public List<int> Ids
        {
            get;
            protected set;
        }

        /// <summary>
        /// This relies on endpointNames, which the parameterless constructor and deserialization
        /// leave unset, so such a task has an empty Info.
        /// </summary>
        public override string Info
        {
            get
            {
                return endpointNames == null ? string.Empty : endpointNames.Join(", ");
            }
        }

        #endregion

    }
}

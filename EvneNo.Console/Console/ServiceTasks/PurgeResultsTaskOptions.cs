/*
 * Adds search-related purge choices and an action filter behavior to the shared purge options;
 * each is dropped from serialized data while at its default value.
 */
using System;
using System.Runtime.Serialization;

namespace EvneNo.Console.ServiceTasks
{
	[DataContract(Namespace = DataContracts.Namespace)]
	public class PurgeResultsTaskOptions : PurgeDataTaskOptions
	{
		[DataMember(EmitDefaultValue = false)]
		public Boolean IncludeSearchesInPurge { get; set; }

		[DataMember(EmitDefaultValue = false)]
		public Boolean PurgeEmptySearches { get; set; }

		[DataMember(EmitDefaultValue = false)]
		public ActionFilterBehavior ActionFilterBehavior { get; set; }
	}
}

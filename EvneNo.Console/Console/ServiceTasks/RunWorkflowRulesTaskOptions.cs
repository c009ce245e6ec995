/*
 * Holds one choice for the rule run: whether rules apply over all results.
 */
using System;
using System.Runtime.Serialization;

namespace EvneNo.Console.ServiceTasks
{
	[DataContract(Namespace = DataContracts.Namespace)]
	public class RunWorkflowRulesTaskOptions : ServiceTaskOptions
	{
		[DataMember]
		public Boolean ApplyOverAllResults { get; set; }
	}
}

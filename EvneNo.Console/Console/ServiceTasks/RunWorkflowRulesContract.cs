/*
 * Defines the run-workflow-rules task and the data it carries between runs of its work: the last
 * search id, the rules already executed and the searches to notify.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace EvneNo.Console.ServiceTasks
{
	[DataContract(Name = "RunWorkflowRules", Namespace = DataContracts.Namespace)]
	public class RunWorkflowRulesContract : ServiceTaskWithInfo
	{
		#region [ Constructors ]

		public RunWorkflowRulesContract() :
			this(null)
		{
		}

		/// <summary>
		/// Null options are swapped for a fresh object, so both constructors start with options in
		/// place.
		/// </summary>
		public RunWorkflowRulesContract(RunWorkflowRulesTaskOptions taskOptions) :
			base(ServiceTaskTypes.RunWorkflowRules, taskOptions ?? new RunWorkflowRulesTaskOptions())
		{
		}

		#endregion
		#region [ Properties ]

		public override Boolean HasDefinition => true;

		[DataMember]
		public Int32? LastSearchId { get; set; }

		[DataMember]
		public List<Guid> ExecutedRules { get; set; }

		[DataMember]
		public List<Int32> SearchesToNotify { get; set; }

		/// <summary>
		/// The cast throws if the base holds options of another type.
		/// </summary>
		public RunWorkflowRulesTaskOptions TaskOptions
		{
			get { return (RunWorkflowRulesTaskOptions)base.TaskOptions; }
			set { base.TaskOptions = value; }
		}

		#endregion

		#region [ CreateTaskOptions ]

		protected override ServiceTaskOptions CreateTaskOptions()
		{
			return new RunWorkflowRulesTaskOptions();
		}

		#endregion
	}
}

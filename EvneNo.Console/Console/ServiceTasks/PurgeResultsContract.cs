/*
 * Defines the purge-results task, which shares the PurgeData contract name with the matches task;
 * it is built from typed options, from prepared SQL statements, or with null options, and may run
 * with an empty filter.
 */
using System;
using System.Runtime.Serialization;
using EvneNo.Data.SqlBuilder;

namespace EvneNo.Console.ServiceTasks
{
	/// <summary>
	/// Removes all rows from the Search table that match the given filter
	/// </summary>
	[DataContract(Name = "PurgeData", Namespace = DataContracts.Namespace)]
	public class PurgeResultsContract : PurgeDataContract
	{
		#region [ Constructors ]

		public PurgeResultsContract() :
			this((PurgeResultsTaskOptions)null)
		{
		}

		public PurgeResultsContract(PurgeResultsTaskOptions taskOptions) :
			base(ServiceTaskTypes.PurgeResults, taskOptions)
		{
		}

		public PurgeResultsContract(SqlStatementCollection statements, String info = null) :
			base(ServiceTaskTypes.PurgeResults, statements, info)
		{
		}

		#endregion
		#region [ Properties ]

		public PurgeResultsTaskOptions TaskOptions
		{
			get { return (PurgeResultsTaskOptions)base.TaskOptions; }
			set { base.TaskOptions = value; }
		}

		protected override Boolean CanHaveEmptyFilter => true;

		/// <summary>
		/// Kept on the contract, not in the options; left out of serialized data while false.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[DebugLog]
		public Boolean UseFirstResultTime { get; set; }

		#endregion

		#region [ CreateTaskOptions ]

		/// <summary>
		/// New options start editable, with both purge flags false.
		/// </summary>
		protected override ServiceTaskOptions CreateTaskOptions()
		{
			return new PurgeResultsTaskOptions();
		}

		#endregion
	}
}

/*
 * Defines the purge-matches task: options that add a mask choice to the shared purge options, and
 * a contract built from those options, from prepared SQL statements, or from nothing.
 */
using System;
using System.Runtime.Serialization;
using EvneNo.Data.SqlBuilder;

namespace EvneNo.Console.ServiceTasks
{
	#region [ PurgeMatchesTaskOptions ]

	[DataContract(Namespace = DataContracts.Namespace)]
	public class PurgeMatchesTaskOptions : PurgeDataTaskOptions
	{
		#region [ Properties ]

		[DataMember(EmitDefaultValue = false)]
		public PurgeMatchesMaskOption MaskOption { get; set; }

		#endregion

		#region [ Constructors ]

		public PurgeMatchesTaskOptions()
		{
			// New options default to PurgeAll unless a caller sets another mask option.
			this.MaskOption = PurgeMatchesMaskOption.PurgeAll;
		}

		#endregion
	}

	#endregion
	#region [ PurgeMatchesContract ]

	/// <summary>
	/// Removes all rows from the Matches table that match the given filter
	/// </summary>
	[DataContract(Name = "PurgeData", Namespace = DataContracts.Namespace)]
	public class PurgeMatchesContract : PurgeDataContract
	{
		#region [ Constructors ]

		public PurgeMatchesContract() :
			this((PurgeMatchesTaskOptions)null)
		{
		}

		public PurgeMatchesContract(PurgeMatchesTaskOptions taskOptions) :
			base(ServiceTaskTypes.PurgeMatches, taskOptions)
		{
		}

		/// <summary>
		/// If options are later initialized against this task, its statements make them uneditable.
		/// </summary>
		public PurgeMatchesContract(SqlStatementCollection statements, String info = null) :
			base(ServiceTaskTypes.PurgeMatches, statements, info)
		{
		}

		#endregion
		#region [ Properties ]

		/// <summary>
		/// The cast throws if the base holds options of another type.
		/// </summary>
		public PurgeMatchesTaskOptions TaskOptions
		{
			get { return (PurgeMatchesTaskOptions)base.TaskOptions; }
			set { base.TaskOptions = value; }
		}

		/// <summary>
		/// Lets this task run with an empty filter.
		/// </summary>
		protected override Boolean CanHaveEmptyFilter => true;

		#endregion

		#region [ CreateTaskOptions ]

		protected override ServiceTaskOptions CreateTaskOptions()
		{
			return new PurgeMatchesTaskOptions();
		}

		#endregion
	}

	#endregion
}

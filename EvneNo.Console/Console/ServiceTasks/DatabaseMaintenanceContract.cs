using System;
using System.Runtime.Serialization;

namespace EvneNo.Console.ServiceTasks
{
	#region [ DatabaseMaintenanceTaskOptions ]

	[DataContract(Namespace = DataContracts.Namespace)]
	public class DatabaseMaintenanceTaskOptions : ServiceTaskOptions
	{
		#region [ Properties ]

		/// <summary>
		/// Defragments database indexes
		/// </summary>
		[DataMember]
		[DebugLog]
		public Boolean IndexesDefragmentation { get; set; }

		/// <summary>
		/// Shrinks database files
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[DebugLog]
		public Boolean ShrinkDatabase { get; set; }

		/// <summary>
		/// Updates outdated database statistics
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[DebugLog]
		public Boolean UpdateStatistics { get; set; }

		/// <summary>
		/// Ensures the Service Broker is enabled
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[DebugLog]
		public Boolean EnsureServiceBroker { get; set; }

		#endregion

		#region [ Constructors ]

		/// <summary>
		/// Index defragmentation is on by default; the other steps are opt-in.
		/// </summary>
		public DatabaseMaintenanceTaskOptions()
		{
			this.IndexesDefragmentation = true;
		}

		#endregion
	}

	#endregion
	#region [ DatabaseMaintenanceContract ]

	/// <summary>
	/// Configures the database, the SQL Server Agent jobs, the database maintenance tasks and other maintenance related functionality
	/// </summary>
	[DataContract(Name = "DatabaseMaintenance", Namespace = DataContracts.Namespace)]
	public class DatabaseMaintenanceContract : ServiceTaskWithInfo
	{
		#region [ Constructors ]

		public DatabaseMaintenanceContract() :
			base(ServiceTaskTypes.DatabaseMaintenance, (String)null)
		{
		}

		/// <summary>
		/// The base call stores these options as the task options.
		/// </summary>
		public DatabaseMaintenanceContract(DatabaseMaintenanceTaskOptions taskOptions) :
			base(ServiceTaskTypes.DatabaseMaintenance, taskOptions)
		{
		}

		#endregion
		#region [ Properties ]

		public DatabaseMaintenanceTaskOptions TaskOptions
		{
			get { return (DatabaseMaintenanceTaskOptions)base.TaskOptions; }
			set { base.TaskOptions = value; }
		}

		public override Boolean HasDefinition => true;

		#endregion

		#region [ CreateTaskOptions ]

		/// <summary>
		/// Supplies default options when none are given.
		/// </summary>
		protected override ServiceTaskOptions CreateTaskOptions()
		{
			return new DatabaseMaintenanceTaskOptions();
		}

		#endregion
	}

	#endregion
}

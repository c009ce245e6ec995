using System;
using System.Runtime.Serialization;
using EvneNo.Data.SqlBuilder;

namespace EvneNo.Console.ServiceTasks
{
	/// <summary>
	/// Remove all rows from the Endpoints table that match the given filter.
	/// Cascades and deletes Matches, Search, Connections data that relates to the Compliance Console Endpoints
	/// being deleted
	/// </summary>
	[DataContract(Name = "PurgeData", Namespace = DataContracts.Namespace)]
	public class PruneEndpointsContract : PurgeDataContract
	{
		#region [ Constructors ]

		/// <summary>
		/// This constructor takes no options argument, unlike the other purge contracts.
		/// </summary>
		public PruneEndpointsContract() :
			base(ServiceTaskTypes.PruneEndpoints)
		{
		}

		public PruneEndpointsContract(PruneEndpointsTaskOptions taskOptions) :
			base(ServiceTaskTypes.PruneEndpoints, taskOptions)
		{
		}

		#endregion
		#region [ Properties ]

		/// <summary>
		/// The cast throws InvalidCastException if the base holds options of another type.
		/// </summary>
		public PruneEndpointsTaskOptions TaskOptions
		{
			get { return (PruneEndpointsTaskOptions)base.TaskOptions; }
			set { base.TaskOptions = value; }
		}

		#endregion

		#region [ CreateTaskOptions ]

		/// <summary>
		/// Default options: prune every matching endpoint, with a batch size of 0.
		/// </summary>
		protected override ServiceTaskOptions CreateTaskOptions()
		{
			return new PruneEndpointsTaskOptions();
		}

		#endregion
	}
}

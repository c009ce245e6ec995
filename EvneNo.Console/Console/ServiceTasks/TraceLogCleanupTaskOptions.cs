using System.Runtime.Serialization;

namespace EvneNo.Console.ServiceTasks
{
	/// <summary>
	/// Trace log entries older than Count units of Period are removed.
	/// </summary>
	[DataContract(Namespace = DataContracts.Namespace)]
	public class TraceLogCleanupTaskOptions : ServiceTaskOptions
	{
		[DataMember]
		public int Count { get; set; }

		[DataMember]
		public TraceLogCleanupPeriod Period { get; set; }
	}

	/// <summary>
	/// The reports tuning job takes no options of its own.
	/// </summary>
	[DataContract(Namespace = DataContracts.Namespace)]
	public class TuneReportsTaskOptions : ServiceTaskOptions
	{
	}
}

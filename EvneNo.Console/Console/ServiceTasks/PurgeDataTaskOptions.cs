/*
 * Shared purge options: a filter, an edit flag that starts true and is reset by Initialize, and
 * filter configuration data that BeforeSave clears along with the flag.
 */
using System;
using System.Runtime.Serialization;
using EvneNo.Console.Reports.Filtering;

namespace EvneNo.Console.ServiceTasks
{
	[DataContract(Namespace = DataContracts.Namespace)]
	public class PurgeDataTaskOptions : ServiceTaskOptions
	{
		public override void BeforeSave()
		{
			base.BeforeSave();

			this.CanEdit = false;
			this.FilterConfigData = null;
		}

		public override void Initialize(ServiceTask task)
		{
			base.Initialize(task);

			// Editable only while the task has no SQL statements; the cast needs a
			// PurgeDataContract.
			this.CanEdit = ((PurgeDataContract)task).Statements.IsEmpty();
		}

		public PurgeDataTaskOptions()
		{
			this.CanEdit = true;
		}

		[DataMember(EmitDefaultValue = false)]
		public FilterItemValueGroup Filter { get; set; }

		[DataMember(EmitDefaultValue = false)]
		public Boolean CanEdit { get; set; }

		[DataMember(EmitDefaultValue = false)]
		public FilterConfigData FilterConfigData { get; set; }
	}
}

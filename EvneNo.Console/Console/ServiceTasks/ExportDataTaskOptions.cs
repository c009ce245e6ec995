/*
 * Holds export task settings: mail and folder destinations, each created empty by the constructor
 * so neither starts null, and two flags recording whether each destination is in use.
 */
using System;
using System.Runtime.Serialization;
using EvneNo.Console.Export;

namespace EvneNo.Console.ServiceTasks
{
	[DataContract(Namespace = DataContracts.Namespace)]
	public class ExportDataTaskOptions : ServiceTaskOptions
	{
		public ExportDataTaskOptions()
		{
			this.MailDestination = new MailExportDestination();
			this.FolderDestination = new FolderExportDestination();
		}

		[DataMember]
		public MailExportDestination MailDestination { get; set; }

		[DataMember]
		public FolderExportDestination FolderDestination { get; set; }

		[DataMember]
		public Boolean HasFolder { get; set; }

		[DataMember]
		public Boolean HasEmail { get; set; }
	}
}

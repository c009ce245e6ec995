/*
 * Data contract holding two linked columns, both serialized: From and To.
 */
using System;
using System.Runtime.Serialization;

namespace EvneNo.Console.Reports.Serialization
{
	[DataContract(Namespace = "http://schemas.reports.example")]
	public class ColumnsLink
	{
		[DataMember]
		public LinkedColumn From { get; set; }

		[DataMember]
		public LinkedColumn To { get; set; }
	}
}

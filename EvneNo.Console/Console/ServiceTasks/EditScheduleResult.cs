/*
 * Carries error messages from a schedule edit; HasErrors turns true once the list holds any.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace EvneNo.Console.ServiceTasks
{
	public class EditScheduleResult
	{
		[DataMember]
		public List<String> Errors { get; set; }

		public Boolean HasErrors => !Errors.IsEmpty();
	}
}

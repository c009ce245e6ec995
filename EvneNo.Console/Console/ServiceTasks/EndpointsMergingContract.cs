using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace EvneNo.Console.ServiceTasks
{
	/// <summary>
	/// Moves all Matches, Search and EndpointConnnections data to the same Compliance Console Endpoint grouped together based on the ScannedComputerId property
	/// </summary>
	[DataContract(Name = "EndpointsMerging", Namespace = DataContracts.Namespace)]
	public class EndpointsMergingContract : ServiceTask
	{
		#region [ Constructors ]

		/// <summary>
		/// Copies the ids into a new list; a null sequence throws.
		/// </summary>
		public EndpointsMergingContract(IEnumerable<Int32> ids) :
			this()
		{
			if (ids == null)
			{
				throw new ArgumentNullException(nameof(ids));
			}

			this.Ids = ids.ToList();
		}

		/// <summary>
		/// Used for deserialization; Ids stays null until it is set.
		/// </summary>
		public EndpointsMergingContract() :
			base(ServiceTaskTypes.EndpointsMerging, null)
		{
		}

		#endregion
		#region [ Properties ]

		public override Boolean HasDefinition => true;

		[DataMember]
		public List<Int32> Ids { get; set; }

		#endregion
	}
}

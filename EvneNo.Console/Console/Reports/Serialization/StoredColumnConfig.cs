/*
 * Serializable stored column settings with a comparison whose id and aggregation checks are turned
 * on by option flags.
 */
using System;
using EvneNo.Console.Reports.Design;
using EvneNo.Console.Reports.Entities;
using System.Runtime.Serialization;

namespace EvneNo.Console.Reports.Serialization
{
	[DataContract(Namespace = "http://schemas.reports.example")]
	public class StoredColumnConfig : BaseColumnConfig
	{
		public virtual bool AreTheSame(StoredColumnConfig config, ColumnConfigComparisonOptions options)
		{
			if (config == null)
				throw new ArgumentNullException("config");

			// Reference is always compared. Aggregates match when both are null, or both are set
			// with the same Type. A null on only one side makes them differ.
			return (!options.HasFlag(ColumnConfigComparisonOptions.CompareId) || Id == config.Id) &&
				Reference.Equals(config.Reference) &&
				(!options.HasFlag(ColumnConfigComparisonOptions.CompareAggregations) || Aggregate == null && config.Aggregate == null || Aggregate != null && config.Aggregate != null && Aggregate.Type == config.Aggregate.Type);
		}

		[DataMember]
		public Guid Id { get; set; }

		[DataMember]
		public ColumnReference Reference { get; set; }

		[DataMember]
		public ColumnType Type { get; set; }

		/// <summary>
		/// With EmitDefaultValue false, a false value is left out of the serialized output.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public bool IsUsed { get; set; }
	}
}

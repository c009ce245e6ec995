/*
 * Holds the display settings shared by report columns (visibility, format, label, sort and an
 * optional aggregation) as data-contract members, plus a copy constructor that takes those five
 * values from another instance.
 */
using EvneNo.Console.Reports.Entities;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace EvneNo.Console.Reports.Design
{
    [DataContract(Namespace = "http://www.vendor.example")]
    public class BaseColumnConfig
    {
        public BaseColumnConfig()
        {
        }

        [DataMember]
        public bool Hidden { get; set; }

        /// <summary>
        /// Left out of the serialized output while null, so a missing element reads back as null.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string Format { get; set; }

        [DataMember]
        public string Label { get; set; }

        [DataMember]
        public ColumnSort Sort { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public Aggregation Aggregate { get; set; }

        /// <summary>
        /// Falls back to None when no Aggregate is set; derived configs can override it with their
        /// own type.
        /// </summary>
        public virtual AggregationType AggregationType => Aggregate?.Type ?? AggregationType.None;

        /// <summary>
        /// Goes through the virtual AggregationType, so an override there also changes this result.
        /// </summary>
        public bool HasAggregation => Entities.Aggregation.IsAggregation(AggregationType);

        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors", Justification = "We can't set 'label' instead of 'Label' as it doesn't exist in the server code and no harm done here.")]
        public BaseColumnConfig(BaseColumnConfig source)
        {
            // The copy assigns by reference: Aggregate is used with ?. above, so it is a reference
            // type, and the new config shares the same Aggregation object with source.
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            Label = source.Label;
            Sort = source.Sort;
            Hidden = source.Hidden;
            Aggregate = source.Aggregate;
            Format = source.Format;
        }
    }
}

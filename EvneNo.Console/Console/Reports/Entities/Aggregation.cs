/*
 * Describes how a report value is aggregated: an aggregation kind, a distinct flag and a simple
 * time-series flag, kept as attributes for both data-contract and XML serialization. Static range
 * checks sort the kinds into SQL aggregations and time-series buckets, and the instance converters
 * map a kind into the SQL builder's or the time-series enum only after the matching check passes.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using EvneNo.Data.SqlBuilder;

namespace EvneNo.Console.Reports.Entities
{
    [DataContract(Namespace = "http://www.vendor.example")]
    public class Aggregation : IEquatable<Aggregation>
    {
        public SqlAggregationType GetAsSqlAggregation()
        {
            if (!IsSqlAggregation)
                throw new InvalidOperationException();

            // The cast relies on the SQL aggregation kinds being declared in the same order as
            // their counterparts here, shifted by a fixed offset.
            return (SqlAggregationType)Type - 1;
        }

        #region IEquatable<Aggregation> Members

        public bool Equals(Aggregation other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // Two aggregations are equal when all three serialized values match.
            return Type == other.Type &&
                Distinct == other.Distinct &&
                SimpleTimeSeries == other.SimpleTimeSeries;
        }

        #endregion

        public static bool IsAggregation(AggregationType type)
        {
            return type != AggregationType.None && type != AggregationType.Custom;
        }

        public static bool IsTypeSqlAggregation(AggregationType type)
        {
            // Relies on every SQL aggregation kind being declared contiguously from Count through
            // Avg; a kind inserted outside that span would not count.
            return type >= AggregationType.Count && type <= AggregationType.Avg;
        }

        public static bool IsTypeTimeSeries(AggregationType type)
        {
            return type >= AggregationType.Day && type <= AggregationType.Year;
        }

        public Aggregation()
        {
        }

        /// <summary>
        /// Distinct is false, and SimpleTimeSeries keeps its default of false.
        /// </summary>
        public Aggregation(AggregationType type)
            : this(type, false)
        {
        }

        public Aggregation(Aggregation aggregation)
        {
            if (aggregation == null)
                throw new ArgumentNullException("aggregation");

            Type = aggregation.Type;
            Distinct = aggregation.Distinct;
            SimpleTimeSeries = aggregation.SimpleTimeSeries;
        }

        public Aggregation(AggregationType type, bool distinct)
        {
            Type = type;
            Distinct = distinct;
        }

        [DataMember]
        [XmlAttribute]
        public AggregationType Type { get; set; }

        [DataMember]
        [XmlAttribute]
        public bool Distinct { get; set; }

        [DataMember(EmitDefaultValue = false)]
        [XmlAttribute]
        public bool SimpleTimeSeries { get; set; }

        [XmlIgnore]
        public bool IsSqlAggregation { get { return IsTypeSqlAggregation(Type); } }

        /// <summary>
        /// With no argument any time-series kind passes; passing true or false also requires
        /// SimpleTimeSeries to equal it.
        /// </summary>
        public bool IsTimeSeries(bool? simple = null)
        {
            if (!IsTypeTimeSeries(Type))
                return false;

            return simple == null || simple.Value == SimpleTimeSeries;
        }

        public TimeSeriesType GetAsTimeSeries()
        {
            // Calls IsTimeSeries with no argument, so simple and non-simple time series both
            // convert.
            if (!IsTimeSeries())
                throw new InvalidOperationException();

            return (TimeSeriesType)Type - 6;
        }
    }
}

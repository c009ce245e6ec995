using System.Runtime.Serialization;
using EvneNo.Console.Reports.Entities;

namespace EvneNo.Console.Reports.Filtering
{
    /// <summary>Supported boolean condition operators.</summary>
    [DataContract(Name = "BoolOp", Namespace = "http://www.evneno.com")]
    public enum BoolConditionOperator
    {
        /// <summary>Equals to false.</summary>
        [EnumMember(Value = "f")]
        [ValueFilterOperator(FilterOperatorOption.NoValue)]
        IsFalse,

        /// <summary>Equals to true.</summary>
        [EnumMember(Value = "t")]
        [ValueFilterOperator(FilterOperatorOption.NoValue)]
        IsTrue,
    }
}

using System.Runtime.Serialization;
using EvneNo.Console.Reports.Entities;

namespace EvneNo.Console.Reports.Filtering
{
    /// <summary>Supported list condition operators.</summary>
    [DataContract(Name= "ListOp", Namespace = "http://www.evneno.com")]
    public enum ListConditionOperator
    {
        /// <summary>In list.</summary>
        [EnumMember(Value = "e")]
        Contains,

        /// <summary>Not in list.</summary>
        [EnumMember(Value = "ne")]
        DoesNotContain,

        /// <summary>No items are selected.</summary>
        [EnumMember(Value = "ie")]
        [ValueFilterOperator(FilterOperatorOption.NoValue)]
        IsEmpty,

        /// <summary>Some items are selected.</summary>
        [EnumMember(Value = "ine")]
        [ValueFilterOperator(FilterOperatorOption.NoValue)]
        IsNotEmpty,
    }
}

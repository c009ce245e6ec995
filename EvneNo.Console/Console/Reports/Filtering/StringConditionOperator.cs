using System.Runtime.Serialization;
using EvneNo.Console.Reports.Entities;

namespace EvneNo.Console.Reports.Filtering
{
    /// <summary>Supported string condition operators.</summary>
    [DataContract(Name = "StringOp", Namespace = "http://www.evneno.com")]
    public enum StringConditionOperator
    {
        /// <summary>Equals.</summary>
        [EnumMember(Value = "e")]
        Equals,

        /// <summary>Does not equal.</summary>
        [EnumMember(Value = "ne")]
        DoesNotEqual,

        /// <summary>Contains.</summary>
        [EnumMember(Value = "c")]
        [ValueFilterOperator(FilterOperatorOption.Default)]
        Contains,

        /// <summary>Does not contains.</summary>
        [EnumMember(Value = "nc")]
        DoesNotContain,

        /// <summary>Begins with.</summary>
        [EnumMember(Value = "bw")]
        BeginsWith,

        /// <summary>Does not begin with.</summary>
        [EnumMember(Value = "nbw")]
        DoesNotBeginWith,

        /// <summary>Ends with.</summary>
        [EnumMember(Value = "ew")]
        EndsWith,

        /// <summary>Does not end with.</summary>
        [EnumMember(Value = "new")]
        DoesNotEndWith,

        /// <summary>Is empty.</summary>
        [EnumMember(Value = "ie")]
        [ValueFilterOperator(FilterOperatorOption.NoValue)]
        IsEmpty,

        /// <summary>Is not empty.</summary>
        [EnumMember(Value = "ine")]
        [ValueFilterOperator(FilterOperatorOption.NoValue)]
        IsNotEmpty,
    }
}

using System;
using System.Runtime.Serialization;
using EvneNo.Console.Reports.Entities;

namespace EvneNo.Console.Reports.Filtering
{
    /// <summary>Supported integer condition operators.</summary>
    [DataContract(Name = "IntOp", Namespace = "http://www.evneno.com")]
    public enum IntConditionOperator
    {
        /// <summary>Equal to.</summary>
        [EnumMember(Value = "e")]
        Equals,

        /// <summary>Not equal to.</summary>
        [EnumMember(Value = "ne")]
        DoesNotEqual,

        /// <summary>More than or equals to.</summary>
        [EnumMember(Value = "ge")]
        [EnumDisplay("Greater Than or Equals", true)]
        GreaterOrEqual,

        /// <summary>More than.</summary>
        [EnumMember(Value = "g")]
        [EnumDisplay("Greater Than", true)]
        Greater,

        /// <summary>Less than or equals to.</summary>
        [EnumMember(Value = "le")]
        [EnumDisplay("Less Than or Equals", true)]
        LessOrEqual,

        /// <summary>Less than.</summary>
        [EnumMember(Value = "l")]
        [EnumDisplay("Less Than", true)]
        Less,

        /// <summary>Empty.</summary>
        [EnumMember(Value = "ie")]
        [ValueFilterOperator(FilterOperatorOption.NoValue)]
        IsEmpty,

        /// <summary>Not empty.</summary>
        [EnumMember(Value = "ine")]
        [ValueFilterOperator(FilterOperatorOption.NoValue)]
        IsNotEmpty,
    }
}

using System;
using System.Runtime.Serialization;
using EvneNo.Console.Reports.Entities;

namespace EvneNo.Console.Reports.Filtering
{
    /// <summary>Supported date condition operators.</summary>
    [GenerateTypeScript("FilterClassesAuto", "Reports")]
    [DataContract(Name = "DateOp", Namespace = "http://www.evneno.com")]
    public enum DateConditionOperator
    {
        /// <summary>Equal to.</summary>
        [EnumMember(Value = "e")]
        On,

        /// <summary>Not equal to.</summary>
        [EnumMember(Value = "ne")]
        NotOn,

        /// <summary>Greater than.</summary>
        [EnumMember(Value = "gt")]
        After,

        /// <summary>Greater than or equals to.</summary>
        [EnumMember(Value = "gte")]
        OnOrAfter,

        /// <summary>Less than.</summary>
        [EnumMember(Value = "le")]
        Before,

        /// <summary>Less than or equals to.</summary>
        [EnumMember(Value = "lee")]
        OnOrBefore,

        /// <summary>Today.</summary>
        [EnumMember(Value = "tod")]
        [ValueFilterOperator(FilterOperatorOption.NoValue)]
        Today,

        /// <summary>Yesterday.</summary>
        [EnumMember(Value = "y")]
        [ValueFilterOperator(FilterOperatorOption.NoValue)]
        Yesterday,

        /// <summary>Not empty.</summary>
        [EnumMember(Value = "nn")]
        [ValueFilterOperator(FilterOperatorOption.NoValue)]
        NotEmpty,

        /// <summary>Equal to null.</summary>
        [EnumMember(Value = "n")]
        [ValueFilterOperator(FilterOperatorOption.NoValue)]
        Empty,

        /// <summary>Last 7 days.</summary>
        [EnumMember(Value = "l7")]
        [ValueFilterOperator(FilterOperatorOption.NoValue)]
        Last7Days,

        /// <summary>Last week.</summary>
        [EnumMember(Value = "lw")]
        [ValueFilterOperator(FilterOperatorOption.NoValue)]
        LastWeek,

        /// <summary>This week.</summary>
        [EnumMember(Value = "tw")]
        [ValueFilterOperator(FilterOperatorOption.NoValue)]
        ThisWeek,

        /// <summary>Last month.</summary>
        [EnumMember(Value = "lm")]
        [ValueFilterOperator(FilterOperatorOption.NoValue)]
        LastMonth,

        /// <summary>This month.</summary>
        [EnumMember(Value = "tm")]
        [ValueFilterOperator(FilterOperatorOption.NoValue)]
        ThisMonth,

        /// <summary>Last year.</summary>
        [EnumMember(Value = "ly")]
        [ValueFilterOperator(FilterOperatorOption.NoValue)]
        LastYear,

        /// <summary>This year.</summary>
        [EnumMember(Value = "ty")]
        [ValueFilterOperator(FilterOperatorOption.NoValue)]
        ThisYear,

        /// <summary>X last days.</summary>
        [EnumMember(Value = "lxd")]
        [ValueFilterOperator(FilterOperatorOption.IntValue)]
        LastXDays,

        /// <summary>X last weeks.</summary>
        [EnumMember(Value = "lxw")]
        [ValueFilterOperator(FilterOperatorOption.IntValue)]
        LastXWeeks,

        /// <summary>X last months.</summary>
        [EnumMember(Value = "lxm")]
        [ValueFilterOperator(FilterOperatorOption.IntValue)]
        LastXMonths,

        /// <summary>X last years.</summary>
        [EnumMember(Value = "lxy")]
        [ValueFilterOperator(FilterOperatorOption.IntValue)]
        LastXYears,

        /// <summary>X last hours.</summary>
        [EnumMember(Value = "lxh")]
        [ValueFilterOperator(FilterOperatorOption.IntValue)]
        LastXHours,

        /// <summary>X days older than.</summary>
        [EnumMember(Value = "oxd")]
        [ValueFilterOperator(FilterOperatorOption.IntValue)]
        OlderThanXDays,

        /// <summary>X weeks older than.</summary>
        [EnumMember(Value = "oxw")]
        [ValueFilterOperator(FilterOperatorOption.IntValue)]
        OlderThanXWeeks,

        /// <summary>X months older than.</summary>
        [EnumMember(Value = "oxm")]
        [ValueFilterOperator(FilterOperatorOption.IntValue)]
        OlderThanXMonths,
    }

    /// <summary>Additional filtering parameters for date filtering condition.</summary>
    public enum DateFilterType
    {
        /// <summary>No additional parameters.</summary>
        Nothing,

        /// <summary>A single date.</summary>
        Date,

        /// <summary>An integer value.</summary>
        Integer,
    }
}

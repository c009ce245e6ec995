/*
 * Serializable base for filter values and value groups. The KnownType attributes let the data
 * contract serializer handle FilterItemValue, FilterItemValueGroup and List<int> wherever this
 * base type is declared. UpdateCloneInternal is an empty hook that FilterItemValue.Clone calls.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security.Permissions;
using EvneNo.Console.Reports.Design;
using EvneNo.Console.Reports.Entities;
using EvneNo.Console.Reports.Filtering;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;
using System.Diagnostics.CodeAnalysis;

namespace EvneNo.Console.Reports.Filtering
{
    [GenerateTypeScript("FilterClassesAuto", "Reports")]
    [DataContract(Namespace = "http://schemas.vendor.example")]
    [KnownType(typeof(FilterItemValue))]
    [KnownType(typeof(FilterItemValueGroup))]
    [KnownType(typeof(List<int>))]
    public class BaseFilterItemValue : NotifyPropertyChanged
    {
        protected virtual void UpdateCloneInternal<T>(T clone) where T : BaseFilterItemValue
        {
        }
    }
}

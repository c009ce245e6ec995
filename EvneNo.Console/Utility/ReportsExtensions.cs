using System;
using System.Collections.Generic;
using System.Linq;
using EvneNo.Data.SqlBuilder;

namespace EvneNo
{
    public static class ReportsExtensions
    {
        /// <summary>The enum member of the name or number (ignoring case).</summary>
        public static T Parse<T>(this string value) where T : struct => EnumUtility.Parse<T>(value);

        /// <summary>The members of an enum offered in lists: display name and value.</summary>
        public static List<NameValuePair<object>> GetValuesAsList(this Type enumType) =>
            Enum.GetValues(enumType).Cast<Enum>().Distinct()
                .Where(v => EnumUtility.GetAttribute<EnumDisplayAttribute>(v)?.Visible != false)
                .Select(v => new NameValuePair<object>(v.GetNameFromValue(), v)).ToList();

        /// <summary>How a value goes into a condition: text as a string value, the rest as values.</summary>
        public static ValueMode GetValueMode(this object value) => value is string ? ValueMode.String : ValueMode.Value;
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace EvneNo
{
    public static class EnumUtility
    {
        public static List<T> GetValues<T>() where T : struct => ((T[])Enum.GetValues(typeof(T))).Distinct().ToList();

        /// <summary>The members of the enum, each with its name.</summary>
        public static List<NameValuePair<T>> GetValuesAsEnumList<T>() where T : struct => GetValues<T>().Select(v => new NameValuePair<T>(v.ToString(), v)).ToList();

        public static List<T> GetValuesAsList<T>() where T : struct => GetValues<T>().ToList();

        /// <summary>The attribute of type T on the enum member, or null.</summary>
        public static T GetAttribute<T>(Enum value) where T : Attribute
        {
            var field = value.GetType().GetField(value.ToString(), BindingFlags.Public | BindingFlags.Static);
            return field == null ? null : (T)Attribute.GetCustomAttribute(field, typeof(T));
        }

        public static T Parse<T>(string value) where T : struct => (T)Enum.Parse(typeof(T), value, true);

        /// <summary>The value by name (ignoring case) or number, or null when it is not a defined one.</summary>
        public static T? TryParse<T>(string value) where T : struct
        {
            T result;
            if (value == null || !Enum.TryParse(value.Trim(), true, out result))
                return null;
            return IsDefined((Enum)(object)result) ? result : (T?)null;
        }

        public static T GetAsEnum<T>(int value) where T : struct => (T)Enum.ToObject(typeof(T), value);

        /// <summary>True for a defined member or, on a flags enum, a combination of defined flags.</summary>
        public static bool IsDefined(this Enum value)
        {
            var type = value.GetType();
            if (Enum.IsDefined(type, value))
                return true;
            if (!type.IsDefined(typeof(FlagsAttribute), false))
                return false;
            var bits = Convert.ToInt64(value);
            var all = Enum.GetValues(type).Cast<Enum>().Aggregate(0L, (a, v) => a | Convert.ToInt64(v));
            return (bits & ~all) == 0;
        }

        /// <summary>The display name of the member (EnumDisplay) when asked for and set, else its name.</summary>
        public static string GetNameFromValue(this Enum value, bool display = true)
        {
            if (display)
            {
                var attribute = GetAttribute<EnumDisplayAttribute>(value);
                if (attribute != null && attribute.Name != null)
                    return attribute.Name;
            }
            return value.ToString();
        }

        /// <summary>The names of the single flags set in the value.</summary>
        public static string GetFlagsNamesFromValue(Enum value) =>
            string.Join(", ", Enum.GetValues(value.GetType()).Cast<Enum>()
                .Where(v => Convert.ToInt64(v) != 0 && value.HasFlag(v))
                .Select(v => v.GetNameFromValue()));
    }
}

namespace EvneNo
{
    public static class TypeHelper
    {
        /// <summary>The attribute of type T on the member, or null (also for a null member).</summary>
        public static T GetCustomAttribute<T>(System.Reflection.MemberInfo member, bool inherit) where T : System.Attribute =>
            member == null ? null : (T)System.Attribute.GetCustomAttribute(member, typeof(T), inherit);

        /// <summary>The value's hash code; 0 for null.</summary>
        public static int CalculateHashCode(object value) => value?.GetHashCode() ?? 0;

        /// <summary>The hash code of a value of the object (<see cref="CalculateHashCode(object)"/>).</summary>
        public static int CalculateHashCode(this object owner, object value) => CalculateHashCode(value);
    }
}

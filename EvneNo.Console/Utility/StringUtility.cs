using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace EvneNo
{
    public static class StringUtility
    {
        public static bool IsNullOrEmpty(string value) => string.IsNullOrEmpty(value);

        public static bool IsNullOrWhiteSpace(string value) => string.IsNullOrWhiteSpace(value);

        public static bool EqualsIgnoreCase(string a, string b) => string.Equals(a, b, StringComparison.CurrentCultureIgnoreCase);

        public static bool EqualsOrdinalIgnoreCase(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        public static string RemoveNewLines(string value) => value?.Replace("\r", string.Empty).Replace("\n", " ");

        public static string[] SplitTextOnNewLines(string value) =>
            value == null ? new string[0] : value.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.None);

        /// <summary>Replaces every character not allowed in a file name.</summary>
        public static string SanitizeFileName(string name, string replacement)
        {
            var invalid = Path.GetInvalidFileNameChars();
            return string.Concat(name.Select(c => invalid.Contains(c) ? replacement : c.ToString()));
        }

        /// <summary>The name with the characters a file name can't hold replaced by '_' (or, with <paramref name="replace"/> false, dropped).</summary>
        public static string SanitizeFileName(string name, bool replace) => SanitizeFileName(name, replace ? "_" : string.Empty);
    }

    /// <summary>Extension methods used throughout the library.</summary>
    public static class Extensions
    {
        public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);

        public static bool IsNullOrWhiteSpace(this string value) => string.IsNullOrWhiteSpace(value);

        public static bool EqualsIgnoreCase(this string a, string b) => StringUtility.EqualsIgnoreCase(a, b);

        public static bool EqualsOrdinalIgnoreCase(this string a, string b) => StringUtility.EqualsOrdinalIgnoreCase(a, b);

        /// <summary>True when the sequence is null or holds no item.</summary>
        public static bool IsEmpty(this IEnumerable source)
        {
            if (source == null)
                return true;
            var collection = source as ICollection;
            if (collection != null)
                return collection.Count == 0;
            var enumerator = source.GetEnumerator();
            return !enumerator.MoveNext();
        }

        /// <summary>Adds the item unless the list holds it already; tells whether it was added.</summary>
        public static bool AddUnique<T>(this IList<T> list, T item)
        {
            if (list.Contains(item))
                return false;
            list.Add(item);
            return true;
        }

        /// <summary>The only item (matching the predicate), or the default when there is none or more than one.</summary>
        public static T OneOrDefault<T>(this IEnumerable<T> source, Func<T, bool> predicate = null)
        {
            var items = (predicate == null ? source : source.Where(predicate)).Take(2).ToList();
            return items.Count == 1 ? items[0] : default(T);
        }

        public static string Join<T>(this IEnumerable<T> source, string separator) => string.Join(separator, source);

        /// <summary>Appends the items (through the selector, if any) to the builder, separated.</summary>
        public static string Join<T>(this IEnumerable<T> source, string separator, Func<T, string> selector) => string.Join(separator, source.Select(selector));

        public static StringBuilder Join<T>(this IEnumerable<T> source, string separator, StringBuilder builder, Func<T, string> selector = null)
        {
            var first = true;
            foreach (var item in source)
            {
                if (!first) { builder.Append(separator); }
                builder.Append(selector != null ? selector(item) : item?.ToString());
                first = false;
            }
            return builder;
        }

        /// <summary>The value itself; throws when it is null.</summary>
        public static T ValidateNull<T>(this T value) where T : class => value ?? throw new ArgumentNullException(nameof(value));

        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
                action(item);
        }

        /// <summary>Hash code over the items of a sequence (or the characters of a string).</summary>
        public static int CalculateHashCode<T>(this IEnumerable<T> source)
        {
            if (source == null)
                return 0;
            unchecked
            {
                return source.Aggregate(17, (h, i) => h * 31 + (i == null ? 0 : i.GetHashCode()));
            }
        }

        /// <summary>Item-by-item equality of two sequences; two nulls are equal.</summary>
        public static bool Compare<T>(this IEnumerable<T> a, IEnumerable<T> b)
        {
            if (a == null || b == null)
                return a == null && b == null;
            return a.SequenceEqual(b);
        }
    }
}

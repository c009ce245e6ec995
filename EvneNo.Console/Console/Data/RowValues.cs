using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using EvneNo.Console.Reports.Design;

namespace EvneNo.Console.Data
{
    /// <summary>
    /// Provides a default interface for list based row values.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix", Justification = "Interface implementation.")]
    public class RowValues : List<object>, IRowValues
    {
        /// <summary>
        /// Adds the specified configuration.
        /// </summary>
        /// <param name="config">The configuration.</param>
        /// <param name="value">The value.</param>
        public void Add(ColumnConfig config, object value) => base.Add(value);
    }

    /// <summary>
    /// Provides a default interface for dictionary based row values.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix", Justification = "Interface implementation.")]
    [SuppressMessage("Microsoft.Usage", "CA2237:MarkISerializableTypesWithSerializable", Justification = "Not needed.")]
    public class RowNamedValues : Dictionary<string, object>, IRowValues
    {
        /// <summary>
        /// Adds the specified configuration.
        /// </summary>
        /// <param name="config">The configuration.</param>
        /// <param name="value">The value.</param>
        public void Add(ColumnConfig config, object value)
        {
            if (config == null)
            {
                throw new ArgumentNullException("config");
            }

            // Keys are column aliases; a second column with the same alias overwrites the earlier
            // value instead of throwing.
            this[config.Alias] = value;
        }

        /// <summary>
        /// Gets the specified value by key.
        /// </summary>
        public T Get<T>(string key)
        {
            object value;
            // A missing key or a value of another type both give default(T), so a stored null or
            // zero cannot be told apart from absence.
            if (this.TryGetValue(key, out value) && value is T)
            {
                return (T)value;
            }

            return default(T);
        }
    }
}

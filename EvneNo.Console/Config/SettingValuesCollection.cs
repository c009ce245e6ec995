using System;
using System.Collections.Generic;

namespace EvneNo.Config
{
    /// <summary>
    /// Object settings of a section kept under keys that are known only when used, each named
    /// "Section.Collection.Key". A setting is read from the repository when first asked for and is
    /// stored with the section's other changes.
    /// </summary>
    public class SettingValuesCollection<T> where T : class
    {
        readonly SettingsSection section;
        readonly string name;
        readonly Dictionary<string, ClassSettingValue<T>> items = new Dictionary<string, ClassSettingValue<T>>(StringComparer.OrdinalIgnoreCase);

        public SettingValuesCollection(SettingsSection section, string name)
        {
            this.section = section;
            this.name = name;
        }

        /// <summary>
        /// The setting under the key. One not stored yet holds a new <typeparamref name="T"/>, or
        /// null without <paramref name="createDefaultValue"/>; without <paramref name="createIfMissing"/>
        /// a setting not stored is not made, and null comes back.
        /// </summary>
        public ClassSettingValue<T> Get(string key, bool createDefaultValue = true, bool createIfMissing = true)
        {
            lock (items)
            {
                ClassSettingValue<T> value;
                if (!items.TryGetValue(key, out value))
                {
                    value = createDefaultValue ? new ClassSettingValue<T>(Activator.CreateInstance<T>()) : new ClassSettingValue<T>(false);
                    if (!section.Load(value, name + "." + key) && !createIfMissing)
                    {
                        return null;
                    }
                    section.Add(value);
                    items.Add(key, value);
                }
                return value;
            }
        }
    }
}

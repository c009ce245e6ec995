using System;
using System.Globalization;

namespace EvneNo.Config
{
    /// <summary>What the sections and repositories do with a setting besides reading it.</summary>
    interface ISettingValueStore : ISettingValue
    {
        bool IsModified { get; }

        /// <summary>Whether a stored value was read.</summary>
        bool IsStored { get; }

        void Attach(SettingsSection parent, string name);

        /// <summary>Takes the stored text as the value.</summary>
        void Load(string value);

        void Saved();
    }

    /// <summary>
    /// A typed setting of a section. Its name is "Section.Property", given when the aggregate
    /// initializes; it converts to its value, so a setting reads as the value it holds.
    /// </summary>
    public class SettingValue<T> : ISettingValueStore
    {
        T value;

        public SettingValue() : this(default(T))
        {
        }

        public SettingValue(T defaultValue, bool encrypted = false)
        {
            DefaultValue = defaultValue;
            Encrypted = encrypted;
            value = Copy(defaultValue);
        }

        public string Name { get; private set; }

        public bool Encrypted { get; }

        public T DefaultValue { get; }

        public T Value
        {
            get { return value; }
            set
            {
                this.value = value;
                IsModified = true;
            }
        }

        public bool HasValue => value != null;

        public bool IsModified { get; private set; }

        bool ISettingValueStore.IsStored => stored;

        bool stored;

        public bool IsDefault
        {
            get
            {
                var objectValue = value as ISettingObjectValue;
                return objectValue != null ? objectValue.IsDefault : ToString(value) == ToString(DefaultValue);
            }
        }

        public ISettingValueParent Parent => section;

        SettingsSection section;

        /// <summary>Marks the value as changed, for a class value changed in place.</summary>
        public void SetModified() => IsModified = true;

        /// <summary>Goes back to the default value; with <paramref name="commit"/> stores it at once.</summary>
        public void Reset(bool commit = false)
        {
            Value = Copy(DefaultValue);
            if (commit)
            {
                section.Save(this);
            }
        }

        void ISettingValueStore.Attach(SettingsSection parent, string name)
        {
            section = parent;
            Name = name;
        }

        void ISettingValueStore.Load(string text)
        {
            value = FromString(text);
            this.stored = true;
            IsModified = false;
        }

        void ISettingValueStore.Saved() => IsModified = false;

        public override string ToString() => ToString(value);

        public static implicit operator T(SettingValue<T> setting) => setting == null ? default(T) : setting.Value;

        static T Copy(T source) => source == null || typeof(T).IsValueType || source is string ? source : FromString(ToString(source));

        /// <summary>Plain values as invariant text, byte arrays as Base64, other classes as data-contract XML.</summary>
        static string ToString(T source)
        {
            if (source == null)
            {
                return null;
            }
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (type == typeof(string) || type.IsEnum || type == typeof(Guid))
            {
                return source.ToString();
            }
            if (type == typeof(DateTime))
            {
                return ((DateTime)(object)source).ToString("o", CultureInfo.InvariantCulture);
            }
            if (type == typeof(TimeSpan))
            {
                return ((TimeSpan)(object)source).ToString("c", CultureInfo.InvariantCulture);
            }
            if (type.IsPrimitive || type == typeof(decimal))
            {
                return Convert.ToString(source, CultureInfo.InvariantCulture);
            }
            var bytes = source as byte[];
            return bytes != null ? Convert.ToBase64String(bytes) : source.GetStringFromObject();
        }

        static T FromString(string text)
        {
            if (text == null)
            {
                return default(T);
            }
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            object result;
            if (type == typeof(string))
                result = text;
            else if (type.IsEnum)
                result = Enum.Parse(type, text, true);
            else if (type == typeof(Guid))
                result = Guid.Parse(text);
            else if (type == typeof(DateTime))
                result = DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            else if (type == typeof(TimeSpan))
                result = TimeSpan.ParseExact(text, "c", CultureInfo.InvariantCulture);
            else if (type.IsPrimitive || type == typeof(decimal))
                result = Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            else if (type == typeof(byte[]))
                result = Convert.FromBase64String(text);
            else
                return text.GetObjectFromString<T>();
            return (T)result;
        }
    }

    /// <summary>A setting holding an object (a list, a dictionary, a data contract).</summary>
    public class ClassSettingValue<T> : SettingValue<T> where T : class
    {
        public ClassSettingValue(T defaultValue) : base(defaultValue)
        {
        }

        /// <summary>A setting with no default value (null).</summary>
        public ClassSettingValue(bool encrypted) : base(null, encrypted)
        {
        }

        protected ClassSettingValue(T defaultValue, bool encrypted) : base(defaultValue, encrypted)
        {
        }
    }

    /// <summary>An object setting stored encrypted, which starts as an empty object.</summary>
    public class EncryptableClassSettingValue<T> : ClassSettingValue<T> where T : class, new()
    {
        public EncryptableClassSettingValue() : base(new T(), true)
        {
        }
    }
}

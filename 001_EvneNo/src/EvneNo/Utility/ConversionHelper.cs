using System;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;

namespace EvneNo
{
    public static class ConversionHelper
    {
        /// <summary>Data-contract XML of the object; null for null.</summary>
        public static string GetStringFromObject(this object value)
        {
            if (value == null)
                return null;
            var serializer = new DataContractSerializer(value.GetType());
            var builder = new StringBuilder();
            using (var writer = XmlWriter.Create(builder, new XmlWriterSettings { Indent = true }))
                serializer.WriteObject(writer, value);
            return builder.ToString();
        }

        /// <summary>Reads an object written by GetStringFromObject; null or empty text gives the default.</summary>
        public static T GetObjectFromString<T>(this string value)
        {
            if (string.IsNullOrEmpty(value))
                return default(T);
            using (var reader = XmlReader.Create(new StringReader(value)))
                return (T)new DataContractSerializer(typeof(T)).ReadObject(reader);
        }

        /// <summary>Converts a value to T, enums included (from their name or number).</summary>
        public static T GetValueAsType<T>(this object value)
        {
            if (value == null || value is DBNull)
                return default(T);
            if (value is T)
                return (T)value;
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (type.IsEnum)
                return (T)(value is string ? Enum.Parse(type, (string)value, true) : Enum.ToObject(type, value));
            return (T)Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        public static byte[] HexStringToBytes(string value)
        {
            var bytes = new byte[value.Length / 2];
            for (var i = 0; i < bytes.Length; i++)
                bytes[i] = Convert.ToByte(value.Substring(i * 2, 2), 16);
            return bytes;
        }

        /// <summary>A UTC time from the database shown in local time when asked for.</summary>
        public static DateTime? UpdateTime(bool displayLocalTime, DateTime? value) =>
            displayLocalTime && value.HasValue ? DateTime.SpecifyKind(value.Value, DateTimeKind.Utc).ToLocalTime() : value;
    }
}

using System;
using System.Linq;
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

        /// <summary>The four bytes of an IPv4 address written as a.b.c.d; null for other text.</summary>
        public static byte[] ParseIPAddress(string value)
        {
            var parts = (value ?? string.Empty).Trim().Split('.');
            var bytes = new byte[4];
            if (parts.Length != 4)
                return null;
            for (var i = 0; i < 4; i++)
                if (!byte.TryParse(parts[i], NumberStyles.None, CultureInfo.InvariantCulture, out bytes[i]))
                    return null;
            return bytes;
        }

        /// <summary>The six bytes of a MAC address (pairs of hex digits, apart by '-' or ':', or none); null for other text.</summary>
        public static byte[] ParseMacAddress(string value)
        {
            var text = (value ?? string.Empty).Trim();
            var parts = text.Length == 12 ? Enumerable.Range(0, 6).Select(i => text.Substring(i * 2, 2)).ToArray() : text.Split('-', ':');
            var bytes = new byte[6];
            if (parts.Length != 6)
                return null;
            for (var i = 0; i < 6; i++)
                if (parts[i].Length != 2 || !byte.TryParse(parts[i], NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out bytes[i]))
                    return null;
            return bytes;
        }

        public static string IPAddressToString(byte[] address) => string.Join(".", address.Select(b => b.ToString(CultureInfo.InvariantCulture)));

        public static string MacAddressToString(byte[] address) => string.Join("-", address.Select(b => b.ToString("X2", CultureInfo.InvariantCulture)));

        /// <summary>The address's bytes as a number, the first byte highest.</summary>
        public static long IPAddressToLong(byte[] address) => address.Aggregate(0L, (n, b) => (n << 8) | b);

        /// <summary>A UTC time from the database shown in local time when asked for.</summary>
        public static DateTime? UpdateTime(bool displayLocalTime, DateTime? value) =>
            displayLocalTime && value.HasValue ? DateTime.SpecifyKind(value.Value, DateTimeKind.Utc).ToLocalTime() : value;
    }
}

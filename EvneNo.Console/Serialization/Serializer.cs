using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace EvneNo.Serialization
{
    /// <summary>XML serialization (XmlSerializer) of objects to and from text.</summary>
    public static class Serializer
    {
        public static string Serialize(object value)
        {
            using (var writer = new StringWriter())
            {
                new XmlSerializer(value.GetType()).Serialize(writer, value);
                return writer.ToString();
            }
        }

        /// <summary>The object of the XML; null or empty text reads as the default.</summary>
        public static T Deserialize<T>(string xml)
        {
            if (string.IsNullOrEmpty(xml))
                return default(T);
            using (var reader = XmlReader.Create(new StringReader(xml)))
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
        }
    }

    /// <summary>Data-contract XML of one type; null or empty text reads as the default.</summary>
    public class XmlDataContractSerializer<T>
    {
        public string Write(T value) => ConversionHelper.GetStringFromObject(value);

        public T Read(string xml) => ConversionHelper.GetObjectFromString<T>(xml);
    }
}

using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Console.Model
{
	public static class SerializeHelp
	{
		/// <summary>
		/// Writes obj as XML to path; indent makes it readable.
		/// </summary>
		public static void Serialize<T>(string path, T obj, bool indent)
		{
			using (var writer = XmlWriter.Create(path, new XmlWriterSettings { Indent = indent }))
				new XmlSerializer(typeof(T)).Serialize(writer, obj);
		}

		public static T Deserialize<T>(string path)
		{
			using (var stream = File.OpenRead(path))
				return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
		}
	}
}

using System.Xml;

namespace Console.Model.Xml
{
	public static class XmlDocHelp
	{
		public static XmlDocument GetDoc(string path)
		{
			var doc = new XmlDocument();
			doc.Load(path);
			return doc;
		}

		public static XmlDocument GetNewDoc()
		{
			var doc = new XmlDocument();
			doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
			return doc;
		}

		/// <summary>
		/// Adds an element to the document, as its root.
		/// </summary>
		public static XmlNode AddNewNode(XmlDocument doc, string name)
		{
			return doc.AppendChild(doc.CreateElement(name));
		}

		/// <summary>
		/// Adds an element holding text below parent.
		/// </summary>
		public static XmlNode AddNewNode(XmlDocument doc, string name, XmlNode parent, string text)
		{
			XmlNode node = parent.AppendChild(doc.CreateElement(name));
			node.InnerText = text ?? "";
			return node;
		}
	}
}

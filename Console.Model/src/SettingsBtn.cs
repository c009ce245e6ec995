/*
 * Serializes a button's name and link as a Btn element; both setters trim the value and keep null
 * as null.
 */
using System.Xml.Serialization;
namespace Console.Model
{
	[XmlRoot("Btn")]
	public class SettingsBtn
	{
		public SettingsBtn() { _name = null; _link = null; }
		public SettingsBtn(string name) { Name = name; }

		private string _name;
		[XmlElement("Name")]
		public string Name { get { return _name; } set { _name = XVH.Trim(value); } }

		private string _link;
		[XmlElement("Link")]
		public string Link { get { return _link; } set { _link = XVH.Trim(value); } }
	}
}

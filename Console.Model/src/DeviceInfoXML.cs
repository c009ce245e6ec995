using System;
using System.IO;
using System.Xml.Serialization;

namespace Console.Model {
	/// <summary>
	/// Model to represent device info and stored language options.
	/// </summary>
	public class DeviceInfoXML {
		#region Fields & Statics

		public const string FILENAME = "valberioDI.xml";

		private bool _modified;
		private string _sn;
		private string _lang;
		private string _v;
		private string _u;

		#endregion

		#region Public Properties

		/// <summary>
		/// Device serial number.
		/// </summary>
		[XmlElement("SN")]
		public string SerialNum {
			get { return _sn; }
			set {
				// Each setter raises _modified only when the trimmed value actually changes.
				// Re-setting an equal value leaves the flag as it is.
				string trimemd = XVH.Trim(value);
				if (_sn != trimemd) {
					_sn = trimemd;
					_modified = true;
				}
			}
		}

		/// <summary>
		/// Language option.
		/// </summary>
		[XmlElement("Lang")]
		public string Lang {
			get { return _lang; }
			set {
				string trimemd = XVH.Trim(value);
				if (_lang != trimemd) {
					_lang = trimemd;
					_modified = true;
				}
			}
		}
		/// <summary>
		/// Data Logger version number.
		/// </summary>
		[XmlElement("Ver")]
		public string DCVersion {
			get { return _v; }
			set {
				string trimemd = XVH.Trim(value);
				if (_v != trimemd) {
					_v = trimemd;
					_modified = true;
				}
			}
		}
		/// <summary>
		/// Is USB data syncronization enabled?
		/// </summary>
		[XmlElement("usb")]
		public string Usb {
			get { return _u; }
			set {
				string trimemd = XVH.Trim(value);
				if (_u != trimemd) {
					_u = trimemd;
					_modified = true;
				}
			}
		}

		#endregion

		/// <summary>
		/// Initialize a new object of <see cref="DeviceInfoXML"/>, importing its
		/// values from the XML file in the given directory.
		/// </summary>
		/// <param name="pathOnly">The directory name, probably "//storage/sdcard0//valberioDE//".</param>
		public static DeviceInfoXML LoadFromPath(string pathOnly) {
			// Any load failure, such as a missing file or malformed XML, returns null instead of
			// throwing. Callers must check for null.
			try {
				return SerializeHelp.Deserialize<DeviceInfoXML>(Path.Combine(pathOnly, FILENAME));
			}
			catch { return null; }
		}

		/// <summary>
		/// Initialize a new object of <see cref="DeviceInfoXML"/>, importing its
		/// values from the XML file referenced by the full path name.
		/// </summary>
		/// <param name="fullPath">The full path name of the XML data file.</param>
		public static DeviceInfoXML LoadFromFile(string fullPath) {
			// Returns null on any failure, the same as LoadFromPath.
			try {
				return SerializeHelp.Deserialize<DeviceInfoXML>(fullPath);

			}
			catch { return null; }
		}
	}
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using System.Linq;

namespace Console.Model {
	/// <summary>
	/// Model to represent XML structure for app info file.
	/// </summary>
	[XmlRoot("DCSuite")]
	public class DCSuiteXML {

		#region Const and Statics

		public static int DebugNum = 0; //Debug Time @AM8345 for Debug xml file send to constructor in order to set value of debug type in xml save to file for debug info.

		public const string FILENAME = "VALBERIO_App.xml";
		// as of v7.48, intended for translation into other languages
		public const string FILENAME_FACTORY = "VALBERIO_App_Factory.xml";

		#endregion

		#region Private Fields

		private List<AppInfo> _apps;
		private SuiteInfo _suiteInfo;
		private string _sn;
		#endregion

		#region Public Properties

		/// <summary>
		/// Serialized as &lt;AppInfo&gt;&lt;App&gt;...&lt;/App&gt;&lt;/AppInfo&gt;.
		/// </summary>
		[XmlArray("AppInfo"), XmlArrayItem("App")]
		public List<AppInfo> Apps {
			get {
				if (_apps == null) _apps = new List<AppInfo>();
				return _apps;
			}
			set { _apps = value; }
		}

		public SuiteInfo SuiteInfo {
			get {
				if (_suiteInfo == null)
					_suiteInfo = new SuiteInfo();
				return _suiteInfo;
			}
			set { _suiteInfo = value; }
		}

		/// <summary>
		/// This is the legacy serial num property still needed for backward compatibility in valberioDI.xml file.
		/// </summary>
		/// <remarks>Hopefully not maintained in later revisions.</remarks>
		[XmlElement("SN")]
		public string SerialNum_Obsolete {
			get { return _sn; }
			// The legacy SN is trimmed the same way as DeviceInfoXML.SerialNum.
			set { _sn = XVH.Trim(value); }
		}
		#endregion
		public const string DC_UPLINK = "DC_UPLINK";

		#region Static Methods
		/// <summary>
		/// Create a DCSuiteXML object from Config file located in a directory.
		/// </summary>
		/// <param name="dir">Path to directory containing Config file.</param>
		/// <returns>The deserialized DCSuiteXML object.</returns>
		public static DCSuiteXML LoadFromPath(string dir) {
			// The suite file always has the fixed name FILENAME inside the given directory.
			return LoadFromFile(Path.Combine(dir, FILENAME));
		}
		/// <summary>
		/// Create a DCSuiteXML object from a <see cref= "XmlSerializer"/> file.
		/// </summary>
		/// <param name="filename">The serialized XML file.</param>
		/// <returns>A deserialized DCSuiteXML object.</returns>
		public static DCSuiteXML LoadFromFile(string filename) {
			DCSuiteXML dcXml;

			dcXml = SerializeHelp.Deserialize<DCSuiteXML>(filename);
			// Loading normalizes the apps: duplicate names are dropped and orders renumbered
			// before the caller sees the list.
			dcXml.SortApps();
			return dcXml;
		}

		#endregion

		/// <summary>
		/// Create a deep copy of an DCSuiteXML object.
		/// </summary>
		/// <returns>A new DCSuiteXML object.</returns>
		public DCSuiteXML DeepClone() {
			DCSuiteXML newDCx = new DCSuiteXML();

			List<AppInfo> appList = newDCx.Apps;
			foreach (AppInfo app in this.Apps) {
				// Each app is copied rather than shared, so edits to the clone do not reach this
				// object.
				appList.Add(app.DeepCopy());
			}

			newDCx.SuiteInfo = this.SuiteInfo.DeepCopy();
			newDCx.SerialNum_Obsolete = this.SerialNum_Obsolete;

			return newDCx;
		}

		public void SaveToPath(string pathOnly) {
			this.SaveToPath(pathOnly, false);
		}
		/// <summary>
		/// Serialize a DCSuiteXML object using <see cref= "SerializeHelp"/>.
		/// </summary>
		/// <param name="pathOnly">The directory to save the file to.</param>
		public void SaveToPath(string pathOnly, bool overwrite) {
			DebugNum = 20;



			string fullPath = Path.Combine(pathOnly, FILENAME);
			DebugNum = 21;
			if (overwrite) {

				// File.Delete does nothing if the file is missing, so overwriting a file that does
				// not exist is harmless.
				File.Delete(fullPath);
			}
			SerializeHelp.Serialize<DCSuiteXML>(fullPath, this, true);
		}

		/// <summary>
		/// Ensures each App is being called by correct name, and has a unique order value.
		/// </summary>
		public string SortApps() {
			string lastName = null;

			List<AppInfo> apps = this.Apps;
			// Finds names that occur more than once. Every app with such a name is removed, not
			// just the extra copies.
			var isAnyAppWithDuplicatedName = from x in apps
											 group x by x.AppName into grouped
											 where grouped.Count() > 1
											 select grouped.Key;

			foreach (var appName in isAnyAppWithDuplicatedName) {
				int foundAppIndex = apps.FindIndex(delegate (AppInfo f) {
					return f.AppName == appName;
				});

				if (foundAppIndex > -1) {
					apps.RemoveAll(x => x.AppName == appName);
				}
			}

			// OrderBy is a stable sort, so apps with equal AppOrder keep their list order.
			apps = apps.OrderBy(o => o.AppOrder).ToList();

			for (int i = 0; i < apps.Count; i++) {
				// Renumbers to 1..n. The byte cast wraps after 255 apps.
				apps[i].AppOrder = (byte)(i + 1);
			}

			Apps = apps;
			// lastName is never assigned, so this always returns null.
			return lastName;
		}

		#region FS01

		public static bool IsReservedName(string appName) {
			return appName == DC_UPLINK;
		}
		#endregion
	}
}

using System;
using System.IO;

namespace Console.Model
{
	//@AM8310
	/// <summary>
	/// Data Model for Data Collection files.
	/// Supporting hierard derived device identity file names.
	/// </summary>
	public class NetDCDataFile
	{
		public string FileName
		{
			get
			{
				return this.m_fileName;
			}
			set
			{
				// Null or empty input is ignored and the previous name is kept.
				if (string.IsNullOrEmpty(value))
				{
					return;
				}
				//Host a.k.a. App config gets friendly name specified by device owner
				string[] array = value.Split(new char[]
				{
					'.'
				});
				// Only names of the form friendly.app.db are accepted, with the extension compared
				// case-insensitively. "Site1.Inventory.DB" sets the default friendly name "Site1"
				// and the app "Inventory". Any other shape is silently ignored.
				if (array.Length == 3 && array[2].ToLower() == DbSafe.DB_EXT)
				{
					this.m_defaultFriendlyName = array[0];
					this.m_associatedApp = array[1];
					this.m_fileName = value;
				}
			}
		}

		public string FriendlyName
		{
			get
			{
				if (string.IsNullOrEmpty(this.m_friendlyName))
				{
					return this.m_defaultFriendlyName;
				}
				return this.m_friendlyName;
			}
			set
			{
				//Host set friendly name generated using app config instruction to inject owner/device id
				string[] array = value.Split(new char[]
				{
					'.'
				});
				// A value like "*.X" replaces the '*' with the default friendly name taken from
				// FileName, so FileName must be set first. "*.X" with default "Site1" gives
				// "Site1.X". The predefined flag is left as it was.
				if (array.Length == 2 && array[0] == "*")
				{
					this.m_friendlyName = value.Replace("*", this.m_defaultFriendlyName);
				}
				else
				{
					// Any other non-empty value marks the name as predefined. An empty value
					// clears the flag, and the getter then falls back to the default.
					this.m_hasPredefinedFileName = !string.IsNullOrEmpty(value);
					this.m_friendlyName = value;
				}
			}
		}

		public string FullPathAndFileName
		{
			get
			{
				// Path.Combine throws if FileName is still null, which happens when no valid name
				// was ever set.
				return System.IO.Path.Combine(this.Path, this.FileName);
			}
		}

		public string Path
		{
			get
			{
				return this._path;
			}
			set
			{
				this._path = value;
			}
		}
		public string DefaultFriendlyName
		{
			get
			{
				return this.m_defaultFriendlyName;
			}
		}
		//HasPredefinedFileName indicates whether file name is set in configuration to another file name
		public bool HasPredefinedFileName
		{
			get
			{
				return this.m_hasPredefinedFileName;
			}
		}

		public string AssociatedApp
		{
			get
			{
				return this.m_associatedApp;
			}
		}

		private string m_friendlyName = "";
		private string _path = "";
		private string m_defaultFriendlyName = "";

		private string m_fileName;

		private bool m_hasPredefinedFileName;

		private string m_associatedApp;

		public NetDCDataFile()
		{
		}
		/// <summary>
		/// The app whose data the file holds, and its capture fields in column order.
		/// </summary>
		public AppInfo App { get; set; }
		public FieldInfo[] SortedCaptureFields { get; set; }
		public bool NoDataRows { get; set; }

		public bool Valid()
		{
			// Valid only after FileName has accepted a friendly.app.db name.
			return !string.IsNullOrEmpty(FileName);
		}
	}
}

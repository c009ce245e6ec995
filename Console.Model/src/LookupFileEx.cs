using System;
using System.Xml.Serialization;

namespace Console.Model
{
	/// <summary>
	/// A lookup file linked to an app: the source file it was imported from (OrigFileName), the
	/// SQLite file that holds it in the suite (RealFileName), the source that later updates come
	/// from (UpdatePath, UpdateFileName) and the import settings.
	/// </summary>
	[XmlRoot("Lookup")]
	public class LookupFileEx
	{
		private const char COL_SEPARATOR = '|';

		public LookupFileEx() { }
		public LookupFileEx(AppInfo parent) { Parent = parent; }

		[XmlIgnore]
		public AppInfo Parent { get; set; }

		[XmlElement("RealFileName")]
		public string RealFileName { get; set; }
		[XmlElement("OrigFileName")]
		public string OrigFileName { get; set; }
		[XmlElement("OrigDate")]
		public string OrigDate { get; set; }
		[XmlElement("UpdateFileName")]
		public string UpdateFileName { get; set; }
		[XmlElement("UpdatePath")]
		public string UpdatePath { get; set; }
		[XmlElement("UpdateDate")]
		public string UpdateDate { get; set; }
		[XmlElement("Type")]
		public LookupType Type { get; set; }
		[XmlElement("Delimiter")]
		public string Delimiter { get; set; } = ",";
		[XmlElement("Flags")]
		public LookupFlags Flags { get; set; }
		[XmlElement("Columns")]
		public string Columns { get; set; }

		public bool FlagsExist(LookupFlags flags)
		{
			return (Flags & flags) == flags;
		}

		/// <summary>
		/// Null until columns are set; callers read null as "no columns yet".
		/// </summary>
		public string[] GetColumnsAsArray()
		{
			return string.IsNullOrEmpty(Columns) ? null : Columns.Split(COL_SEPARATOR);
		}

		/// <summary>
		/// False, with the columns unchanged, for an empty list.
		/// </summary>
		public bool SetColumnsFromArray(System.Collections.Generic.IEnumerable<string> cols)
		{
			string joined = cols == null ? "" : string.Join(COL_SEPARATOR.ToString(), cols);
			if (joined.Length == 0)
				return false;
			Columns = joined;
			return true;
		}

		/// <summary>
		/// Names the SQLite file after the app that owns it.
		/// </summary>
		public void ResolveRealFileName(string appName)
		{
			RealFileName = DbSafe.GetSafeFileString(appName) + "_Lookup" + DbSafe.DB_EXT_DOT;
		}

		public LookupFileEx DeepCopy(AppInfo parent)
		{
			var copy = (LookupFileEx)MemberwiseClone();
			copy.Parent = parent;
			return copy;
		}

		public bool Same(LookupFileEx f)
		{
			if (ReferenceEquals(f, this)) return true;
			if (f == null) return false;
			return f.RealFileName == RealFileName && f.OrigFileName == OrigFileName && f.OrigDate == OrigDate
				&& f.UpdateFileName == UpdateFileName && f.UpdatePath == UpdatePath && f.UpdateDate == UpdateDate
				&& f.Type == Type && f.Delimiter == Delimiter && f.Flags == Flags && f.Columns == Columns;
		}

		/// <summary>
		/// Throws ApplicationException when the file cannot be used by the app.
		/// </summary>
		public void Validate(AppInfo app)
		{
			string err = null;
			if (string.IsNullOrEmpty(RealFileName) || DbSafe.HasIllegalChar(RealFileName))
				err = "has a lookup file with an invalid name.";
			else if (GetColumnsAsArray() == null)
				err = "has a lookup file with no columns.";
			else if (Type == LookupType.CSV && string.IsNullOrEmpty(Delimiter))
				err = "has a lookup file with no delimiter.";
			if (err != null)
				throw new ApplicationException("App '" + app.FriendlyName + "' " + err);
			Parent = app;
		}
	}
}

/*
 * Reads a folder's index file, which lists data files by name, row count and modification time,
 * and looks up entries by name. LoadFromPath returns null on any failure, including a missing or
 * malformed file, so callers must check for null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Console.Model
{
	[XmlRoot("dfi")]
	public class DataFileXML
	{
		public const string FILENAME = "valberioDF.xml";

		private List<DataFile> _files;

		[XmlArray("dfs")]
		[XmlArrayItem("df")]
		public List<DataFile> Files
		{
			get { return _files ?? (_files = new List<DataFile>()); }
			set { _files = value; }
		}

		public static DataFileXML LoadFromPath(string pathOnly)
		{
			try
			{
				return SerializeHelp.Deserialize<DataFileXML>(Path.Combine(pathOnly, FILENAME));

			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Returns the first entry whose name matches through EqualsIgnoreCase, or null when none
		/// does.
		/// </summary>
		public DataFile getFile(string filename)
		{
			foreach (DataFile dfx in Files)
			{
				if (dfx.Filename.EqualsIgnoreCase(filename))
					return dfx;
			}

			return null;
		}
	}

	[XmlRoot("df")]
	public class DataFile
	{
		[XmlElement("f")]
		public string Filename { get; set; }
		[XmlElement("r")]
		public int Rows { get; set; }
		[XmlElement("m")]
		public DateTime ModifiedDate { get; set; }

		/// <summary>
		/// Equal when name, row count and modification time all match; the name comparison here is
		/// case-sensitive, unlike in getFile.
		/// </summary>
		public override bool Equals(object obj)
		{
			DataFile copy = obj as DataFile;
			if (copy == null)
			{
				return false;
			}
			return copy.Filename == this.Filename
					&& copy.Rows == this.Rows
					&& copy.ModifiedDate == this.ModifiedDate;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}
}

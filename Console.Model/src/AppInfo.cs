/*
 * Holds one app's definition as an XML-serializable model: its names, type, driver, colors,
 * data-file settings, flags, field list and lookup file. Most setters trim their input and raise
 * Modified only when the stored value actually changes. The *_Str properties are the XML-facing
 * twins: they convert to and from strings through XVH, and several of them write the backing field
 * directly, so loading raises no event. Field items read in the flat, unwrapped form are collected
 * in a side list and merged into Fields7 the next time it is read. Validate is the load-time
 * check: it fills in defaults, throws ApplicationException prefixed with the app's friendly name
 * on bad data, and renumbers display order; Same and DeepCopy compare and clone the backing
 * fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Xml.Serialization;
using System.Linq;
using System.Text;

namespace Console.Model
{
	/// <summary>
	/// Serialized with root element App; members marked XmlIgnore reach the XML only through their
	/// string twins.
	/// </summary>
	[XmlRoot("App")]
	public class AppInfo
	{
		[XmlIgnore]
		public const int MAX_FIELD_COUNT = 50;

		//-------------------------------------------------
		// PROPERTIES
		//-------------------------------------------------

		#region Properties

		#region Name

		public static Color DefaultRGBMain
		{
			// Returned whenever _rgbMain is Color.Empty, so an unset main color always reads as
			// this value.
			get { return Color.FromArgb(0, 64, 128); }
		}

		/// <summary>
		/// Set in only two ways: from FriendlyName, where it is sanitized, or from XML through
		/// AppName_Str, where it is only trimmed. Validate rejects it if it still holds an illegal
		/// file character.
		/// </summary>
		private string _appName = "";

		[XmlIgnore]
		public string AppName
		{
			get { return _appName; }
			private set
			{
				// A nonzero result means the name holds a character not allowed in file names, so
				// the whole string is swapped for DbSafe's safe version before the change check.
				if (DbSafe.GetIllegalFileChar(value) != 0)
				{
					value = DbSafe.GetSafeFileString(value);
				}
				if (_appName != value)
				{
					_appName = value;
					OnModified(EventArgs.Empty);
				}
			}
		}

		private string _frndName = "";

		[XmlElement("AppName")] //  @DC2-2012 EXPORT
		public string AppName_Str
		{
			get { return _appName; }
			// Loading trims the value but neither sanitizes it nor raises Modified; illegal
			// characters are caught later by Validate.
			set { _appName = XVH.Trim(value); }
		}

		[XmlIgnore]
		public string FriendlyName
		{
			get { return _frndName; }
			set
			{
				// Trimmed first so both names are stored without surrounding whitespace. AppName
				// is re-derived even when the friendly name is unchanged, which brings it back in
				// step after XML set the two separately.
				value = XVH.Trim(value);
				if (_frndName != value)
				{
					_frndName = value;
					OnModified(EventArgs.Empty);
				}
				AppName = value; // AppName is resolved from this FriendlyName. Friendly Name is completely free form. AppName is attached to a device for use. 
			}
		}

		[XmlElement("FriendlyName")] //  @DC2-2012 EXPORT
		public string FriendlyName_Str
		{
			get { return _frndName; }
			set {	_frndName = XVH.Trim(value); }
		}
		#endregion

		#region Type

		private AppType _appType = AppType.UserMade;

		[XmlIgnore]
		public AppType AppType
		{
			// A stored NotUsed reads as Standard, so the Can* checks treat it as Standard.
			// Validate replaces NotUsed with UserMade, and after that this getter returns
			// UserMade.
			get { return _appType == AppType.NotUsed ? AppType.Standard : _appType; }
			set { _appType = value; }
		}



		[XmlElement("AppType")] //  @DC2-2012 EXPORT
		public string AppType_Str
		{
			// Writes the raw stored byte, so NotUsed survives a save and load. The setter parses
			// an int and narrows it to byte before the enum cast.
			get { return ((byte)_appType).ToString(); }
			set { _appType = (AppType)(byte)XVH.StrToInt(value); }
		}

		private AppFlags _flags = AppFlags.None;

		[XmlIgnore]
		public AppFlags Flags
		{
			get { return _flags; }
			// Unlike most setters here, changing flags raises no Modified event; Set and Flags_Str
			// do not raise one either.
			set { _flags = value; }
		}
		#endregion

		#region Driver
		private string _driver = "";

		[XmlElement("Driver")] //  @DC2-2012 EXPORT
		public string Driver
		{
			get { return _driver; }
			set
			{
				value = XVH.Trim(value);
				if (_driver != value)
				{
					_driver = value;
					OnModified(EventArgs.Empty);
				}
			}
		}
		#endregion

		#region Colors
		private Color _rgbMain = Color.Empty, _rgbSecond = Color.Empty, _rgbSelect = Color.Empty;

		[XmlIgnore]
		public Color RGBMain
		{
			get { return _rgbMain.IsEmpty ? DefaultRGBMain : _rgbMain; }
			set
			{
				if (_rgbMain != value)
				{
					_rgbMain = value;
					OnModified(EventArgs.Empty);
				}
			}
		}

		[XmlElement("RGBMain")] //  @DC2-2012 EXPORT
		public string RGBMain_Str
		{
			// Writes the effective color, so an unset main color is saved as DefaultRGBMain; text
			// that cannot be parsed falls back to that default as well.
			get { return XVH.ColorToStr(RGBMain); }
			set { RGBMain = XVH.StrToColor(value, DefaultRGBMain); }
		}

		[XmlIgnore]
		public Color RGBSecond
		{
			get
			{
				// The first read copies the current main color into the unset field without
				// raising Modified. From then on this color stays fixed even if RGBMain changes,
				// and Same compares the now non-empty field.
				if (_rgbSecond.IsEmpty)
					_rgbSecond = RGBMain;
				return _rgbSecond;
			}
			set
			{
				if (_rgbSecond != value)
				{
					_rgbSecond = value;
					OnModified(EventArgs.Empty);
				}
			}
		}

		[XmlElement("RGBSecond")] //  @DC2-2012 EXPORT
		public string RGBSecond_Str
		{
			get { return XVH.ColorToStr(RGBSecond); }
			// The fallback is RGBMain as it stands at that moment, so during loading it depends on
			// the RGBMain element having been read already.
			set { RGBSecond = XVH.StrToColor(value, RGBMain); }
		}

		static public Color DefaultRGBSelect
		{
			get { return Color.FromArgb(100, 100, 100); }
		}

		[XmlIgnore]
		public Color RGBSelect
		{
			get { return _rgbSelect.IsEmpty ? DefaultRGBSelect : _rgbSelect; }
			set
			{
				if (_rgbSelect != value)
				{
					_rgbSelect = value;
					OnModified(EventArgs.Empty);
				}
			}
		}

		[XmlElement("RGBSelect")] //  @DC2-2012 EXPORT
		public string RGBSelect_Str
		{
			get { return XVH.ColorToStr(RGBSelect); }
			set { RGBSelect = XVH.StrToColor(value, DefaultRGBSelect); }
		}
		#endregion

		#region misc
		/// <summary>
		/// Zero is treated as unset; Validate turns it into Byte.MaxValue.
		/// </summary>
		private byte _appOrder;

		[XmlElement("AppOrder")] //  @DC2-2012 EXPORT
		public byte AppOrder
		{
			get { return _appOrder; }
			set { _appOrder = value; }
		}

		#region Flags
		public bool Has(AppFlags flags)
		{
			// True only when every bit of flags is set, so Has(AppFlags.None) is always true.
			// Example: if _flags holds bits 1|4, asking for 1 gives true and asking for 1|2 gives
			// false.
			return (flags & _flags) == flags;
		}

		public void Set(AppFlags flags, bool set)
		{
			// Setting ORs the bits in; clearing ANDs with their complement, so all other bits keep
			// their values.
			if (set)
				_flags |= flags;
			else
				_flags = (AppFlags)((int)_flags & ~(int)flags);
		}

		[XmlElement("f")]
		public string Flags_Str
		{
			get { return ((int)_flags).ToString(); }
			set { _flags = (AppFlags)XVH.StrToInt(value); }
		}
		#endregion

		#region File Saving

		private string _savePath = "", _dataFileName = "";

		[XmlElement("SavePath")] //  @DC2-2012 EXPORT
		public string SavePath
		{
			get { return _savePath; }
			set
			{
				value = XVH.Trim(value);
				if (_savePath != value)
				{
					_savePath = value;
					OnModified(EventArgs.Empty);
				}
			}
		}

		[XmlElement("DataFileName")] //  @DC2-2012 EXPORT
		public string DataFileName
		{
			get { return _dataFileName; }
			set
			{
				value = XVH.Trim(value);
				if (_dataFileName != value)
				{
					_dataFileName = value;
					OnModified(EventArgs.Empty);
				}
			}
		}

		private DataFileType _fileType = DataFileType.TextDB;
		[XmlIgnore]
		public DataFileType FileType
		{
			get { return _fileType; }
			set
			{
				if (_fileType != value)
				{
					_fileType = value;
					OnModified(EventArgs.Empty);
				}
			}
		}

		[XmlElement("FileType")] //  @DC2-2012 EXPORT
		public string FileType_Str
		{
			get { return ((int)_fileType).ToString(); }
			set { _fileType = (DataFileType)XVH.StrToInt(value); }
		}

		public bool NoDataFileName
		{
			// True for a null or empty name or for one starting with '*'; any of these counts as
			// having no data file name.
			get { return String.IsNullOrEmpty(DataFileName) || DataFileName[0] == '*'; }
		}

		private bool _dataAppend = false;
		[XmlIgnore]
		public bool DataAppend
		{
			get { return _dataAppend; }
			set
			{
				if (_dataAppend != value)
				{
					_dataAppend = value;
					OnModified(EventArgs.Empty);
				}
			}
		}

		[XmlElement("DataAppend")] //  @DC2-2012 EXPORT
		public string DataAppend_Str
		{
			get { return XVH.BoolToStr(DataAppend); }
			set { DataAppend = XVH.StrToBool(value); }
		}

		private bool _colRemove = false;
		[XmlIgnore]
		public bool ColRemove
		{
			get { return _colRemove; }
			set
			{
				if (_colRemove != value)
				{
					_colRemove = value;
					OnModified(EventArgs.Empty);
				}
			}
		}

		[XmlElement("ColRemove")] //  @DC2-2012 EXPORT
		public string ColRemove_Str
		{
			get { return XVH.BoolToStr(ColRemove); }
			set { ColRemove = XVH.StrToBool(value); }
		}

		private bool _lockDataFile = false;
		[XmlIgnore]
		public bool LockDataFile
		{
			get { return _lockDataFile; }
			set
			{
				if (_lockDataFile != value)
				{
					_lockDataFile = value;
					OnModified(EventArgs.Empty);
				}
			}
		}

		[XmlElement("LockDataFile")] //  @DC2-2012 EXPORT
		public string LockDataFile_Str
		{
			get { return XVH.BoolToStr(_lockDataFile); }
			// Writes the field directly, so loading raises no Modified, whereas the other boolean
			// twins here go through their properties.
			set { _lockDataFile = XVH.StrToBool(value); }
		}
		#endregion

		#region FieldInfo
		private bool _colModified = false;
		[XmlIgnore]
		public bool ColModified
		{
			get { return _colModified; }
			set
			{
				if (_colModified != value)
				{
					_colModified = value;
					OnModified(EventArgs.Empty);
				}
			}
		}

		[XmlElement("ColModified")] //  @DC2-2012 EXPORT
		public string ColModified_Str
		{
			get { return XVH.BoolToStr(ColModified); }
			set { ColModified = XVH.StrToBool(value); }
		}

		private bool _useRGBSecond = false;
		[XmlIgnore]
		public bool UseRGBSecond
		{
			get { return _useRGBSecond; }
			set
			{
				if (_useRGBSecond != value)
				{
					_useRGBSecond = value;
					OnModified(EventArgs.Empty);
				}
			}
		}

		[XmlElement("UseRGBSecond")] //  @DC2-2012 EXPORT
		public string UseRGBSecond_Str
		{
			get { return XVH.BoolToStr(UseRGBSecond); }
			set { UseRGBSecond = XVH.StrToBool(value); }
		}
		#endregion
		#endregion

		#region FieldInfos

		/// <summary>
		/// Backing list for the wrapped Fields/Field form. Read it through Fields7 so that pending
		/// items from Fields_Obsolete are merged in first.
		/// </summary>
		private List<FieldInfo> _fields_dontUse;
		[XmlArray("Fields")]
		[XmlArrayItem("Field")]
		public List<FieldInfo> Fields7
		{
			get
			{
				if (_fields_dontUse == null)
				{
					_fields_dontUse = new List<FieldInfo>();
				}
				// Set whenever Fields_Obsolete has been read. Its items are appended after any
				// wrapped ones, and the side list is then cleared so each item is merged only
				// once.
				if (_fieldsInvalid)
				{
					if (_fields2_dontUse != null && _fields2_dontUse.Count > 0)
					{
						foreach (FieldInfo fi in _fields2_dontUse)
						{
							_fields_dontUse.Add(fi);
						}
						_fields2_dontUse.Clear();
					}
					_fieldsInvalid = false;
				}
				return _fields_dontUse;
			}
			set { _fields_dontUse = value; }
		}

		private bool _fieldsInvalid = false;
		private List<FieldInfo> _fields2_dontUse;

		[XmlElement("Field")]
		public List<FieldInfo> Fields_Obsolete
		{
			get
			{
				if (_fields2_dontUse == null)
				{
					_fields2_dontUse = new List<FieldInfo>();
				}
				// There is no setter, so XmlSerializer adds deserialized items straight into the
				// list returned here. Every read marks the list for merging, including reads made
				// while saving, when it is empty.
				_fieldsInvalid = true;
				return _fields2_dontUse;
			}
		}
		#endregion

		#region LookupFiles

		private List<LookupFileEx> _luFiles;

		[XmlElement("Lookup")] //  @DC2-2012 EXPORT
		public List<LookupFileEx> LookupFiles
		{
			get { return _luFiles ?? (_luFiles = new List<LookupFileEx>()); }
			set { _luFiles = value; }
		}
		#endregion

		#region Capabilities

		public bool HasValidCaptureFields
		{
			// True if at least one field has a CaptureName that is not null, empty or whitespace.
			get { return this.Fields7.Where(x => !XVH.IsNullOrWhiteSpace(x.CaptureName)).Count() > 0; }
		}

		public bool CanUseStandardFields
		{
			get
			{ //@DC2-2012 EXPORT
				// Each of the three Can* checks returns true only for Standard. Because the
				// AppType getter maps NotUsed to Standard, a stored NotUsed also qualifies.
				switch (this.AppType)
				{
					case AppType.Standard:
						return true;
					default:
						return false;
				}
			}
		}

		public bool CanUseCapture
		{
			get
			{ //@DC2-2012 EXPORT
				switch (this.AppType)
				{
					case AppType.Standard:
						return true;
					default:
						return false;
				}
			}
		}

		public bool CanUseLookup
		{
			get
			{ //@DC2-2012 EXPORT
				switch (this.AppType)
				{
					case AppType.Standard:
						return true;
					default:
						return false;
				}
			}
		}
		#endregion
		#endregion

		//-------------------------------------------------
		// 'EVENTS'
		//-------------------------------------------------
		#region Events
		[XmlIgnore]
		public EventHandler Modified { get; set; }
		/// <summary>
		/// Modified is a plain delegate property, not an event. Notifications are dropped while
		/// ResolveCaptureFieldOrder runs with ignoreModified set.
		/// </summary>
		protected void OnModified(EventArgs e)
		{
			if (_ignoreModified)
				return;

			if (Modified != null)
				Modified(this, e);
		}
		#endregion

		//-------------------------------------------------
		// METHODS
		//-------------------------------------------------

		#region Methods

		public FieldInfo[] GetSortedCaptureFields()
		{
			if (Fields7 == null) return null;
			// Drops fields whose CaptureName equals the empty string and orders the rest by
			// CaptureOrder; OrderBy is stable, so ties keep their list order.
			return Fields7.Where(x => x.CaptureName != "").OrderBy(x => x.CaptureOrder).ToArray();
		}

		public bool isDCUplink()
		{
			bool rslt = false;

			// Exact, case-sensitive match on the stored AppName.
			if (_appName == "DC_UPLINK")
				rslt = true;

			return rslt;

		} /*isDCUplink*/


		public void AddField(FieldInfo f)
		{
			Fields7.Add(f);
			AssignFieldIDs();
		}

		public void AssignFieldIDs()
		{
		}

		private bool _ignoreModified = false;
		/// <summary>
		/// Renumbers capture order without reordering Fields7. Fields are visited by a stable sort
		/// on their current CaptureOrder; named ones get 1, 2, 3 and so on, and unnamed ones get 0.
		/// Example: unnamed(0), A(5), B(2) are visited as unnamed, B, A, giving unnamed 0, B 1, A
		/// 2.
		/// </summary>
		public void ResolveCaptureFieldOrder(bool ignoreModified)
		{
			var lst = Fields7;
			if (lst.Count == 0) return; // not serious so just return.
			try
			{
				if (ignoreModified)
				{
					_ignoreModified = true;
				}
				lst = lst.OrderBy(x => x.CaptureOrder).ToList();

				byte num = 1;
				foreach (FieldInfo fi in lst)
				{
					if (String.IsNullOrEmpty(fi.CaptureName))
						fi.CaptureOrder = 0;
					else
						fi.CaptureOrder = num++;
				}
			}
			finally
			{
				// Runs in finally so notifications come back even if a setter throws; when
				// ignoreModified is false, the flag is never touched.
				if (ignoreModified)
				{
					_ignoreModified = false;
				}
			}
		}

		public void AddLookupFile(LookupFileEx file)
		{
			// Clearing first keeps at most one lookup file, in line with the single-file limit in
			// Validate.
			LookupFiles.Clear();
			LookupFiles.Add(file);
			OnModified(EventArgs.Empty);
		}

		public void RemoveAllLookupFiles()
		{
			// Raises no Modified event, unlike AddLookupFile.
			LookupFiles.Clear();
		}

		/// <summary>
		/// Returns the first field whose DefaultValType is LookupMatch, or null if none is. As a
		/// side effect, every later LookupMatch field is reset to None with an empty DefaultValue,
		/// so at most one match field remains.
		/// </summary>
		public FieldInfo GetMatchField()
		{
			List<FieldInfo> f = Fields7;
			FieldInfo winner = null;
			FieldInfo field = null;

			for (int i = 0; i < f.Count; i++)
			{
				field = f[i];

				if (winner == null)
				{
					/**
				     * Use the first match field. Stop looking for another match
				     */
					if (field.DefaultValType == DefaultValType.LookupMatch)
						winner = field;
				}
				else
				{
					if (field.DefaultValType == DefaultValType.LookupMatch)
					{
						field.DefaultValType = DefaultValType.None;
						field.DefaultValue = "";
					}
				}
			}

			return winner;
		}

		/// <summary>
		/// Copies every backing value that Same compares, only the first lookup file, and a
		/// DeepCopy of each field. Params and the Modified handler are not carried over, so the
		/// copy starts with an empty Params string and no listener.
		/// </summary>
		public AppInfo DeepCopy()
		{
			AppInfo ai = new AppInfo();

			ai._appName = _appName;
			ai._appOrder = _appOrder;
			ai._appType = _appType;
			ai._colModified = _colModified;
			ai._colRemove = _colRemove;
			ai._dataAppend = _dataAppend;
			ai._dataFileName = _dataFileName;
			ai._driver = _driver;
			ai._fileType = _fileType;
			ai._flags = _flags;
			ai._frndName = _frndName;
			ai._lockDataFile = _lockDataFile;
			ai._rgbMain = _rgbMain;
			ai._rgbSecond = _rgbSecond;
			ai._rgbSelect = _rgbSelect;
			ai._savePath = _savePath;
			ai._useRGBSecond = _useRGBSecond;

			if (_luFiles != null)
			{
				List<LookupFileEx> fl = new List<LookupFileEx>();

				foreach (LookupFileEx f in this._luFiles)
				{
					LookupFileEx copy = f.DeepCopy(this);
					fl.Add(copy);
					break; // only supporting one now
				}
				ai._luFiles = fl;
			}

			// Read through Fields7 so that pending flat Field items are merged before copying.
			var li = Fields7;
			List<FieldInfo> flist = new List<FieldInfo>();

			foreach (FieldInfo fi in li)
			{
				FieldInfo fieldInfo = fi.DeepCopy(this);
				flist.Add(fieldInfo);
			}
			ai._fields_dontUse = flist;

			return ai;
		}

		/// <summary>
		/// Compares backing fields rather than effective values, so an unset color differs from one
		/// set explicitly to its default. It then renumbers capture order and display order on both
		/// apps, which changes both objects, and matches fields and lookup files pairwise by
		/// position. Params are not compared here; ParamsEqual covers them.
		/// </summary>
		public bool Same(AppInfo a)
		{
			if (a == this) return true;
			if (a == null) return false;

			if (a._appName != _appName
				|| a._appOrder != _appOrder
				|| a._appType != _appType
				|| a._flags != _flags
				|| a._colModified != _colModified
				|| a._colRemove != _colRemove
				|| a._dataAppend != _dataAppend
				|| a._dataFileName != _dataFileName
				|| a._driver != _driver
				|| a._fileType != _fileType
				|| a._frndName != _frndName
				|| a._lockDataFile != _lockDataFile
				|| a._rgbMain != _rgbMain
				|| a._rgbSecond != _rgbSecond
				|| a._rgbSelect != _rgbSelect
				|| a._savePath != _savePath
				|| a._useRGBSecond != _useRGBSecond
				)
			{
				return false;
			}

			a.ResolveCaptureFieldOrder(true);
			ResolveCaptureFieldOrder(true);
			// Sorting both apps into display order first makes the index-by-index comparison below
			// independent of the original list order.
			a.SortFieldsByDisplayOrder();
			SortFieldsByDisplayOrder();

			if (a.Fields7.Count != Fields7.Count) return false;
			for (int i = 0; i < Fields7.Count; i++)
			{
				if (!a.Fields7[i].Same(Fields7[i])) return false;
			}

			if (a.LookupFiles.Count != LookupFiles.Count) return false;
			for (int i = 0; i < LookupFiles.Count; i++)
			{
				if (!a.LookupFiles[i].Same(LookupFiles[i])) return false;
			}
			return true;
		}



		/// <summary>
		/// Stable-sorts the fields by DisplayOrder, renumbers them from 1 so gaps and ties
		/// disappear, and replaces the backing list with the sorted one. Example: orders 3, 3, 7
		/// become 1, 2, 3, and the two 3s keep their relative order.
		/// </summary>
		public void SortFieldsByDisplayOrder()
		{
			List<FieldInfo> f = Fields7.OrderBy(x => x.DisplayOrder).ToList();

			for (int i = 0; i < f.Count; i++)
			{
				f[i].DisplayOrder = (byte)(i + 1);
			}

			f.TrimExcess();

			_fields_dontUse = f;
		}

		/// <summary>
		/// Checks run in order and the first failure throws. Along the way it rewrites an AppOrder
		/// of 0 to 255 and an AppType of NotUsed to UserMade.
		/// </summary>
		public void Validate()
		{
			// This message lacks the App '...' prefix that every other failure below carries.
			if (string.IsNullOrEmpty(_frndName))
				throw new ApplicationException("Unknown app missing friendly name value. Cannot load.");

			if (String.IsNullOrEmpty(_appName))
				ThrowMissing("AppName");

			if (DbSafe.GetIllegalFileChar(_appName) != 0)
				ThrowMissing("AppName (invalid)");

			if (_appOrder == 0)
				_appOrder = Byte.MaxValue;

			if (_appType == AppType.NotUsed)
				_appType = AppType.UserMade;

			// Non-Standard apps must have a Driver. Of these, only Custom_DLL apps whose name
			// DCSuiteXML does not report as reserved go on to the field checks; all others are
			// accepted at this point.
			if (_appType != AppType.Standard)
			{
				if (String.IsNullOrEmpty(_driver))
					ThrowMissing("Driver");

				if (_appType != AppType.Custom_DLL || DCSuiteXML.IsReservedName(_appName))
					return; // no need to validate capture fields

			}

			var l = Fields7;

			// Custom_DLL apps skip these count and visibility rules. Standard apps need between 1
			// and MAX_FIELD_COUNT fields, with at least one that is not Hidden.
			if (_appType != AppType.Custom_DLL)
			{
				if (l.Count == 0) ThrowMessage("has no valid Fields.");
				if (l.Count > MAX_FIELD_COUNT) ThrowMessage("has over the " + MAX_FIELD_COUNT + " Field limit.");

				if (l.Where(x => x.CntrlType != ControlType.Hidden).Count() == 0)
					ThrowMessage("has no visible fields.");
			}


            AssignFieldIDs();
			foreach (FieldInfo fi in l)
			{
				fi.Validate(this);
			}

			// Counts CaptureName values shared by two or more fields, ignoring null or empty
			// names. Grouping uses the default case-sensitive string equality, so A and a count as
			// different names.
			int vcCount = l.Where(x => !String.IsNullOrEmpty(x.CaptureName)).GroupBy(x => x.CaptureName).Where(x => x.Count() > 1).Count();
			if (vcCount > 0)
				ThrowMessage("has duplicate capture column names.");

			// Runs only after every field check has passed, so each app that gets this far has
			// display orders renumbered 1..n.
			SortFieldsByDisplayOrder();

			var lf = LookupFiles;

			if (lf.Count > 1)
				ThrowMessage("has more than one Lookup File (limit is 1).");

			foreach (LookupFileEx lfx in lf)
			{
				lfx.Validate(this);
			}

			// At most one field may be the lookup match; GetMatchField arrives at the same state
			// by resetting the extra ones.
			int matchCnt = l.Where(x => x.DefaultValType == DefaultValType.LookupMatch).Count();
			if (matchCnt > 1)
				ThrowMessage("has more than one Lookup match field.");

		}

		/// <summary>
		/// Produces messages such as: App 'Orders' is missing Driver value. Cannot load app.
		/// </summary>
		private void ThrowMissing(string tagName)
		{
			StringBuilder sb = new StringBuilder("is missing ");
			sb.Append(tagName).Append(" value. Cannot load app.");

			ThrowMessage(this, sb.ToString());
		}

		private void ThrowMessage(string msg)
		{
			ThrowMessage(this, msg);
		}

		/// <summary>
		/// Public so other types can throw with the same App 'name' prefix; a null app gives the
		/// bare message.
		/// </summary>
		public static void ThrowMessage(AppInfo app, string msg)
		{
			StringBuilder sb = new StringBuilder();
			if (app != null)
				sb.Append("App '").Append(app.FriendlyName).Append("' ");

			sb.Append(msg);
			throw new ApplicationException(sb.ToString());

		}

		#region AppParameters
		/// <summary>
		/// Both sides are typed object, so the setter compares references: assigning an equal but
		/// distinct string instance still counts as a change and raises Modified.
		/// </summary>
		private object _params = String.Empty;

		[XmlIgnore]
		public virtual object Params
		{
			get { return _params; }
			set
			{
				if (_params != value)
				{
					_params = value;
					OnModified(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// This class treats all Params as equal; the method is virtual so derived types can supply
		/// their own comparison.
		/// </summary>
		public virtual bool ParamsEqual(AppInfo appInfo)
		{
			return true;
		}

		#endregion

		#endregion
	}
}

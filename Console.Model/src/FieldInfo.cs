using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Console.Model {
	/// <summary>
	/// Model to support Field definition XML structure.
	/// </summary>
	[XmlRoot("Field")]
	public class FieldInfo {

		#region Fields & Statics

		/// <summary>
		/// Marker written around DefaultValue in the XML, presumably to keep its leading and
		/// trailing spaces through the trim on read.
		/// </summary>
		internal const string SEPARATOR = "[!]";

		/// <summary>
		/// New fields start with AllowDuplicates and CanFocus set.
		/// </summary>
		private FieldFlags _flags = FieldFlags.AllowDuplicates | FieldFlags.CanFocus;
		private AllowedCharType _allowedChars;
		private string _format;
		private AllowedInputType _allowedInput;
		private string _captureName;
		private byte _captureOrder;
		private CharCaseType _charCase;
		private ControlType _cntrlType;
		private DefaultValType _defaultValType;
		private string _defaultValue;
		private string _displayName;   // string because text may be CDATA
		private byte _displayOrder;
		private LockType _lockType;
		private byte _maxLength;
		private byte _minLength;
		private char _dataPadding;
		private string _dataPrefix = "";
		private string _dataSuffix = "";
		private string _colPrefix = "";
		private string _colSuffix = "";
		private AppInfo _parent;

		#endregion

		#region Public Properties

		[XmlIgnore]
		public FieldFlags Flags {
			get { return _flags; }
			set {
				if (_flags != value) {
					_flags = value;
					this.OnModified(EventArgs.Empty);
				}
			}
		}
		[XmlElement("Flags")]
		public string Flags_Str {
			get { return ((int)Flags).ToString(); }
			// The element holds the flags as a decimal integer.
			set { Flags = (FieldFlags)(uint)XVH.StrToInt(value); }
		}

		/// <summary>
		/// Allowable Characters.
		/// </summary>
		[XmlIgnore]
		public AllowedCharType AllowedChars {
			get { return _allowedChars; }
			set {
				// Only a custom type keeps its format; AllowedChars_Str writes the format when set.
				if (value != AllowedCharType.Custom)
					_format = null;
				if (_allowedChars != value) {
					_allowedChars = value;
					this.OnModified(EventArgs.Empty);
				}
			}
		}
		/// <summary>
		/// Allowable Characters (expected 0-8).
		/// </summary>
		[XmlElement("AllowedChars")]
		public string AllowedChars_Str {
			get {
				// For a custom format, the format text itself is written in place of the numeric
				// code.
				if (string.IsNullOrEmpty(_format))
					return ((byte)AllowedChars).ToString();
				else
					return _format;
			}
			set {
				value = XVH.Trim(value);
				// Empty or a single digit is read as a numeric AllowedCharType, with empty giving
				// StrToInt's result. Anything longer, even "10", is taken as a custom format
				// string.
				if (string.IsNullOrEmpty(value) || value.Length == 1 && char.IsDigit(value[0])) {
					AllowedChars = (AllowedCharType)(byte)XVH.StrToInt(value);
					_format = null;
				}
				else {
					AllowedChars = AllowedCharType.Custom;
					_format = value;
				}
			}
		}

		/// <summary>
		/// Data Entry type: Keyboard, Scanner or Both.
		/// </summary>
		[XmlIgnore]
		public AllowedInputType AllowedInput {
			get { return _allowedInput; }
			set {
				if (_allowedInput != value) {
					_allowedInput = value;
					this.OnModified(EventArgs.Empty);
				}
			}
		}
		/// <summary>
		/// Data Entry type (expected 1-3).
		/// </summary>
		[XmlElement("AllowedInput")]
		public string AllowedInput_Str {
			get {
				return ((byte)AllowedInput).ToString();
			}
			set {
				AllowedInput = (AllowedInputType)(byte)XVH.StrToInt(value);
			}
		}

		/// <summary>
		/// Field name or "column" name to use in DB table.
		/// </summary>
		[XmlElement("CaptureName")]
		public string CaptureName {
			get { return _captureName; }
			set {
				value = XVH.Trim(value);
				if (_captureName != value) {
					_captureName = value;
					this.OnModified(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Sort order by column for saving to DB.
		/// </summary>
		[XmlElement("CaptureOrder")]
		public byte CaptureOrder {
			get { return _captureOrder; }
			set {
				if (_captureOrder != value) {
					_captureOrder = value;
					this.OnModified(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Upper, lower, or mixed case.
		/// </summary>
		[XmlIgnore]
		public CharCaseType CharCase {
			get { return _charCase; }
			set {
				if (_charCase != value) {
					_charCase = value;
					this.OnModified(EventArgs.Empty);
				}
			}
		}
		/// <summary>
		/// Upper, lower, or mixed case (expected 0-2).
		/// </summary>
		[XmlElement("CharCase")]
		public string CharCase_Str {
			get { return ((byte)CharCase).ToString(); }
			set { CharCase = (CharCaseType)(byte)XVH.StrToInt(value); }
		}

		/// <summary>
		/// Set the type of control supporting this field.
		/// </summary>
		[XmlIgnore]
		public ControlType CntrlType {
			get { return _cntrlType; }
			set {
				if (_cntrlType != value) {
					_cntrlType = value;
					this.OnModified(EventArgs.Empty);
				}
			}
		}
		/// <summary>
		/// Control type bitmap (expected 0-13).
		/// </summary>
		[XmlElement("CntrlType")]
		public string CntrlType_Str {
			get { return ((byte)CntrlType).ToString(); }
			set {
				CntrlType = (ControlType)(byte)XVH.StrToInt(value);
			}
		}

		/// <summary>
		/// Set the type of default value support used for this field.
		/// </summary>
		[XmlIgnore]
		public DefaultValType DefaultValType {
			get { return _defaultValType; }
			set {
				if (_defaultValType != value) {
					_defaultValType = value;
					this.OnModified(EventArgs.Empty);
				}
			}
		}
		/// <summary>
		/// Default value type bitmap (expected 0-4).
		/// </summary>
		[XmlElement("DefaultValType")]
		public string DefaultValType_Str {
			get { return ((byte)this.DefaultValType).ToString(); }
			set {
				this.DefaultValType = (DefaultValType)(byte)XVH.StrToInt(value);
			}
		}

		/// <summary>
		/// The default value to use.
		/// </summary>
		[XmlIgnore]
		public string DefaultValue {
			get { return _defaultValue; }
			set {
				if (_defaultValue != value) {
					_defaultValue = value;
					this.OnModified(EventArgs.Empty);
				}
			}
		}
		/// <summary>
		/// Default value reference property for reading defaults from XML.
		/// </summary>
		[XmlElement("DefaultValue")]
		public string DefaultValue_Raw {
			get {
				// Empty or null values are written as they are. Otherwise the value is wrapped, so
				// "abc" is written as [!]abc[!].
				return string.IsNullOrEmpty(_defaultValue) ? _defaultValue : $"{SEPARATOR}{_defaultValue}{SEPARATOR}";
			}
			set {
				// Trim, remove every SEPARATOR from the string, then set property if modified.
				value = XVH.Trim(value);
				// Every SEPARATOR occurrence is removed, including any inside the value itself.
				if (!string.IsNullOrEmpty(value))
					value = value.Replace(SEPARATOR, "");
				DefaultValue = value;
			}
		}

		/// <summary>
		/// Text to use for screen captioning.
		/// </summary>
		[XmlElement("DisplayName")]
		public string DisplayName {
			get { return _displayName; }
			set {
				value = XVH.Trim(value);
				if (_displayName != value) {
					_displayName = value;
					this.OnModified(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Display order for screen.
		/// </summary>
		[XmlElement("DisplayOrder")]
		public byte DisplayOrder {
			get { return _displayOrder; }
			set {
				if (_displayOrder != value) {
					_displayOrder = value;
					this.OnModified(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Field Concatenation or Auto-fill.
		/// </summary>
		[XmlIgnore]
		public LockType LockType {
			get { return _lockType; }
			set {
				if (_lockType != value) {
					_lockType = value;
					this.OnModified(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Concatenation or auto-fill bitmap (expected 0-1).
		/// </summary>
		[XmlElement("LockType")]
		public string LockType_Str {
			get { return ((byte)this.LockType).ToString(); }
			set {
				this.LockType = (LockType)(byte)XVH.StrToInt(value);
			}
		}

		/// <summary>
		/// Maximum field length.
		/// </summary>
		[XmlElement("MaxLength")]
		public byte MaxLength {
			get { return _maxLength; }
			set {
				if (_maxLength != value) {
					_maxLength = value;
					this.OnModified(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Minimum field length.
		/// </summary>
		[XmlElement("MinLength")]
		public byte MinLength {
			get { return _minLength; }
			set {
				if (_minLength != value) {
					_minLength = value;
					this.OnModified(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Data prefix text to concatenate with field value.
		/// </summary>
		[XmlElement("DataPrefix")]
		public string DataPrefix {
			get { return _dataPrefix; }
			set {
				value = XVH.Trim(value);
				if (_dataPrefix != value) {
					_dataPrefix = value;
					this.OnModified(EventArgs.Empty);
				}
			}
		}
		/// <summary>
		/// Data suffix text to concatenate with field value.
		/// </summary>
		[XmlElement("DataSuffix")]
		public string DataSuffix {
			get { return _dataSuffix; }
			set {
				value = XVH.Trim(value);
				if (_dataSuffix != value) {
					_dataSuffix = value;
					this.OnModified(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Data padding character to pad the field value with. Only appended if shorter than MaxLength.
		/// </summary>
		/// <remarks> If the value for this is set to 'SP', a space will be used.</remarks>
		[XmlIgnore]
		public char DataPadding {
			get { return _dataPadding; }
			set {
				if (_dataPadding != value) {
					_dataPadding = value;
					this.OnModified(EventArgs.Empty);
				}
			}
		}
		[XmlElement("DataPadding")]
		public string DataPadding_Str {
			get {
				// '\0' means no padding and is written as an empty element. A space is written as
				// "SP" so the trim on read does not lose it.
				if (this._dataPadding == 0)
					return "";
				if (this._dataPadding == ' ')
					return "SP";
				return this._dataPadding.ToString();
			}
			set {
				try {
					value = XVH.Trim(value);
					// Empty input means no padding. One character is used as it is. Any longer
					// text, such as "SP", becomes a space.
					if (string.IsNullOrEmpty(value))
						this.DataPadding = '\0';
					else if (value.Length == 1)
						this.DataPadding = value[0];
					else
						this.DataPadding = ' ';
				}
				catch { throw; }
			}
		}

		/// <summary>
		/// The text to use to prefix the capture column for this field.
		/// </summary>
		[XmlElement("ColPrefix")]
		public string ColPrefix {
			get { return _colPrefix; }
			set {
				value = XVH.Trim(value);
				if (_colPrefix != value) {
					_colPrefix = value;
					this.OnModified(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// The text to use to suffix the capture column for this field.
		/// </summary>
		[XmlElement("ColSuffix")]
		public string ColSuffix {
			get { return _colSuffix; }
			set {
				value = XVH.Trim(value);
				if (_colSuffix != value) {
					_colSuffix = value;
					this.OnModified(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Gets the <see cref="AppInfo"/> object that contains this field.
		/// </summary>
		public AppInfo Parent {
			get { return _parent; }
		}
		#endregion

		#region Constructors

		public FieldInfo() { }

		/// <summary>
		/// Create a new <see cref="FieldInfo"/> object inside an <see cref="AppInfo"/>
		/// object and store its reference.
		/// </summary>
		/// <param name="parent">The parent <see cref="AppInfo"/> object.</param>
		public FieldInfo(AppInfo parent) {
			this._parent = parent;
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Returns True if field has a <see cref="ControlType"/> that allows a value.
		/// </summary>
		public bool CanBeCaptured() {
			return (this.CntrlType != ControlType.TextOnly);
		}

		/// <summary>
		/// Returns True if field has a <see cref="ControlType"/> and
		/// <see cref="DefaultValType"/> that allow use hardcoded or database lookup data.
		/// </summary>
		public bool CanUseLookupData() {
			switch (this.CntrlType) {
				case ControlType.RadioButtons: return false;
			}
			return this.DefaultValType != DefaultValType.TimeStamp;
		}

		public bool FlagsAreSet(FieldFlags val) {
			// True only if every bit in val is set. An empty val always returns true.
			return (_flags & val) == val;
		}

		/// <summary>
		/// True if any bit of val is set. An empty val always returns false.
		/// </summary>
		public bool OneOrMoreFlagsAreSet(FieldFlags val) {
			return (_flags & val) != 0;
		}

		/// <summary>
		/// Set or unset one or more flags.
		/// </summary>
		/// <param name="val">The bitwise flag value(s) to set or unset.</param>
		/// <param name="set">True to set the flag. False to delete the flag.</param>
		public void SetFlags(FieldFlags val, bool set) {
			if (set)
				this.Flags = _flags | val;
			else
				this.Flags = (FieldFlags)((uint)_flags & (uint)(~val));
		}

		/// <summary>
		/// Creates a deep copy of this object by setting values from the given
		/// <see cref="FieldInfo"/> to this object.
		/// </summary>
		public void DeepCopyTo(FieldInfo f) {
			// Copies the fields directly, so no Modified events fire. _parent is not copied; the
			// target keeps its own parent.
			f._allowedChars = this._allowedChars;
			f._allowedInput = this._allowedInput;
			f._captureName = this._captureName;
			f._captureOrder = this._captureOrder;
			f._charCase = this._charCase;
			f._cntrlType = this._cntrlType;
			f._colPrefix = this._colPrefix;
			f._colSuffix = this._colSuffix;
			f._dataPadding = this._dataPadding;
			f._dataPrefix = this._dataPrefix;
			f._dataSuffix = this._dataSuffix;
			f._defaultValType = this._defaultValType;
			f._defaultValue = this._defaultValue;
			f._displayName = this._displayName;
			f._displayOrder = this._displayOrder;
			f._flags = this._flags;
			f._format = this._format;
			f._lockType = this._lockType;
			f._maxLength = this._maxLength;
			f._minLength = this._minLength;
		}

		/// <summary>
		/// Returns a deep copy of this object, optionally under a new parent <see cref="AppInfo"/>.
		/// </summary>
		/// <param name="parent">Adopt copy by this <see cref="AppInfo"/> object.</param>
		public FieldInfo DeepCopy(AppInfo parent) {
			FieldInfo f = new FieldInfo(parent);
			this.DeepCopyTo(f);
			return f;
		}

		/// <summary>
		/// Compares this object with a given <see cref="FieldInfo"/> object
		/// to see if they have the same property values.
		/// </summary>
		/// <param name="f">The object to compare.</param>
		/// <returns>True if identical. False if one or more properties are different.</returns>
		public bool Same(FieldInfo f) {
			// Compares the same fields that DeepCopyTo copies. _parent is excluded, so copies
			// under different apps still compare equal.
			if (object.ReferenceEquals(f, this)) return true;
			if (f == null) return false;

			return f._allowedChars == _allowedChars
				&& f._allowedInput == _allowedInput
				&& f._captureName == _captureName
				&& f._captureOrder == _captureOrder
				&& f._charCase == _charCase
				&& f._cntrlType == _cntrlType
				&& f._colPrefix == _colPrefix
				&& f._colSuffix == _colSuffix
				&& f._dataPadding == _dataPadding
				&& f._dataPrefix == _dataPrefix
				&& f._dataSuffix == _dataSuffix
				&& f._defaultValType == _defaultValType
				&& f._defaultValue == _defaultValue
				&& f._displayName == _displayName
				&& f._displayOrder == _displayOrder
				&& f._flags == _flags
				&& f._format == _format
				&& f._lockType == _lockType
				&& f._maxLength == _maxLength
				&& f._minLength == _minLength;
		}

		/// <summary>
		/// Adopts the given app as parent before any check, so error messages name it. Each failed
		/// rule throws through AppInfo.ThrowMessage.
		/// </summary>
		public void Validate(AppInfo app) {
			this._parent = app;

			if (string.IsNullOrEmpty(_displayName))
				this.ThrowMessage("Unknown field is missing field name.");

			if (string.IsNullOrEmpty(_captureName)) {
				// A capture name and a capture order must both be set or both be unset.
				if (this.CaptureOrder != 0)
					this.ThrowFieldMessage("has capture order but no column name.");
			}
			else {
				if (this.CaptureOrder == 0)
					this.ThrowFieldMessage("has column name but capture order not set.");

				// Column names are checked only against ILLEGAL_CHARS. '.', '#' and space are
				// allowed.
				if (DbSafe.HasIllegalChar(this.CaptureName))
					this.ThrowFieldMessage("has an illegal column name.");
			}

			// Only the text box types may take input or be locked.
			if (this.CntrlType != ControlType.LargeTextBox
				&& this.CntrlType != ControlType.SmallTextBox
				&& this.CntrlType != ControlType.XL_TextBox
				&& this.CntrlType != ControlType.XXL_TextBox
			) {
				if (this.AllowedInput != AllowedInputType.None)
					this.ThrowFieldMessage("cannot allow input.");

				if (this.LockType != LockType.Free)
					this.ThrowFieldMessage("cannot be locked.");
			}

			//@LMC06 Radio control constraints
			if (this.CntrlType == ControlType.RadioButtons) {
				// For radio buttons, MaxLength is the number of buttons, from 2 to 6. DefaultValue
				// must have two '|' separated parts per button, so 3 buttons need 6 parts. A null
				// DefaultValue counts as missing values.
				if (this.MaxLength > 6 || this.MaxLength < 2)
					this.ThrowFieldMessage("has illegal number of radio buttons.");

				if (this.MaxLength * 2 != (this.DefaultValue ?? "").Split('|').Length)
					this.ThrowFieldMessage("is missing radio button values.");
			}
			else if (this.CntrlType == ControlType.TextOnly) {
				// A null CaptureName is treated the same as an empty one.
				if (!string.IsNullOrEmpty(this.CaptureName) || this.CaptureOrder != 0)
					this.ThrowFieldMessage("cannot be captured.");
			}
			else if (this.CntrlType == ControlType.EditText) {
				if (this.CaptureName == "" || this.CaptureOrder == 0)
					this.ThrowFieldMessage("is required to have a capture column name.");
			}

			if (this.AllowedInput == AllowedInputType.None && this.DefaultValType == DefaultValType.None)
				this.ThrowFieldMessage("has no input type or default value.");

			if (this.DefaultValType == DefaultValType.TimeStamp) { // @AY09
				try {
					// For TimeStamp defaults, DefaultValue is used as the date format. Formatting
					// a sample date catches bad format strings before they are used at capture
					// time.
					DateTime tmpD = DateTime.MaxValue; // @AY11
					tmpD.ToString(DefaultValue); // @EF21
				}
				catch { this.ThrowFieldMessage("has illegal date time format."); }
			}

			//jira #121
			if (AllowedChars == AllowedCharType.Custom && this.DefaultValType == DefaultValType.Text && !IsAllowableFormat(_format, DefaultValue))
				this.ThrowFieldMessage("has Default Value that does not match Allowable Characters Format.");

			if (this.DefaultValType == DefaultValType.LookupMatch || this.DefaultValType == DefaultValType.LookupField) {
				// Lookup defaults name a column and must not be blank. A null DefaultValue counts
				// as blank.
				if (string.IsNullOrWhiteSpace(DefaultValue)) {
					//@AL03a Don't allow empty lookup table column
					this.ThrowFieldMessage("has no column set for lookup.");
				}
			}

			// This is Display order
			if (_displayOrder == 0)
				_displayOrder = 99;
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Throws detailed exception with a given message suffix.
		/// </summary>
		/// <param name="msg">The message.</param>
		private void ThrowMessage(string msg) {
			AppInfo.ThrowMessage(this._parent, msg);
		}

		/// <summary>
		/// Throws detailed exception with a given message suffix.
		/// </summary>
		/// <param name="msg">The message.</param>
		private void ThrowFieldMessage(string msg) {
			StringBuilder sb = new StringBuilder("Field '");
			sb.Append(_displayName).Append("' ").Append(msg);
			this.ThrowMessage(sb.ToString());
		}

		#endregion

		#region Events

		protected virtual void OnModified(EventArgs e) {
			// Modified is only reported when the field has a parent.
			if (this._parent != null && this._parent.Modified != null)
				this._parent.Modified(this, EventArgs.Empty);
		}

		#endregion
		/// <summary>
		/// Returns the pattern that field validation will use to determine if values are acceptable.
		/// </summary>
		public string GetAllowedFormat() {
			if (this._format == null)
				return null;

			int len = this._format.Length;
			StringBuilder sb = new StringBuilder(len);
			for (int i = 0; i < len; i++) {
				char c = _format[i];

				// In the allowed format each '#' is shown as a space, and every other character is
				// kept as it is.
				if (c == '#')
					sb.Append(' ');
				else
					sb.Append(c);

			}

			return sb.ToString();
		}

		/// <summary>
		/// Checks if input matches pattern: "####[format string]####".
		/// </summary>
		public static bool IsAllowableFormat(string format, string str) {
			// The string must have exactly the format's length. A '#' position accepts a digit,
			// and every other position must match its character exactly. "AB#" accepts "AB1" but
			// not "ABx".
			if (str == null || format == null) return false;
			int len = str.Length;
			if (len != format.Length) return false;

			for (int i = 0; i < format.Length; i++) {
				char b = format[i];
				if (b == '#') {
					if (!char.IsDigit(str[i])) return false;
				}
				else {
					if (b != str[i]) return false;
				}
			}
			return true;
		}
	}
}

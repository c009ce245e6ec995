using System;

namespace Console.Model
{
	// The files of the console, the editor and the device runtime name some members differently;
	// each alias shares its value with the name it stands for. The numbers are stored in XML as
	// bytes, so they must not change.

	public enum AppType : byte
	{
		NotUsed = 0,
		Standard = 1,
		UserMade = 2,
		Custom_DLL = 3,
	}

	[Flags]
	public enum AppFlags
	{
		None = 0,
	}

	public enum DataFileType : byte
	{
		TextDB = 0,
		Csv = 1, CSV = Csv,
		CsvQuotesNotInHeader = 2,
		Tsv = 3,
		PlainTxt = 4, TXT = PlainTxt,
		XLS = 5,
	}

	public enum ControlType : byte
	{
		TextOnly = 0, LabelText = TextOnly, TEXTBOX_OUTPUT = TextOnly,
		Hidden = 1, NONVISABLE = Hidden,
		// Text boxes take keyboard or scanner input, in the sizes "0.5", "1", "2" and "3".
		SmallTextBox = 2, Number = SmallTextBox,
		TextBox = 3, Email = TextBox, XXL_TextBox = TextBox,
		LargeTextBox = 4, CaptureBigBox = LargeTextBox,
		XLargeTextBox = 5, XL_TextBox = XLargeTextBox, CapturePrice = XLargeTextBox,
		// Scan boxes show a value that no input changes, in the same sizes.
		SmallScanBox = 6, LabelNumber = SmallScanBox,
		ScanBox = 7, LabelEmail = ScanBox,
		LargeScanBox = 8, LabelBigBox = LargeScanBox,
		XLargeScanBox = 9, LabelPrice = XLargeScanBox,
		RadioButtons = 10, RadioBtn = RadioButtons, RBtns = RadioButtons,
		// Time stamps
		TimeOnly = 11,
		Normal = 12,
		DateOnly = 13,
		DateTime = 14,
		EditText = 15,
	}

	public enum AllowedCharType : byte
	{
		Any = 0, All = Any, None = Any,
		Alpha = 1,
		Numeric = 2,
		AlphaDigit = 3,
		Digit = 4,
		Custom = 255, FORMAT = Custom, Variable = Custom,
	}

	[Flags]
	public enum AllowedInputType : byte
	{
		None = 0, All = None, DISABLED = None,
		KeyboardOnly = 1, KEYPAD = KeyboardOnly,
		ScannerOnly = 2, WAND = ScannerOnly,
		KeyboardAndScanner = KeyboardOnly | ScannerOnly,
	}

	public enum CharCaseType : byte
	{
		AsEntered = 0, None = AsEntered, NoClasp = AsEntered,
		UPPER = 1,
		LOWER = 2,
	}

	public enum DefaultValType : byte
	{
		None = 0, Disabled = None,
		TextBox = 1, Text = TextBox, TextValue = TextBox,
		Lookup = 2, LookupField = Lookup,
		// The field whose value is looked up in the lookup file.
		LookupMatch = 3, LookupFileCol = LookupMatch, LookupKeyField = LookupMatch,
		LastValue_plusInc = 4, INCREMENT = LastValue_plusInc,
		TimeStamp = 5, TIMESTAMP = TimeStamp,
		AUTO = 6,
		FIRST = 7,
		CurrentVal = 8,
		NewValue = 9,
		EditLookupFileData = 10,
	}

	[Flags]
	public enum FieldFlags : uint
	{
		None = 0,
		AllowDuplicates = 1, AllowDup = AllowDuplicates,
		RequireKeypress = 2,
		Persistent = 4, PERSISTENT = Persistent,
		CanFocus = 8, Accessible = CanFocus, FOCUSABLE = CanFocus,
		DisplayEdit = 16,
		DisplayRead = 32,
	}

	public enum LockType : byte
	{
		Free = 0, None = Free, NONE = Free, NotLockable = Free, Unlocked = Free,
		Lockable = 1, AUTO = Lockable,
		UnLockedOnEntry = 2,
	}

	public enum LookupType : byte
	{
		CSV = 0,
		XLS = 1,
	}

	[Flags]
	public enum LookupFlags
	{
		None = 0,
		Header_Equals_1st_Row = 1,
		IllegalLeftQuote = 2,
	}

	public enum SuiteType
	{
		Factory,
		File,
		Device,
	}

	public enum SvrTaskType : byte
	{
		None = 0,
		DataFile = 1,
		LookupFile = 2,
	}

	[Flags]
	public enum SvrTaskResult
	{
		None = 0,
		Success = 1, SUCCESS = Success, Ok = Success, OK = Success, PROCEED = Success,
		Error = 2, ERROR = Error,
		EXCEPTIONERROR = 4,
		Cancel = 8, Canceled = Cancel,
		SaveCanceled = 16,
		Skip = 32,
		Unsupported = 64,
		ExcelCreationFailed = 128,
		FETCH_INUSE = 256,
		NODATAROWS = 512,
		REMOVE_ON_SUCCESS = 1024,
		UpdatedLatest = 2048,
		UpdatedError = 4096,
		UpdatedButDateError = 8192,
		MatchedButInvalidCriteria = 16384,
	}
}

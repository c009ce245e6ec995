/*
 * Drives a data-capture screen: it reads the control tree of an IAppView, binds each control to
 * its FieldInfo from AppInfo.Fields7, and then runs focus movement, key and barcode input, field
 * locking, resets and the three bottom buttons. Start_ (or AutoStart, which first builds the
 * controls) must run before the other public methods, because it fills the focus, non-focus,
 * capture and timestamp lists and gives every focusable field its FocusIndex. Afterwards the
 * instance's state is m_lastFocusedIndex, a position in _focusFields that focus events, arrow
 * keys, Enter and barcode entry read and update. Button presses are split into Down, Validate,
 * Action and Reset steps coordinated through Delay, and SetVALBERIOButtons relabels the buttons
 * for the current AppState.
 */
using Console.Common.Common;
using Console.Common.DashUI;
using Console.Model;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System;
using Console.Common;
using AllowedCharsType = Console.Model.AllowedCharType;

namespace Console.Common.Dashboard
{
    /// <summary>
    /// Owns only the grid reference for disposal. The field controls stay with the view, and this
    /// class only attaches handlers and keeps lists of them.
    /// </summary>
    public class ControlLogic : IDisposable
    {
        /// <summary>
        /// The three bottom buttons, ordered by numeric Tag once InitVALBERIOButtons runs.
        /// Positions 0, 1 and 2 serve buttons 1, 2 and 3.
        /// </summary>
        private List<IAMLButton> m_valberioButtons = new List<IAMLButton>();
        /// <summary>
        /// Labels that show the current time. The list stays null until InitLabelPlus meets a
        /// TIMESTAMP field, which is why every use checks for null first.
        /// </summary>
        private List<ILabelPlus> m_tsFields = null;
        /// <summary>
        /// Fields whose values are captured, sorted by CaptureOrder in OrderAllFieldLists. Hidden
        /// fields are included.
        /// </summary>
        private List<ICaptureField> m_captureFields = new List<ICaptureField>();
        /// <summary>
        /// Fields reachable by focus, sorted by DisplayOrder. Each field's FocusIndex equals its
        /// position here, so the list and those indexes must change together.
        /// </summary>
        private List<IFocusField> _focusFields = new List<IFocusField>();
        /// <summary>
        /// Fields that are reset but never focused: non-focusable labels and text-only controls,
        /// plus hidden fields.
        /// </summary>
        private List<ICaptureField> _nonFocusFields = new List<ICaptureField>();
        private System.Threading.Timer m_tsTimer = null;
        /// <summary>
        /// Position in _focusFields of the field that last had focus. A value of -1 means none, and
        /// every reader checks this before indexing.
        /// </summary>
        private int m_lastFocusedIndex = -1;
        private AppState m_mode = AppState.Standard;
        private bool _disposed = false;

        private Console.Model.AppInfo _appInfo = null;
        public Console.Model.AppInfo AppInfo { get { return _appInfo; } set { _appInfo = value; } }

        public AppLogic App;

        private ILabelEx m_lblTitle = null;
        private IAppView _av = null;
        private ICaptureField _incrementField = null;
        private ICaptureField _persistentField = null;
        private string m_appTitle;

        private DbHandlerBase3 DB;

        public List<ICaptureField> CaptureFields { get { return m_captureFields; } }
        public FieldInfo LastFocusedFieldInfo { get { return m_lastFocusedIndex >= 0 ? _focusFields[m_lastFocusedIndex].Tag as FieldInfo : null; } }
        public IFocusField LastFocusedField { get { return m_lastFocusedIndex >= 0 ? _focusFields[m_lastFocusedIndex] : null; } }

        public DbHandlerBase3 Database { get { return DB; } }
        private bool DbIsConnected { get { return DB != null && DB.IsConnected; } }

        private IDataGridEx _grid = null;
        public IDataGridEx Grid { get { return _grid; } }

        public AppState Mode { get { return m_mode; } set { m_mode = value; } }

        /// <summary>
        /// The finalizer and Dispose share Cleanup. Dispose suppresses finalization, so the grid is
        /// released only once on that path.
        /// </summary>
        ~ControlLogic()
        {
            Cleanup();
        }
        /// <summary>
        /// The _disposed flag makes a second Dispose call return at once.
        /// </summary>
        public void Dispose()
        {
            if (_disposed) { return; }
            Cleanup();
            GC.SuppressFinalize(this);
            _disposed = true;
        }
        /// <summary>
        /// Errors from disposing the grid are swallowed, so cleanup never throws out of the
        /// finalizer or Dispose.
        /// </summary>
        private void Cleanup()
        {
            m_lastFocusedIndex = -1;
            try
            {
                if (_grid != null) { _grid.Dispose(); _grid = null; }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Unlike Start, this first asks the view to create its controls from AppInfo. It then
        /// starts with button events wired and autoGen set.
        /// </summary>
        public bool AutoStart(IAppView app)
        {
            if (_appInfo == null)
            {
                Dashboard.ShowMessage("\r\n\r\nAppInfo is missing.\r\nCannot load app.");
                return false;
            }

            app.CreateNewControls(_appInfo);

            return Start_(app, true, true);
        }

        /// <summary>
        /// Passing true creates a timer that first fires after 1 s and then every 1 s. Passing
        /// false stops and disposes an existing timer. Both cases do nothing when no timestamp
        /// labels exist.
        /// </summary>
        private void InitTSTimer(bool init)
        {
            if (m_tsFields != null && m_tsFields.Count > 0)
            {
                if (init && m_tsTimer == null)
                {
                    // The timer runs TsUpdate on a thread-pool thread, not on the UI thread.
                    m_tsTimer = new System.Threading.Timer(new TimerCallback(TsUpdate), null, 1000, 1000);
                    return;
                }
                if (m_tsTimer != null)
                {
                    StartTSTimer(false);
                    m_tsTimer.Dispose();
                    m_tsTimer = null;
                }
            }
        }
        /// <summary>
        /// Change(-1, -1) disables the timer without disposing it, and Change(1000, 1000) resumes
        /// the 1 s period.
        /// </summary>
        private void StartTSTimer(bool start)
        {
            if (m_tsFields != null && m_tsFields.Count > 0)
            {
                if (start)
                {
                    m_tsTimer.Change(1000, 1000);
                }
                else
                {
                    m_tsTimer.Change(-1, -1);
                }
            }
        }
        /// <summary>
        /// When called from the timer thread, this re-queues itself on the UI thread through the
        /// first label and returns. The second call then does the work.
        /// </summary>
        void TsUpdate(object Null)
        {
            try
            {
                if (m_tsFields[0].InvokeRequired)
                {
                    m_tsFields[0].BeginInvoke((Action)delegate { TsUpdate(null); });
                }
                else
                {
                    System.DateTime ts = System.DateTime.Now;
                    foreach (ILabelPlus lpp in m_tsFields)
                    {
                        // Each label's FieldInfo.DefaultValue holds a DateTime format string, so
                        // labels with different formats can share one tick.
                        string fmt = (lpp.Tag as FieldInfo).DefaultValue;
                        string s = ts.ToString(fmt);
                        // Text is written only when the formatted value changed, for example once
                        // per minute for a format without seconds.
                        if (s != lpp.Text)
                        {
                            lpp.Text = s;
                        }
                    }
                }
            }
            catch { }
        }

        #region InitPart
        /// <summary>
        /// Wires a text box to focus, key and lost-focus handling, applies the field's input limits
        /// and initial text, and pairs it with its lock picture box. It always returns true.
        /// </summary>
        private bool InitTextBoxPlus(ITextBoxPlus tbx, FieldInfo f, IControl panel, List<IPictureBoxPlus> pList)
        {
            panel.TabStop = true;
            tbx.GotFocus += new EventHandler(IFocusField_GotFocus);

            tbx.KeyPressAct = textBoxField_KeyPress;
            tbx.LostFocus += new EventHandler(textBoxField_LostFocus);

            // A DISABLED field skips the MaxLength setting. A MaxLength of 0 leaves the control's
            // own limit in place.
            if (f.AllowedInput == AllowedInputType.DISABLED)
            {
                tbx.Enabled = false;
            }
            else if (f.MaxLength != 0)
            {
                tbx.MaxLength = f.MaxLength;
            }

            // Initial text comes from DefaultValue for AUTO and INCREMENT fields. FORMAT fields
            // start with the template from GetAllowedFormat, which HandleFormat then fills in
            // place.
            if (f.DefaultValType == DefaultValType.AUTO ||
                f.DefaultValType == DefaultValType.INCREMENT)
            {
                tbx.Text = f.DefaultValue;
            }
            else if (f.AllowedChars == AllowedCharsType.FORMAT)
            {
                tbx.Text = f.GetAllowedFormat();
            }

            if (f.LockType != LockType.NONE)
            {
                // Picture boxes still carry their numeric DisplayOrder in Tag here. The match is
                // removed from pList so no other field can claim it, and its Tag becomes the
                // FieldInfo.
                for (int i = 0; i < pList.Count; i++)
                {
                    IPictureBoxPlus pbx = pList[i];
                    if (f.DisplayOrder == Convert.ToInt32(pbx.Tag))
                    {
                        pbx.MouseUpAct += new EventHandler(textBoxFieldLocks_MouseUp);
                        pbx.TbxIndex = tbx;
                        pbx.Tag = f;
                        tbx.PbxIndex = pbx;
                        pList.RemoveAt(i);
                        break;
                    }
                }
            }

            _focusFields.Add(tbx);
            return true;
        }

        /// <summary>
        /// For AUTO lock fields, leaving the box locks it once the text reaches MinLength. With
        /// MinLength 3, leaving with "AB" keeps the box open, and leaving with "ABC" locks it.
        /// </summary>
        void textBoxField_LostFocus(object sender, EventArgs e)
        {
            ITextBoxPlus tbx = sender as ITextBoxPlus;
            FieldInfo f = tbx.Tag as FieldInfo;
            if (f.LockType == LockType.AUTO && f.MinLength <= tbx.Text.Length)
            {
                if (!tbx.ReadOnly)
                {
                    LockField(tbx.PbxIndex, tbx, true);
                }
            }
        }
        /// <summary>
        /// Clicking the lock picture toggles it: an editable box gets locked, and a read-only box
        /// gets unlocked.
        /// </summary>
        void textBoxFieldLocks_MouseUp(object sender, EventArgs e)
        {
            IPictureBoxPlus pbx = sender as IPictureBoxPlus;
            ITextBoxPlus tbx = pbx.TbxIndex;
            LockField(pbx, tbx, !tbx.ReadOnly);
        }
        /// <summary>
        /// Locking or unlocking works only in Standard mode. If tbx.LockField reports no change,
        /// focus is left alone. A lock moves focus to the next free field after this one, and an
        /// unlock puts focus back in the box with its text selected.
        /// </summary>
        internal void LockField(IPictureBoxPlus picBox, ITextBoxPlus tbx, bool lockField)
        {
            if (m_mode != AppState.Standard) { return; }

            if (!tbx.LockField(lockField)) { return; }

            if (lockField)
            {
                FocusOnNextField(tbx.FocusIndex);
            }
            else
            {
                tbx.FieldFocus();
                tbx.SelectAll();
            }
        }

        /// <summary>
        /// Returns true when the key is consumed here and false when the system should insert it.
        /// Keys on fields without KEYPAD input are always consumed.
        /// </summary>
        private bool textBoxField_KeyPress(ITextBoxPlus tbx, char keyChar)
        {
            FieldInfo f = tbx.Tag as FieldInfo;

            if ((f.AllowedInput & AllowedInputType.KEYPAD) != AllowedInputType.KEYPAD) { return true; } // Key input not allowed for this field.

            char c = keyChar;
            // Enter and Esc pass through so the form-level key handling sees them.
            if (c == '\r' || c == (char)Key.Escape) // Enter or Esc
            {
                return false;
            }

            // Every key on a FORMAT field, backspace included, goes to HandleFormat and never
            // reaches the system.
            if (f.AllowedChars == AllowedCharsType.FORMAT)
            {
                HandleFormat(f.AllowedChars_Str, c, tbx);
                return true;
            }

            if (c == (char)Key.Back) { return false; } // Except backspace

            if (!Helper.IsLegalString(f.AllowedChars, c.ToString())) { return true; } // Pressed key not valid.

            // When the box is already full, the key is consumed even if it is valid.
            if (tbx.Text.Length >= tbx.MaxLength) { return true; } // don't allow more than max length

            if (f.CharCase == CharCaseType.UPPER)
            {
                c = Char.ToUpper(c);
            }
            else if (f.CharCase == CharCaseType.LOWER)
            {
                c = Char.ToLower(c);
            }

            // When the case changed, the converted character is inserted at the caret and the
            // caret advances by one. The original key is then consumed.
            if (c != keyChar)
            {
                int i = tbx.SelectionStart;
                tbx.Text = tbx.Text.Insert(i, c.ToString()); // Insert needed if case switched
                tbx.SelectionStart = i + 1;
                return true;
            }

            return false;  // Set false, let system handle it.
        }
        /// <summary>
        /// Edits a fixed-width template in place: '#' positions take digits and other characters
        /// are skipped. Text is indexed by template positions, so it must line up with the format,
        /// as the FORMAT initial text from InitTextBoxPlus does.
        /// </summary>
        private void HandleFormat(string format, char charPressed, ITextBoxPlus tbx)
        {
            if (format == null) { return; }
            int s = tbx.SelectionStart;
            // Backspace over a literal only moves the caret. Backspace over a '#' also blanks it.
            // With "##-##", caret 3 moves to 2, while caret 2 blanks position 1 and moves to 1.
            if (charPressed == (char)Key.Back)
            {
                if (s > 0)
                {
                    if (format[s - 1] != '#')
                    {
                        tbx.SelectionStart = s - 1;
                    }
                    else
                    {
                        tbx.Text = tbx.Text.Remove(s - 1, 1).Insert(s - 1, " ");
                        tbx.SelectionStart = s - 1;
                    }
                }
            }
            else if (format.Length > s)
            {
                int f;
                for (f = s; f < format.Length; f++)
                {
                    if (format[f] == '#') { break; }
                }
                // With "##-##" and the caret at 2, the caret jumps to 3 and the key is dropped, so
                // the digit must be typed again.
                if (f > s) // s was pointing to a bypass char!  jump to the right one.
                {
                    tbx.SelectionStart = f;
                    return;
                }
                // A non-digit on a '#' position shows a message and leaves the text unchanged.
                if (!Char.IsDigit(charPressed))
                {
                    Dashboard.ShowMessage("Digit (0-9) required.");
                    tbx.FieldFocus();
                    return;
                }
                // The digit replaces the template character. The caret then moves to the next '#',
                // or to the end of the template: with "##-##", typing at 1 leaves the caret at 3.
                tbx.Text = tbx.Text.Remove(f, 1).Insert(f, charPressed.ToString());
                for (f = f + 1; f < format.Length; f++)
                {
                    if (format[f] == '#') { break; }
                }
                tbx.SelectionStart = f;
            }
        }

        public bool Start(IAppView app)
        {
            return Start_(app, false, false);
        }
        public bool Start(IAppView app, bool handleBtnEvents)
        {
            return Start_(app, handleBtnEvents, false);
        }
        /// <summary>
        /// The order matters. Controls are bound first, which collects buttons, grid, title and
        /// fields. The buttons are set up next because they depend on the grid and the database
        /// state. Hidden fields are added and lists are sorted only after all fields are known,
        /// since the sort assigns FocusIndex. Focus goes to the first field last.
        /// </summary>
        private bool Start_(IAppView app, bool handleBtnEvents, bool autoGen)
        {
            if (_appInfo == null)
            {
                Dashboard.ShowMessage("\r\n\r\nAppInfo is missing.\r\nCannot load app.");
                return false;
            }

            _av = app;
            m_mode = AppState.Standard;

            List<IControl> cList = CntlHelp.GetIControls(app);
            int oy = 0;
            foreach (IControl cntrl in cList)
            {
                if (oy++ > 6) { oy = 0; }
                if (cntrl is IPanelEx) { oy = 0; }
                InitControl(cntrl, app, autoGen);
            }

            InitVALBERIOButtons(handleBtnEvents);

            // With no field definitions, the lists are left unsorted and no FocusIndex values are
            // assigned.
            if (_appInfo.Fields7.Count != 0)
            {
                InitHiddenFields();
                OrderAllFieldLists();
            }

            foreach (IControl cntrl in cList)
            {
                cntrl.Visible = true;
            }

            if (_focusFields.Count > 0)
            {
                m_lastFocusedIndex = 0;
                _focusFields[0].FieldFocus(); // Set focus to 1st field in list.
            }

            return true;
        }
        /// <summary>
        /// No bounds check is made here, so the index must be a valid position in _focusFields.
        /// </summary>
        public void SetFocusIndex(int index)
        {
            m_lastFocusedIndex = index;
            _focusFields[m_lastFocusedIndex].FieldFocus();
        }
        /// <summary>
        /// Focus is queued with BeginInvoke, so the call is safe from any thread and takes effect
        /// after pending UI messages.
        /// </summary>
        public void SetFocusField()
        {
            if (m_lastFocusedIndex >= 0)
            {
                IFocusField intf = _focusFields[m_lastFocusedIndex];
                intf.BeginInvoke((System.Action)(() => { intf.FieldFocus(); }));
            }
        }
        #endregion

        #region Reset Fields
        /// <summary>
        /// Same as ResetFields, except that read-only (locked) text boxes are unlocked before being
        /// reset.
        /// </summary>
        public void ForceResetFields()
        {
            int first = ResetFieldsNoFocus(true);
            // When the target already has focus, FieldFocus raises no GotFocus. The handler is
            // then called directly so the index and the view position are still updated.
            if (_focusFields[first].IsFocused) // Needed if first field can't be focused.
            {
                IFocusField_GotFocus(_focusFields[first], null);
            }
            else
            {
                _focusFields[first].FieldFocus();
            }
        }
        /// <summary>
        /// The wasScanned argument is not used, and the call equals ResetFields().
        /// </summary>
        public void ResetFields(bool wasScanned)
        {
            ResetFields();
        }
        public void ResetFields()
        {
            int first = ResetFieldsNoFocus(false);
            if (_focusFields[first].IsFocused) // Needed if first field can't be focused.
            {
                IFocusField_GotFocus(_focusFields[first], null);
            }
            else
            {
                _focusFields[first].FieldFocus();
            }
        }
        /// <summary>
        /// Resets every field and returns the index of the first focus field whose Reset returned
        /// true. It returns 0 when that is the first field or when none returned true.
        /// </summary>
        public int ResetFieldsNoFocus(bool forceReset)
        {
            int firstEnabledInx = -1;
            for (int i = 0; i < _focusFields.Count; i++)
            {
                IFocusField field = _focusFields[i];
                if (forceReset && field is ITextBoxPlus && (field as ITextBoxPlus).ReadOnly)
                {
                    (field as ITextBoxPlus).LockField(false);
                }
                if (field.Reset() && firstEnabledInx == -1)
                {
                    firstEnabledInx = i;
                }
            }
            foreach (var field in _nonFocusFields)
            {
                field.Reset();
            }

            if (firstEnabledInx > 0)
            {
                return firstEnabledInx;
            }
            return 0;
        }
        #endregion

        #region KeyPress Stuff.
        /// <summary>
        /// In Standard mode, Enter returns true so KeyPressPreview moves focus forward. In the
        /// other modes Enter and Esc act through the buttons or focus cycling here, and the method
        /// returns false.
        /// </summary>
        public bool KeyPressed_ReturnTrueIfReady(char key) // Return = true, Esc = false
        {
            if (key == '\r') // 'Return'
            {
                if (m_mode == AppState.Standard)
                {
                    return true;
                }
                else if (m_mode == AppState.Edit)
                {
                    // Edit mode cycles focus with wrap-around: from the last field it goes back to
                    // index 0. Enabled and lock state are not checked.
                    if (m_lastFocusedIndex < _focusFields.Count - 1)
                    {
                        _focusFields[m_lastFocusedIndex + 1].FieldFocus();
                    }
                    else
                    {
                        _focusFields[0].FieldFocus();
                    }
                }
                else if (m_mode == AppState.View)
                {
                    // View mode simulates a full press of button 3. The 10 ms sleep puts a gap
                    // between the Down and Up steps.
                    VALBERIOBtn3Down();
                    Thread.Sleep(10);
                    VALBERIOBtn3Up();
                }
                else
                {
                    throw new Exception("Mode not set!");
                }
            }
            else if (key == (char)Key.Escape || (key == '\b' && m_mode == AppState.View))
            {
                // Esc in any mode, or backspace in View mode, simulates a full press of button 2.
                VALBERIOBtn2Down();
                Thread.Sleep(10);
                VALBERIOBtn2Up();
            }
            else if (key == (char)Key.Cancel && m_mode == AppState.Standard && m_lastFocusedIndex >= 0) // AscII = 24
            {
                // Key 24 moves focus back: the index is set two back so FocusOnNextField starts at
                // the previous field. E.g. index 3 becomes 1, candidates start at 2, then the
                // index ends at 2; index 0 becomes -1 and ends at 0. If the previous field is
                // locked, the search goes forward from there. With no focused field (-1) the key
                // does nothing.
                m_lastFocusedIndex = Math.Max(m_lastFocusedIndex - 2, -1);
                FocusOnNextField();
                m_lastFocusedIndex += 1;
            }
            return false;
        }

        /// <summary>
        /// Accepts a scan only on unlocked fields that allow WAND input. FORMAT fields check the
        /// value against their template. Other fields need a length within MinLength to MaxLength
        /// and only allowed characters: with 4 to 10, "ABC" fails on length alone.
        /// </summary>
        public bool BarcodeIsValid(ITextBoxPlus tbx, string barcode)
        {
            FieldInfo f = tbx.Tag as FieldInfo;

            if ((f.AllowedInput & AllowedInputType.WAND) == AllowedInputType.WAND && tbx.Unlocked())
            {
                if (f.AllowedChars == AllowedCharsType.FORMAT)
                {
                    if (FieldInfo.IsAllowableFormat(f.AllowedChars_Str, barcode))
                    {
                        return true;
                    }
                }
                else
                {
                    if (barcode.Length >= f.MinLength && barcode.Length <= f.MaxLength)
                    {
                        return Helper.IsLegalString(f.AllowedChars, barcode);
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Same checks as BarcodeIsValid, but without requiring the WAND input flag.
        /// </summary>
        public bool MultiBarcodeIsValid(ITextBoxPlus tbx, string barcode)
        {
            FieldInfo f = tbx.Tag as FieldInfo;
            if (tbx.Unlocked())
            {
                if (f.AllowedChars == AllowedCharsType.FORMAT)
                {
                    if (FieldInfo.IsAllowableFormat(f.AllowedChars_Str, barcode))
                    {
                        return true;
                    }
                }
                else
                {
                    if (barcode.Length >= f.MinLength && barcode.Length <= f.MaxLength)
                    {
                        return Helper.IsLegalString(f.AllowedChars, barcode);
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Short-circuit evaluation means the text box is written only after the barcode passes
        /// validation.
        /// </summary>
        public bool SetBarcode(ITextBoxPlus tbx, string barcode, bool scanned)
        {
            return BarcodeIsValid(tbx, barcode) && SetBarcode_HandleSpecialCase(tbx, barcode, scanned);
        }
        private bool SetBarcode_HandleSpecialCase(ITextBoxPlus tbx, string barcode, bool scanned)
        {
            tbx.Text = barcode;
            return true;
        }
        /// <summary>
        /// Returns false when no text box has focus or the barcode is rejected. Whenever a text box
        /// is the target, the caret still moves to the end and focus is restored, even if the
        /// barcode was rejected.
        /// </summary>
        public bool SetBarcodeToFocusField(string barcode, bool scanned)
        {
            bool rv = false;
            if (m_lastFocusedIndex >= 0)
            {
                ITextBoxPlus tbx = _focusFields[m_lastFocusedIndex] as ITextBoxPlus;
                if (tbx != null)
                {
                    rv = SetBarcode(tbx, barcode, scanned);
                    tbx.SelectionStart = tbx.Text.Length;
                    if (!tbx.IsFocused)
                    {
                        tbx.FieldFocus();
                    }
                }
            }
            return rv;
        }
        /// <summary>
        /// When the current focus field is not a text box, this advances exactly one position and
        /// focuses that field. It returns the field if it is a text box and null otherwise, even
        /// though the index has moved.
        /// </summary>
        public ITextBoxPlus GetFocusedTextBoxElseNextField() // Returns null if focus is not on TextBox.
        {
            ITextBoxPlus tbx = null;
            if (m_lastFocusedIndex >= 0)
            {
                tbx = _focusFields[m_lastFocusedIndex] as ITextBoxPlus;
                if (tbx == null && m_lastFocusedIndex + 1 < _focusFields.Count)
                {
                    ++m_lastFocusedIndex;
                    IFocusField ftbx = _focusFields[m_lastFocusedIndex];
                    ftbx.FieldFocus();
                    tbx = ftbx as ITextBoxPlus;
                }
            }
            return tbx;
        }

        public bool FocusOnNextField()
        {
            return FocusOnNextField(m_lastFocusedIndex);
        }
        /// <summary>
        /// Searches in two passes. First it looks forward from afterFocusIndex + 1 for an unlocked,
        /// enabled field. If none is found, it looks from the start for a text box shorter than its
        /// MinLength or a radio group that needs data. Example: with 4 fields and an index of 3,
        /// the first pass is empty and the second picks field 1 if it holds "ab" with MinLength 3.
        /// </summary>
        public bool FocusOnNextField(int afterFocusIndex)
        {
            IFocusField ff = null;
            for (int i = afterFocusIndex + 1; i < _focusFields.Count; i++)
            {
                IFocusField candidate = _focusFields[i];
                if (candidate.Unlocked() && candidate.Enabled)
                {
                    ff = candidate;
                    break;
                }
            }
            if (ff == null)
            {
                for (int i = 0; i < _focusFields.Count; i++)
                {
                    IFocusField candidate = _focusFields[i];

                    ITextBoxPlus tbx = candidate as ITextBoxPlus;
                    if (tbx != null)
                    {
                        // Text boxes that already meet MinLength are skipped. Lengths are measured
                        // after trimming, so spaces alone do not count.
                        if ((tbx.Tag as FieldInfo).MinLength <= tbx.Text.Trim().Length)
                        {
                            continue;
                        }
                        ff = candidate;
                        break;
                    }

                    var r = candidate as IRBtnGroupBox;
                    if (r != null && r.NeedData())
                    {
                        ff = candidate;
                        break;
                    }
                }
            }
            // When every field is complete, focus stays where it is and false tells the caller.
            if (ff == null)
            {
                return false;
            }

            ff.FieldFocus();
            ITextBoxPlus tbx2 = ff as ITextBoxPlus;
            if (tbx2 != null)
            {
                tbx2.SelectAll();
            }
            return true;
        }
        #endregion

        #region VALBERIOBtn Down / Validate / Reset / Action / Up
        /// <summary>
        /// Down only records which button is pending, unless Delay.Yes blocks it. The Up methods
        /// check that record through Delay.Invalid before acting.
        /// </summary>
        public void VALBERIOBtn1Down()
        {
            if (Delay.Yes) { return; }
            Delay.Btn = 1;
        }
        public void VALBERIOBtn2Down()
        {
            if (Delay.Yes) { return; }
            Delay.Btn = 2;
        }
        public void VALBERIOBtn3Down()
        {
            if (Delay.Yes) { return; }
            Delay.Btn = 3;
        }
        /// <summary>
        /// Shows button 1 as pressed and pumps UI events so the pressed look is painted before the
        /// action runs. It returns false, doing nothing, when Delay rejects the button.
        /// </summary>
        public bool VALBERIOBtn1ValidateOnly()
        {
            if (Delay.Invalid(1)) { return false; }
            m_valberioButtons[0].BtnDown();
            GHelper.DoEvents();
            return true;
        }
        /// <summary>
        /// Restores the button's normal look and ends the Delay cycle opened by Down.
        /// </summary>
        public void VALBERIOBtn1ResetOnly()
        {
            m_valberioButtons[0].BtnUp();
            Delay.End();
        }
        public bool VALBERIOBtn1ActionOnly()
        {
            return true;
        }
        /// <summary>
        /// The reset runs only if validation and the action both succeed.
        /// </summary>
        public void VALBERIOBtn1Up()
        {
            if (VALBERIOBtn1ValidateOnly() && VALBERIOBtn1ActionOnly())
            {
                VALBERIOBtn1ResetOnly();
            }
        }
        public bool VALBERIOBtn2ValidateOnly()
        {
            if (Delay.Invalid(2)) { return false; }
            m_valberioButtons[1].BtnDown();
            GHelper.DoEvents();
            return true;
        }
        public void VALBERIOBtn2ResetOnly()
        {
            m_valberioButtons[1].BtnUp();
            Delay.End();
        }
        public bool VALBERIOBtn2ActionOnly()
        {
            return true;
        }
        /// <summary>
        /// Returns true when validation passed, whether or not the action then allowed the reset.
        /// </summary>
        public bool VALBERIOBtn2Up()
        {
            if (VALBERIOBtn2ValidateOnly())
            {
                if (VALBERIOBtn2ActionOnly())
                {
                    VALBERIOBtn2ResetOnly();
                }
                return true;
            }
            return false;
        }
        public bool VALBERIOBtn3ValidateOnly()
        {
            if (Delay.Invalid(3)) { return false; }
            m_valberioButtons[2].BtnDown();
            GHelper.DoEvents();
            return true;
        }
        public void VALBERIOBtn3ResetOnly()
        {
            m_valberioButtons[2].BtnUp();
            Delay.End();
        }
        public void VALBERIOBtn3ActionOnly()
        {
        }
        /// <summary>
        /// Button 3 always resets after its action once validation passes.
        /// </summary>
        public bool VALBERIOBtn3Up()
        {
            if (VALBERIOBtn3ValidateOnly())
            {
                VALBERIOBtn3ActionOnly();
                VALBERIOBtn3ResetOnly();
                return true;
            }
            return false;
        }
        #endregion VALBERIOBtn Down / Validate / Reset / Action / Up

        #region OtherFunctions
        /// <summary>
        /// Shows the persistent field's trimmed text as the title, or falls back to the app's
        /// FriendlyName when there is no persistent field or it is blank.
        /// </summary>
        public void SetTitle()
        {
            string f;
            if (_persistentField != null)
            {
                string t = _persistentField.Text.Trim();
                if (t != "")
                {
                    f = t;
                }
                else
                {
                    f = m_appTitle;
                }
            }
            else
            {
                f = m_appTitle;
            }
            m_lblTitle.Text = f;
        }
        public void SetTitle(string status)
        {
            m_lblTitle.Text = status;
        }
        /// <summary>
        /// Relabels the three buttons for the current mode, and does nothing with fewer than three.
        /// In Standard mode, button 1 shows the database row count and button 3 reads VIEW only
        /// with a database and a grid. Otherwise button 3 keeps its text. An unknown mode throws.
        /// </summary>
        public void SetVALBERIOButtons(bool isJourneys)
        {
            if (m_valberioButtons.Count < 3) { return; }
            switch (m_mode)
            {
                case AppState.Standard:
                    if (DbIsConnected)
                    {
                        m_valberioButtons[0].CountMode = true;
                        m_valberioButtons[0].SetCountData(DB.RowCount);
                        if (_grid != null)
                        {
                            m_valberioButtons[2].Text = Lang.Get("VIEW");
                        }
                    }
                    m_valberioButtons[1].Text = Lang.Get("HOME");
                    break;
                case AppState.View:
                    m_valberioButtons[0].CountMode = true;
                    m_valberioButtons[0].SetCountData("0");
                    m_valberioButtons[1].Text = Lang.Get("back_upper");
                    m_valberioButtons[2].Text = Lang.Get("edit_upper");
                    break;
                case AppState.Edit:
                    m_valberioButtons[0].CountMode = false;
                    m_valberioButtons[0].Text = Lang.Get("delete_upper");
                    m_valberioButtons[1].Text = Lang.Get("back_upper");
                    m_valberioButtons[2].Text = Lang.Get("save_upper");
                    break;
                default:
                    throw new Exception("Mode not set!");
            }
        }
        #endregion OtherFunctions

        #region TextBox Events
        private void IFocusField_LostFocus(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// A radio button is mapped to its parent group, so the stored index always points at an
        /// entry of _focusFields. A group that gains focus with no selection gets its first option
        /// selected.
        /// </summary>
        private void IFocusField_GotFocus(object sender, EventArgs e)
        {
            IFocusField tbx = sender as IFocusField;
            if (tbx != null)
            {
                if (!(sender is ITextBoxPlus))
                {
                    IRadioButtonPlus rbx = sender as IRadioButtonPlus;
                    if (rbx != null)
                    {
                        tbx = CntlHelp.GetParent(rbx) as IFocusField;
                    }
                    else
                    {
                        IRBtnGroupBox rbg = sender as IRBtnGroupBox;
                        if (rbg != null && rbg.NeedData())
                        {
                            rbg.SelectedIndex = 0;
                        }
                    }
                }
                m_lastFocusedIndex = tbx.FocusIndex;
                if (_focusFields.Count == m_lastFocusedIndex
                    && (_focusFields[m_lastFocusedIndex].Tag as FieldInfo).CntrlType == ControlType.TEXTBOX_OUTPUT)
                {
                    m_lastFocusedIndex--;
                }
                // MoveTo asks the view to bring the focused control into sight.
                MoveTo(tbx);
            }
        }
        private void IFocusField_SoftKeyboardEnter()
        {
        }
        #endregion TextBox Events

        #region Arrow Keys
        /// <summary>
        /// The first Up press inside a text box moves the caret to the start. The next press moves
        /// to the closest enabled field above and selects all of its text if it is a text box.
        /// Arrows are ignored in View mode, while Delay blocks input, and on radio groups.
        /// </summary>
        public void UpPressed()
        {
            if (Delay.Yes || m_mode == AppState.View) { return; }
            if (m_lastFocusedIndex >= 0)
            {
                IFocusField current = _focusFields[m_lastFocusedIndex];
                ITextBoxPlus txt1 = current as ITextBoxPlus;
                if (txt1 != null)
                {
                    // For example, with the caret at 5, the first Up sets it to 0. A second Up,
                    // with the caret at 0 and nothing selected, moves to the previous field.
                    if (txt1.SelectionStart != 0 || txt1.SelectionLength != 0 || !txt1.IsFocused)
                    {
                        txt1.SelectionStart = 0;
                        txt1.SelectionLength = 0;
                        txt1.FieldFocus();
                        return;
                    }
                }
                else if (current is IRBtnGroupBox) { return; }
                for (int i = m_lastFocusedIndex - 1; i >= 0; i--)
                {
                    current = _focusFields[i];
                    if (current.Enabled)
                    {
                        current.FieldFocus();
                        txt1 = current as ITextBoxPlus;
                        if (txt1 != null)
                        {
                            txt1.SelectAll();
                            break;
                        }
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// The first Down press selects all text in the current box. The next press moves to the
        /// closest enabled field below. Nothing happens on the last field.
        /// </summary>
        public void DownPressed()
        {
            if (Delay.Yes || m_mode == AppState.View) { return; }
            if (m_lastFocusedIndex >= 0)
            {
                IFocusField current = _focusFields[m_lastFocusedIndex];
                ITextBoxPlus txt1 = current as ITextBoxPlus;
                if (txt1 != null)
                {
                    if (txt1.SelectionLength != txt1.Text.Length || !txt1.IsFocused)
                    {
                        txt1.FieldFocus();
                        txt1.SelectAll();
                        return;
                    }
                }
                else if (current is IRBtnGroupBox) { return; }
                if (m_lastFocusedIndex < _focusFields.Count - 1)
                {
                    for (int i = m_lastFocusedIndex + 1; i < _focusFields.Count; i++)
                    {
                        current = _focusFields[i];
                        if (current.Enabled)
                        {
                            current.FieldFocus();
                            txt1 = current as ITextBoxPlus;
                            if (txt1 != null)
                            {
                                txt1.SelectAll();
                                break;
                            }
                            return;
                        }
                    }
                }
            }
        }
        #endregion Arrow Keys

        /// <summary>
        /// Returns 0 before Start has stored a view.
        /// </summary>
        public int PageCount { get { if (_av != null) { return _av.PageCount(); } return 0; } }
        public void MoveTo(object o)
        {
            if (_av != null) { _av.MoveTo(o); }
        }
        public void Scanned(string barcode)
        {
        }
        /// <summary>
        /// Enter in Standard mode advances focus. Every other key is handled inside
        /// KeyPressed_ReturnTrueIfReady.
        /// </summary>
        public void KeyPressPreview(char c)
        {
            if (KeyPressed_ReturnTrueIfReady(c))
            {
                FocusOnNextField();
            }
        }
        /// <summary>
        /// Double-clicking button 1 in Standard mode clears all fields, locked ones included.
        /// </summary>
        private void valberioButton1_DoubleClick(object sender, EventArgs e)
        {
            if (m_mode == AppState.Standard)
            {
                ForceResetFields();
            }
        }

        #region InitField
        /// <summary>
        /// Sorts each top-level control by type. Buttons with a Tag are collected and colored, the
        /// grid is kept, and the label tagged "t" becomes the title. Panels are expanded into
        /// fields. TabStop is cleared on every control, and InitTextBoxPlus and InitRBField turn it
        /// back on for panels that hold inputs.
        /// </summary>
        private void InitControl(IControl cntrl, IAppView app, bool autogen)
        {
            cntrl.TabStop = false;
            IAMLButton amlbtn = cntrl as IAMLButton;
            if (amlbtn != null)
            {
                if (amlbtn.Tag == null) { return; }
                m_valberioButtons.Add(amlbtn);
                amlbtn.SetBtnColors(_appInfo.RGBMain, Draw.GetFontColor(_appInfo.RGBMain), _appInfo.RGBSelect);
                return;
            }

            IDataGridEx dgrid = cntrl as IDataGridEx;
            if (dgrid != null)
            {
                if (_appInfo.Fields7 == null) { return; }
                // The grid is kept only when AppInfo has a field list.
                _grid = dgrid;
                (_grid as Console.Common.DashUI.DataGridEx).CaptionBackColor = _appInfo.RGBSelect;
                dgrid.BringToFront();
                return;
            }

            ILabelEx title = cntrl as ILabelEx; // is it the titleLabel?
            if (title != null)
            {
                if (title.Tag == null || title.Tag.ToString() != "t") { return; }
                m_appTitle = _appInfo.FriendlyName;
                title.Text = m_appTitle;
                title.BackColor = _appInfo.RGBMain;
                title.ForeColor = Draw.GetFontColor(_appInfo.RGBMain);
                title.Visible = true;
                m_lblTitle = title;
                return;
            }

            IPanelEx ipanel = cntrl as IPanelEx;

            // Controls that are not panels, or apps without fields, stop here unless Driver is one
            // of the three named values.
            if (ipanel == null || _appInfo.Fields7.Count == 0)
            {
                if (_appInfo.Driver != "ShipReceive" && _appInfo.Driver != "Count" && _appInfo.Driver != "Send")
                {
                    return;
                }
            }

            // Picture boxes are unlocked and gathered before any field is bound, so
            // InitTextBoxPlus can pair text boxes with them whatever their order in the panel.
            List<IControl> panelList = CntlHelp.GetIControls(ipanel);
            List<IPictureBoxPlus> pbxPlusList = new List<IPictureBoxPlus>();
            foreach (IControl cntrl2 in panelList)
            {
                IPictureBoxPlus pbx = cntrl2 as IPictureBoxPlus;
                if (pbx != null)
                {
                    pbx.Lock(false);
                    pbxPlusList.Add(pbx);
                }
            }

            foreach (IControl cntrl2 in panelList)
            {
                InitField(cntrl2, ipanel, pbxPlusList);
            }
        }
        /// <summary>
        /// Needs at least three buttons. They are sorted by numeric Tag and only the first three
        /// are kept: tags 3, 1, 2, 4 become 1, 2, 3.
        /// </summary>
        private void InitVALBERIOButtons(bool handleEvents)
        {
            if (m_valberioButtons.Count < 3) { return; }
            m_valberioButtons = m_valberioButtons.OrderBy(x => Convert.ToInt32(x.Tag)).ToList<IAMLButton>();

            if (m_valberioButtons.Count > 3)
            {
                m_valberioButtons = new List<IAMLButton>() { m_valberioButtons[0], m_valberioButtons[1], m_valberioButtons[2] };
            }

            SetVALBERIOButtons((_appInfo.Driver == "ShipReceive" || _appInfo.Driver == "Count"));
            // Button 2 gets press handlers whenever events are handled. Button 1 needs a database
            // connection, and button 3 needs both a connection and a grid. Buttons whose feature
            // is missing have their text blanked, whether or not events are wired.
            if (handleEvents)
            {
                m_valberioButtons[1].Pressed += new EventHandler((object s, EventArgs e) => { VALBERIOBtn2Down(); });
                m_valberioButtons[1].Released += new EventHandler((object s, EventArgs e) => { VALBERIOBtn2Up(); });
                if (DbIsConnected)
                {
                    m_valberioButtons[0].Pressed += new EventHandler((object s, EventArgs e) => { VALBERIOBtn1Down(); });
                    m_valberioButtons[0].Released += new EventHandler((object s, EventArgs e) => { VALBERIOBtn1Up(); });

                    if (_grid != null)
                    {
                        m_valberioButtons[2].Pressed += new EventHandler((object s, EventArgs e) => { VALBERIOBtn3Down(); });
                        m_valberioButtons[2].Released += new EventHandler((object s, EventArgs e) => { VALBERIOBtn3Up(); });
                        m_valberioButtons[2].Click += ControlLogic_Click;
                        m_valberioButtons[2].DoubleClick += ControlLogic_DoubleClick;
                    }
                    else
                    {
                        m_valberioButtons[2].Text = "";
                    }
                }
                else
                {
                    m_valberioButtons[0].Text = "";
                    m_valberioButtons[2].Text = "";
                }
            }
            else
            {
                if (!DbIsConnected)
                {
                    m_valberioButtons[0].Text = "";
                    m_valberioButtons[2].Text = "";
                }
                else if (_grid == null)
                {
                    m_valberioButtons[2].Text = "";
                }
            }

            // The double-click reset on button 1 is attached in every case, even when its other
            // events are not handled.
            m_valberioButtons[0].DoubleClick += new EventHandler(valberioButton1_DoubleClick);
        }
        void ControlLogic_DoubleClick(object sender, EventArgs e)
        {
        }
        void ControlLogic_Click(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// A control's Tag holds the 1-based position of its field in Fields7, so Tag 3 binds
        /// Fields7[2]. After the lookup, Tag is replaced with the FieldInfo itself, which all later
        /// handlers read. Controls without a Tag are skipped.
        /// </summary>
        private bool InitField(IControl c, IPanelEx p, List<IPictureBoxPlus> pList)
        {
            if (c is IPictureBoxPlus) { return true; } // Skip lock buttons.

            if (c.Tag == null) { return false; }

            FieldInfo f = _appInfo.Fields7[Convert.ToInt32(c.Tag) - 1];
            ILabelEx lex = c as ILabelEx;
            if (lex != null)
            {
                lex.Text = f.DisplayName;
                return true;
            }

            ICaptureField icf = c as ICaptureField;
            // If several fields are INCREMENT or PERSISTENT, the last one bound wins.
            if (f.DefaultValType == DefaultValType.INCREMENT) { _incrementField = icf; }
            if (f.FlagsAreSet(FieldFlags.PERSISTENT)) { _persistentField = icf; }
            if (f.CaptureOrder != 0) { m_captureFields.Add(icf); }

            // For ILabelEx controls, Tag is left unchanged because they return before this line.
            c.Tag = f;

            ITextBoxPlus tbx = c as ITextBoxPlus;
            if (tbx != null)
            {
                return InitTextBoxPlus(tbx, f, p, pList);
            }
            
            ILabelPlus lpp = c as ILabelPlus;
            if (lpp != null)
            {
                return InitLabelPlus(lpp, f);
            }

            ITextOnlyPlus top = c as ITextOnlyPlus;
            if (top != null)
            {
                return InitTextOnlyPlus(top, f);
            }

            IRBtnGroupBox rbg = c as IRBtnGroupBox;
            if (rbg != null)
            {
                return InitRBField(rbg, f, p);
            }

            return false;
        }
        /// <summary>
        /// A TIMESTAMP label gets its first time text at once and joins the list the timer
        /// refreshes. The FOCUSABLE flag decides whether the label can take focus or is only reset.
        /// </summary>
        private bool InitLabelPlus(ILabelPlus lp, FieldInfo f)
        {
            if (f.DefaultValType == DefaultValType.TIMESTAMP)
            {
                if (m_tsFields == null) { m_tsFields = new List<ILabelPlus>(); }
                m_tsFields.Add(lp);
                lp.Text = System.DateTime.Now.ToString(f.DefaultValue);
            }

            if (f.FlagsAreSet(FieldFlags.FOCUSABLE))
            {
                _focusFields.Add(lp);
                lp.GotFocus += new EventHandler(IFocusField_GotFocus);
            }
            else
            {
                _nonFocusFields.Add(lp);
            }

            if (f.DefaultValType == DefaultValType.AUTO ||
                f.DefaultValType == DefaultValType.INCREMENT)
            {
                lp.Text = f.DefaultValue;
            }

            return true;
        }
        private bool InitTextOnlyPlus(ITextOnlyPlus txt, FieldInfo f)
        {
            if (f.FlagsAreSet(FieldFlags.FOCUSABLE))
            {
                _focusFields.Add(txt);
                txt.GotFocus += new EventHandler(IFocusField_GotFocus);
            }
            else
            {
                _nonFocusFields.Add(txt);
            }

            if (f.DefaultValType == DefaultValType.AUTO ||
                f.DefaultValType == DefaultValType.INCREMENT)
            {
                txt.Text = f.DefaultValue;
            }

            return true;
        }
        /// <summary>
        /// DefaultValue lists the options separated by '|': "Yes|No" gives two radio buttons. The
        /// focus handler passed in makes every button report to IFocusField_GotFocus.
        /// </summary>
        private bool InitRBField(IRBtnGroupBox rb, FieldInfo f, IControl panel)
        {
            panel.TabStop = true;
            _focusFields.Add(rb);
            rb.SetRadioButtons(f.DefaultValue.Split('|'), f, new EventHandler(IFocusField_GotFocus));
            return true;
        }
        /// <summary>
        /// NONVISABLE fields get an off-screen object so their values are still captured and reset.
        /// TIMESTAMP fields keep their format, FIRST fields use a lookup type, and other fields
        /// start with DefaultValue for AUTO and INCREMENT.
        /// </summary>
        private void InitHiddenFields()
        {
            foreach (FieldInfo f in _appInfo.Fields7)
            {
                if (f.CntrlType == ControlType.NONVISABLE)
                {
                    HiddenFieldBase ft;
                    if (f.DefaultValType == DefaultValType.TIMESTAMP)
                    {
                        // The timestamp format comes from DefaultValue, as it does for visible
                        // timestamp labels.
                        ft = new HiddenTSField();
                        (ft as HiddenTSField).TSFormat = f.DefaultValue;
                    }
                    else if (f.DefaultValType == DefaultValType.FIRST)
                    {
                        ft = new HiddenLookupField();
                    }
                    else
                    {
                        ft = new HiddenFieldBase();
                        if (f.DefaultValType == DefaultValType.AUTO ||
                            f.DefaultValType == DefaultValType.INCREMENT)
                        {
                            ft.Text = f.DefaultValue;
                        }
                    }
                    if (f.FlagsAreSet(FieldFlags.PERSISTENT))
                    {
                        // A hidden PERSISTENT field replaces any visible one recorded earlier,
                        // since hidden fields are added after all visible ones.
                        _persistentField = ft;
                    }
                    ft.Tag = f;
                    m_captureFields.Add(ft);
                    _nonFocusFields.Add(ft);
                }
            }
        }

        /// <summary>
        /// Sorting is stable, so fields with equal DisplayOrder keep their binding order.
        /// FocusIndex is then set to the sorted position, which the focus handler and LockField
        /// rely on. Capture fields are sorted separately by CaptureOrder.
        /// </summary>
        private void OrderAllFieldLists()
        {
            _nonFocusFields = _nonFocusFields.OrderBy(x => (x.Tag as FieldInfo).DisplayOrder).ToList<ICaptureField>();
            _focusFields = _focusFields.OrderBy(x => (x.Tag as FieldInfo).DisplayOrder).ToList<IFocusField>();

            for (int i = 0; i < _focusFields.Count; i++)
            {
                _focusFields[i].FocusIndex = i;
            }

            if (m_tsFields != null)
            {
                m_tsFields = m_tsFields.OrderBy(x => (x.Tag as FieldInfo).DisplayOrder).ToList<ILabelPlus>();
            }

            m_captureFields = m_captureFields.OrderBy(x => (x.Tag as FieldInfo).CaptureOrder).ToList<ICaptureField>();
        }
        #endregion

        /// <summary>
        /// Clears a pending button number recorded by a Down call, when there is one.
        /// </summary>
        public void CntrlMouseMove()
        {
            if (Delay.Btn == 0) { return; }
            Delay.Btn = 0;
        }
    }
}

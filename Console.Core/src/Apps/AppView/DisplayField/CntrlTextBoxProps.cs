/*
 * A WinForms user control that edits the text-input settings of one FieldInfo.
 * SetIncomingFieldProps copies a field's settings into the checkboxes, radio buttons, combo boxes
 * and numeric spinners, and CommitFieldProps writes the control state back into a field. The
 * handlers and both of those methods share m_ignoreEvents, so that programmatic changes can skip
 * the handlers' cascading enable and check logic. A hidden field and the "None" input type each
 * disable a group of controls, and ReadOnly and rbtnNone_CheckedChanged keep those groups in step.
 * The lookup-column list is filled in the constructor from the current application's first lookup
 * file, before any field is loaded.
 */
namespace Console.Core.Apps.AppView.DisplayField {
   using Console.Core.Apps.Messaging;
   using Console.Core.Sync.Tools;
   using Console.Common;
   using Console.Model;
   using System;
   using System.Collections.Generic;
   using System.ComponentModel;
   using System.Drawing;
   using System.Windows.Forms;

   internal class CntrlTextBoxProps : UserControl, IFieldProperties
   {
      /// <summary>
      /// While true, every handler returns at once, so values set from code do not start the
      /// handlers' enable and check cascades.
      /// </summary>
      private bool m_ignoreEvents;
      /// <summary>
      /// The field most recently passed to SetIncomingFieldProps. EnableLookup reads its
      /// DefaultValType, so it has to be set before EnableLookup runs.
      /// </summary>
      private FieldInfo m_currentField;
      /// <summary>
      /// Pattern returned by the custom-characters dialog. It is kept across combo changes and is
      /// written to AllowedChars_Str on commit only when the last combo item is selected.
      /// </summary>
      private string _customAllowedChars;
      /// <summary>
      /// Combo index restored when the custom-characters dialog is cancelled.
      /// </summary>
      private int _lastAllowedCharsIndex;
      /// <summary>
      /// Placeholder that sits at index 0 of the lookup combo whenever columns exist. It is
      /// committed as an empty default value.
      /// </summary>
      private const string SELECT_LOOKUP_COLUMN = "Select Column";
      private IContainer components;
      private Label lblAllowChars;
      private Label lblCharCase;
      private Label lblMinLength;
      private NumericUpDown nudMinLength;
      private NumericUpDown nudMaxLength;
      private Label lblMaxLength;
      private Label lblFieldLength;
      private CheckBox cbxLockable;
      private CheckBox cbxLockOnEntry;
      private TextBox tbxUseValue;
      private ComboBox cmbAllowChars;
      private ComboBox cmbCharacterCase;
      private ComboBox cmbBoxSize;
      private CheckBox cbxTextValue;
      private RadioButton rbtnScanOnly;
      private RadioButton rbtnKeyOnly;
      private RadioButton rbtnKeyAndScan;
      private CheckBox cbxHidden;
      private GroupBox groupBox1;
      private GroupBox groupBox2;
      private GroupBox groupBox3;
      private ComboBox cmbLookupColumn;
      private CheckBox cbxLookupColumn;
      private RadioButton rbtnNone;
      private CheckBox cbxAllowDup;
      private CheckBox cbxRequireKeypress;
      private CheckBox cbxPersistent;

      public CntrlTextBoxProps() {
         InitializeComponent();
         // Runs after InitializeComponent because it fills cmbLookupColumn, which must already
         // exist.
         SetLookupColumns();
      }

      public void SetIncomingFieldProps(FieldInfo field) {
         // A null field is replaced by a new field with InitField defaults. That instance lives
         // only in m_currentField, because the parameter is not passed by ref.
         if (field == null) {
            field = new FieldInfo();
            CntrlTextBoxProps.InitField(field);
         }

         m_ignoreEvents = true;       // Turn off UI events.
         m_currentField = field;     // So we can find out the AppsInfo, for example.

         // Hide all these, then re-enable as appropriate.
         GHelp.ResetChildControls(this, true);
         tbxUseValue.Enabled = false;
         cmbLookupColumn.Enabled = false;

         // Events are switched back on here so that checking cbxTextValue or cbxLookupColumn below
         // runs their handlers when the state changes, and those handlers enable tbxUseValue or
         // cmbLookupColumn to match.
         m_ignoreEvents = false;    // Turn events on for lookup UI.

         EnableLookup();            // Sets UI based on allowed-to-use.

         cbxAllowDup.Checked = field.FlagsAreSet(FieldFlags.AllowDup);

         if(field.CntrlType == ControlType.Hidden) {                       // Hidden Field

            ReadOnly(true);

            cbxHidden.Checked = true;

            if(field.DefaultValType == DefaultValType.TextBox) {         // Default is text.
               cbxTextValue.Checked = true;
               tbxUseValue.Text = field.DefaultValue;
            } else if(field.DefaultValType == DefaultValType.Lookup) {   // Default is a lookup col.
               cbxLookupColumn.Checked = true;
               // IndexOf returns -1 when the stored column is not in the list. With a non-empty
               // list this falls back to 0, the placeholder. For example, a stored column missing
               // from the list shows "Select Column". With an empty list, -1 leaves nothing
               // selected.
               int indx = cmbLookupColumn.Items.IndexOf(field.DefaultValue);
               if(indx == -1 && cmbLookupColumn.Items.Count > 0)
                  indx = 0;               // Choose Lookup - off
               cmbLookupColumn.SelectedIndex = indx;
            }

            cbxRequireKeypress.Enabled = false;

         } else {

            // Checking rbtnNone, or moving off it, runs rbtnNone_CheckedChanged, which enables or
            // disables the length, lock and character controls.
            if(field.AllowedInput == AllowedInputType.KeyboardOnly)
               rbtnKeyOnly.Checked = true;
            else if(field.AllowedInput == AllowedInputType.ScannerOnly)
               rbtnScanOnly.Checked = true;
            else if(field.AllowedInput == AllowedInputType.KeyboardAndScanner)
               rbtnKeyAndScan.Checked = true;
            else
               rbtnNone.Checked = true;

            // Events are off here so that selecting the "Custom..." item from code does not open
            // the custom-characters dialog.
            m_ignoreEvents = true;
            // Handle if user entered a custom allowable chars list...
            if((int)(field.AllowedChars) == 255) {
               // Set to the last "Custom..." item.
               cmbAllowChars.SelectedIndex = cmbAllowChars.Items.Count - 1;
               _customAllowedChars = field.AllowedChars_Str;
            } else
               cmbAllowChars.SelectedIndex = (int)field.AllowedChars;
            _lastAllowedCharsIndex = cmbAllowChars.SelectedIndex;

            m_ignoreEvents = false;

            // The enum value is the index into "As-Entered", "Upper", "Lower".
            cmbCharacterCase.SelectedIndex = (int)field.CharCase;

            // Text-box and scan-box variants of the same size share one index from 0 to 3. On
            // commit, the input type decides which variant is written back. Any other control type
            // throws.
            switch(field.CntrlType) {
               case ControlType.SmallTextBox:
                  cmbBoxSize.SelectedIndex = 0;
                  break;

               case ControlType.TextBox:
                  cmbBoxSize.SelectedIndex = 1;
                  break;

               case ControlType.LargeTextBox:
                  cmbBoxSize.SelectedIndex = 2;
                  break;

               case ControlType.XLargeTextBox:
                  cmbBoxSize.SelectedIndex = 3;
                  break;


               case ControlType.SmallScanBox:
                  cmbBoxSize.SelectedIndex = 0;
                  break;

               case ControlType.ScanBox:
                  cmbBoxSize.SelectedIndex = 1;
                  break;

               case ControlType.LargeScanBox:
                  cmbBoxSize.SelectedIndex = 2;
                  break;

               case ControlType.XLargeScanBox:
                  cmbBoxSize.SelectedIndex = 3;
                  break;

               default:
                  throw (new Exception("Not supported"));
            }

            if(field.DefaultValType == DefaultValType.TextBox) {         // Default is text.
               cbxTextValue.Checked = true;
               tbxUseValue.Text = field.DefaultValue;
            } else if(field.DefaultValType == DefaultValType.Lookup) {   // Default is a lookup col.
               cbxLookupColumn.Checked = true;
               int indx = cmbLookupColumn.Items.IndexOf(field.DefaultValue);
               if(indx == -1 && cmbLookupColumn.Items.Count > 0)
                  indx = 0;               // Choose Lookup - off
               cmbLookupColumn.SelectedIndex = indx;
            }

            // Lockable maps to the lock-on-entry box and UnLockedOnEntry to the lockable box, and
            // CommitFieldProps reverses this mapping. Checking lock-on-entry with events on also
            // checks lockable through its handler.
            if(field.LockType == LockType.Lockable) {

               cbxLockOnEntry.Checked = true;

            } else if(field.LockType == LockType.UnLockedOnEntry) {
               cbxLockable.Checked = true;
            }

            // NumericUpDown throws when a value lies outside its range, which is 1 to 255 for max
            // and 0 to 255 for min.
            nudMaxLength.Value = field.MaxLength;
            nudMinLength.Value = field.MinLength;


            // Require-keypress can be edited only when the input type is None.
            if(field.AllowedInput != AllowedInputType.None) {
               cbxRequireKeypress.Enabled = false;
            } else {
               cbxRequireKeypress.Checked = field.FlagsAreSet(FieldFlags.RequireKeypress);
            }

            cbxPersistent.Checked = field.FlagsAreSet(FieldFlags.Persistent);
         }

         m_ignoreEvents = false;
      }



      /// <summary>
      /// Writes the control state into field and always returns true. The ref parameter is never
      /// reassigned.
      /// </summary>
      public bool CommitFieldProps(ref FieldInfo field) {
         field.SetFlags(FieldFlags.AllowDup, cbxAllowDup.Checked);

         // A hidden field takes neutral input settings, is not lockable and has both lengths set
         // to 0.
         if(cbxHidden.Checked) {

            // Hidden Field.

            field.AllowedChars = AllowedCharType.Any;
            field.AllowedInput = AllowedInputType.None;
            field.CharCase = CharCaseType.AsEntered;
            field.CntrlType = ControlType.Hidden;

            if(cbxLookupColumn.Checked) {  // Default Value is a Lookup Column.
               field.DefaultValType = DefaultValType.Lookup;
               // SelectedItem is null when nothing is selected, and that becomes an empty string.
               string str = (string)cmbLookupColumn.SelectedItem ?? "";
               if(str == SELECT_LOOKUP_COLUMN)
                  str = "";
               field.DefaultValue = str;
            } else if(cbxTextValue.Checked) {  // Default Value is plain text.
               field.DefaultValType = DefaultValType.TextBox;
               field.DefaultValue = tbxUseValue.Text.Trim();
            } else if(field.DefaultValType != DefaultValType.LastValue_plusInc) {
               field.DefaultValType = DefaultValType.Disabled;
               field.DefaultValue = "";
            }

            field.SetFlags(FieldFlags.RequireKeypress, false);

            field.LockType = LockType.NotLockable;
            field.MaxLength = 0;
            field.MinLength = 0;

         } else {       // Non-hidden text-input control.
            // The last combo item means the custom pattern is used. Otherwise the index is cast
            // back to the enum, mirroring the load step.
            if(cmbAllowChars.SelectedIndex == cmbAllowChars.Items.Count - 1)
               field.AllowedChars_Str = _customAllowedChars;
            else
               field.AllowedChars = (AllowedCharType)(byte)cmbAllowChars.SelectedIndex;

            if(rbtnKeyOnly.Checked)
               field.AllowedInput = AllowedInputType.KeyboardOnly;
            else if(rbtnScanOnly.Checked)
               field.AllowedInput = AllowedInputType.ScannerOnly;
            else if(rbtnKeyAndScan.Checked)
               field.AllowedInput = AllowedInputType.KeyboardAndScanner;
            else
               field.AllowedInput = AllowedInputType.None;

            field.CharCase = (CharCaseType)(byte)cmbCharacterCase.SelectedIndex;

            // In below sizes, no need to check if cbx is checked, because the properties-UI is disable, so either way it's default Value text.

            if(field.AllowedInput == AllowedInputType.None) {	// No input type.
               switch(cmbBoxSize.SelectedIndex) {
                  case 0:
                     field.CntrlType = ControlType.SmallScanBox;
                     break;
                  case 1:
                     field.CntrlType = ControlType.ScanBox;
                     break;
                  case 2:
                     field.CntrlType = ControlType.LargeScanBox;
                     break;
                  case 3:
                     field.CntrlType = ControlType.XLargeScanBox;
                     break;
                  default:
                     throw (new Exception("Not supported"));
               }

               // Require Keypress
               field.SetFlags(FieldFlags.RequireKeypress, cbxRequireKeypress.Checked);

            } else {						// Keyboard and/or Scanner input.
               switch(cmbBoxSize.SelectedIndex) {
                  case 0:
                     field.CntrlType = ControlType.SmallTextBox;
                     break;
                  case 1:
                     field.CntrlType = ControlType.TextBox;
                     break;
                  case 2:
                     field.CntrlType = ControlType.LargeTextBox;
                     break;
                  case 3:
                     field.CntrlType = ControlType.XLargeTextBox;
                     break;
                  default:
                     throw (new Exception("Not supported"));
               }

               // Require Keypress fixed true--we have a scan field so it must be keyed off first.
               field.SetFlags(FieldFlags.RequireKeypress, true);
            }

            // In this branch the text box is checked before the lookup box, while the hidden
            // branch checks them the other way round.
            if(cbxTextValue.Checked) {  // Default Value is plain text.
               field.DefaultValType = DefaultValType.TextBox;
               field.DefaultValue = tbxUseValue.Text.Trim();
            } else if(cbxLookupColumn.Checked) {  // Default Value is a Lookup Column.
               field.DefaultValType = DefaultValType.Lookup;
               string str = (string)cmbLookupColumn.SelectedItem ?? "";
               if(str == SELECT_LOOKUP_COLUMN)
                  str = "";
               field.DefaultValue = str;
            } else if(field.DefaultValType != DefaultValType.LastValue_plusInc) {
               field.DefaultValType = DefaultValType.Disabled;
               field.DefaultValue = "";
            }

            if(cbxLockOnEntry.Checked)
               field.LockType = LockType.Lockable;
            else if(cbxLockable.Checked)
               field.LockType = LockType.UnLockedOnEntry;
            else
               field.LockType = LockType.NotLockable;

            // The casts fit because both spinners stop at 255.
            field.MaxLength = (byte)(nudMaxLength.Value);
            field.MinLength = (byte)(nudMinLength.Value);

            field.SetFlags(FieldFlags.Persistent, cbxPersistent.Checked);
         }

         // A display name that the helper flags is replaced with the next generated "Field" name.
         if(DFHelper.NeedsDefaultDisplayName(field.DisplayName, "Field")) {
            field.DisplayName = CntrlScreenView._GetNextDefaultDisplayName("Field");
         }

         return (true);
      }

      /// <summary>
      /// Defaults for a new field. A MaxLength of 50 matches the designer's starting value for
      /// nudMaxLength.
      /// </summary>
      public static void InitField(FieldInfo field) {         // Initialize a brand new field.

         field.AllowedChars = AllowedCharType.Any;
         field.AllowedInput = AllowedInputType.KeyboardAndScanner;
         field.CharCase = CharCaseType.AsEntered;
         field.CntrlType = ControlType.TextBox;
         field.DefaultValType = DefaultValType.Disabled;
         field.DefaultValue = "";

         // Allow Dup, Require Keypress.
         field.Flags = FieldFlags.AllowDup | FieldFlags.RequireKeypress;
         field.LockType = LockType.NotLockable;
         field.MaxLength = 50;
         field.MinLength = 0;
      }



      /// <summary>
      /// The text and lookup defaults exclude each other. Unchecking text calls EnableLookup, which
      /// re-enables the lookup box only when columns exist and the default type is not
      /// LastValue_plusInc.
      /// </summary>
      private void cbxUseValue_CheckedChanged(object sender, EventArgs e) {
         if(m_ignoreEvents)
            return;

         if(cbxTextValue.Checked) {
            tbxUseValue.Enabled = true;
            cbxLookupColumn.Enabled = false;
         } else {
            tbxUseValue.Enabled = false;

            EnableLookup();
         }
      }

      /// <summary>
      /// Checking lookup enables its combo and locks the text checkbox, and unchecking restores
      /// both.
      /// </summary>
      private void cbxLookupColumn_CheckedChanged(object sender, EventArgs e) {
         if(m_ignoreEvents)
            return;

         if(cbxLookupColumn.Checked) {
            cmbLookupColumn.Enabled = true;
            cbxTextValue.Enabled = false;
         } else {
            cmbLookupColumn.Enabled = false;
            cbxTextValue.Enabled = true;
         }
      }


      /// <summary>
      /// Hiding suppresses events while ReadOnly clears the lock boxes and require-keypress is
      /// forced off. Unhiding enables require-keypress again only when the input type is None.
      /// </summary>
      private void cbxHidden_CheckedChanged(object sender, EventArgs e) {
         if(m_ignoreEvents)
            return;

         // Just "hide" the irrelevant props;  since hidden = read only, the props disabled UI should completely hide.
         if(cbxHidden.Checked) {
            m_ignoreEvents = true;

            ReadOnly(true);

            cbxRequireKeypress.Enabled = false;
            cbxRequireKeypress.Checked = false;
         } else {
            ReadOnly(false);

            cbxRequireKeypress.Enabled = rbtnNone.Checked;
         }

         m_ignoreEvents = false;
      }


      /// <summary>
      /// Together with cbxLockable_CheckedChanged, this keeps the rule that lock-on-entry implies
      /// lockable.
      /// </summary>
      private void cbxLockOnEntry_CheckedChanged(object sender, EventArgs e) {
         if(m_ignoreEvents)
            return;

         if(cbxLockOnEntry.Checked) {
            cbxLockable.Checked = true;
         }
      }

      private void cbxLockable_CheckedChanged(object sender, EventArgs e) {
         if(m_ignoreEvents)
            return;

         if(!cbxLockable.Checked) {
            cbxLockOnEntry.Checked = false;
         }
      }


      /// <summary>
      /// The whole default-value group is disabled for LastValue_plusInc defaults. Otherwise the
      /// lookup checkbox is enabled only when the column list has items.
      /// </summary>
      private void EnableLookup() {
         if(m_currentField.DefaultValType != DefaultValType.LastValue_plusInc) {
            groupBox2.Enabled = true;
            if(cmbLookupColumn.Items.Count > 0) {
               cbxLookupColumn.Enabled = !(m_currentField.DefaultValType == DefaultValType.LastValue_plusInc);
            } else {
               cbxLookupColumn.Enabled = false;
            }
         } else {
            groupBox2.Enabled = false;
         }
      }

      /// <summary>
      /// Uses the column list of the first lookup file only. With no lookup files, or a null column
      /// array, the combo stays empty and no placeholder is added.
      /// </summary>
      private void SetLookupColumns() {
         cmbLookupColumn.Items.Clear();

         List<LookupFileEx> lfList = Manager.CurrentAppInfo.LookupFiles;

         if(lfList.Count > 0) {
            // We just use what's in the first Lookup file.  It's all the same across all Lookup files per application.

            // Populate the lookup columns.
            string[] cols = lfList[0].GetColumnsAsArray();
            if(cols != null) {
               // Insert a "Select" thingy.
               cmbLookupColumn.Items.Add(SELECT_LOOKUP_COLUMN);
               for(int i = 0; i < cols.Length; i++) {
                  cmbLookupColumn.Items.Add(cols[i]);
               }
            }
         }
      }

      /// <summary>
      /// Only this radio button has a handler, so it runs both when None becomes checked and when
      /// another option takes over from None.
      /// </summary>
      private void rbtnNone_CheckedChanged(object sender, EventArgs e) {
         if(m_ignoreEvents)
            return;

         bool bEnable = !rbtnNone.Checked;   // Make all the things!

         lblAllowChars.Enabled = bEnable;
         cmbAllowChars.Enabled = bEnable;

         lblCharCase.Enabled = bEnable;
         cmbCharacterCase.Enabled = bEnable;

         cbxLockable.Enabled = bEnable;
         cbxLockOnEntry.Enabled = bEnable;

         lblMinLength.Enabled = bEnable;
         nudMinLength.Enabled = bEnable;
         lblMaxLength.Enabled = bEnable;
         nudMaxLength.Enabled = bEnable;

         // Require-keypress is the reverse: it can be edited only with None. Leaving None clears
         // it, and entering None clears both lock boxes.
         cbxRequireKeypress.Enabled = !bEnable;                      // Opposite state as others!

         // Check or uncheck as appropriate.
         if(bEnable) {
            cbxRequireKeypress.Checked = false;
         } else {
            cbxLockable.Checked = false;
            cbxLockOnEntry.Checked = false;
         }
      }


      // Sets the UI appropriate for a read-only or non.
      private void ReadOnly(bool readOnly) {
         groupBox1.Enabled = !readOnly;

         // Clear lock state.  Reader says OK, you can lock again if desired.
         cbxLockable.Checked = false;
         cbxLockOnEntry.Checked = false;

         bool bVisible;
         if(readOnly || !rbtnNone.Checked) {	// Make all the things!
            cbxLockable.Enabled = bVisible = !readOnly;
            cbxLockOnEntry.Enabled = bVisible;

            lblMinLength.Enabled = nudMinLength.Enabled = bVisible;
            nudMaxLength.Enabled = lblMaxLength.Enabled = bVisible;
         }
         cmbBoxSize.Enabled = lblFieldLength.Enabled = bVisible = !readOnly;
      }


      /// <summary>
      /// Picking the last item opens the custom-characters dialog. OK stores the pattern and only
      /// warns if the current text default does not match it. Cancel restores the previous index,
      /// which runs this handler again with a non-custom index, and then returns.
      /// </summary>
      private void cmbAllowChars_SelectedIndexChanged(object sender, EventArgs e) {
         if(m_ignoreEvents)
            return;

         if(cmbAllowChars.SelectedIndex == cmbAllowChars.Items.Count - 1) {
            using(FrmCustomAllowedChars frm = new FrmCustomAllowedChars(_customAllowedChars)) {
               if(frm.ShowDialog(this) == DialogResult.OK) {
                  if(cbxTextValue.Checked && !FieldInfo.IsAllowableFormat(frm.Val, tbxUseValue.Text.Trim())) {
                     VALBERIOMsgBox.ShowWarning("The current Default Value does not match this format.  You will need to change the Default Value or the Custom Allowable Characters.", "Allowable Characters Conflict");
                  }

                  _customAllowedChars = frm.Val;
               } else {
                  cmbAllowChars.SelectedIndex = _lastAllowedCharsIndex;
                  return;
               }
            }
         }
         _lastAllowedCharsIndex = cmbAllowChars.SelectedIndex;
      }

      /// <summary>
      /// Standard designer disposal of the components container before the base class.
      /// </summary>
      protected override void Dispose(bool disposing) {
         if(disposing && (components != null)) {
            components.Dispose();
         }
         base.Dispose(disposing);
      }

      /// <summary>
      /// Designer layout. The item order of cmbAllowChars, cmbCharacterCase and cmbBoxSize is
      /// relied on by the index casts in load and commit.
      /// </summary>
      private void InitializeComponent() {
         this.lblAllowChars = new Label();
         this.lblCharCase = new Label();
         this.lblMinLength = new Label();
         this.lblMaxLength = new Label();
         this.lblFieldLength = new Label();
         this.groupBox1 = new GroupBox();
         this.rbtnNone = new RadioButton();
         this.rbtnKeyAndScan = new RadioButton();
         this.rbtnKeyOnly = new RadioButton();
         this.rbtnScanOnly = new RadioButton();
         this.cmbAllowChars = new ComboBox();
         this.cmbCharacterCase = new ComboBox();
         this.groupBox2 = new GroupBox();
         this.cmbLookupColumn = new ComboBox();
         this.cbxLookupColumn = new CheckBox();
         this.tbxUseValue = new TextBox();
         this.cbxTextValue = new CheckBox();
         this.groupBox3 = new GroupBox();
         this.cbxPersistent = new CheckBox();
         this.cbxRequireKeypress = new CheckBox();
         this.cbxAllowDup = new CheckBox();
         this.cmbBoxSize = new ComboBox();
         this.nudMaxLength = new NumericUpDown();
         this.cbxHidden = new CheckBox();
         this.nudMinLength = new NumericUpDown();
         this.cbxLockable = new CheckBox();
         this.cbxLockOnEntry = new CheckBox();
         this.groupBox1.SuspendLayout();
         this.groupBox2.SuspendLayout();
         this.groupBox3.SuspendLayout();
         ((System.ComponentModel.ISupportInitialize)(this.nudMaxLength)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.nudMinLength)).BeginInit();
         this.SuspendLayout();
         // 
         // lblAllowChars
         // 
         this.lblAllowChars.AutoSize = true;
         this.lblAllowChars.Location = new System.Drawing.Point(197, 28);
         this.lblAllowChars.Margin = new Padding(4, 0, 4, 0);
         this.lblAllowChars.Name = "lblAllowChars";
         this.lblAllowChars.Size = new Size(136, 16);
         this.lblAllowChars.TabIndex = 4;
         this.lblAllowChars.Text = "Allowable characters:";
         // 
         // lblCharCase
         // 
         this.lblCharCase.AutoSize = true;
         this.lblCharCase.Location = new System.Drawing.Point(197, 82);
         this.lblCharCase.Margin = new Padding(4, 0, 4, 0);
         this.lblCharCase.Name = "lblCharCase";
         this.lblCharCase.Size = new Size(102, 16);
         this.lblCharCase.TabIndex = 5;
         this.lblCharCase.Text = "Character case:";
         // 
         // lblMinLength
         // 
         this.lblMinLength.AutoSize = true;
         this.lblMinLength.Location = new System.Drawing.Point(17, 161);
         this.lblMinLength.Margin = new Padding(4, 0, 4, 0);
         this.lblMinLength.Name = "lblMinLength";
         this.lblMinLength.Size = new Size(78, 16);
         this.lblMinLength.TabIndex = 7;
         this.lblMinLength.Text = "MIN Length:";
         // 
         // lblMaxLength
         // 
         this.lblMaxLength.AutoSize = true;
         this.lblMaxLength.Location = new System.Drawing.Point(17, 187);
         this.lblMaxLength.Margin = new Padding(4, 0, 4, 0);
         this.lblMaxLength.Name = "lblMaxLength";
         this.lblMaxLength.Size = new Size(82, 16);
         this.lblMaxLength.TabIndex = 10;
         this.lblMaxLength.Text = "MAX Length:";
         // 
         // lblFieldLength
         // 
         this.lblFieldLength.AutoSize = true;
         this.lblFieldLength.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
         this.lblFieldLength.Location = new System.Drawing.Point(17, 213);
         this.lblFieldLength.Margin = new Padding(4, 0, 4, 0);
         this.lblFieldLength.Name = "lblFieldLength";
         this.lblFieldLength.Size = new Size(70, 16);
         this.lblFieldLength.TabIndex = 13;
         this.lblFieldLength.Text = "Field Size:";
         // 
         // groupBox1
         // 
         this.groupBox1.Controls.Add(this.rbtnNone);
         this.groupBox1.Controls.Add(this.rbtnKeyAndScan);
         this.groupBox1.Controls.Add(this.rbtnKeyOnly);
         this.groupBox1.Controls.Add(this.rbtnScanOnly);
         this.groupBox1.Controls.Add(this.cmbAllowChars);
         this.groupBox1.Controls.Add(this.lblCharCase);
         this.groupBox1.Controls.Add(this.lblAllowChars);
         this.groupBox1.Controls.Add(this.cmbCharacterCase);
         this.groupBox1.Location = new System.Drawing.Point(3, 3);
         this.groupBox1.Name = "groupBox1";
         this.groupBox1.Size = new System.Drawing.Size(389, 145);
         this.groupBox1.TabIndex = 41;
         this.groupBox1.TabStop = false;
         this.groupBox1.Text = "Input Type";
         // 
         // rbtnNone
         // 
         this.rbtnNone.AutoSize = true;
         this.rbtnNone.Location = new System.Drawing.Point(12, 106);
         this.rbtnNone.Margin = new Padding(4, 3, 4, 3);
         this.rbtnNone.Name = "rbtnNone";
         this.rbtnNone.Size = new System.Drawing.Size(59, 20);
         this.rbtnNone.TabIndex = 39;
         this.rbtnNone.TabStop = true;
         this.rbtnNone.Text = "None";
         this.rbtnNone.UseVisualStyleBackColor = true;
         this.rbtnNone.CheckedChanged += new EventHandler(rbtnNone_CheckedChanged);
         // 
         // rbtnKeyAndScan
         // 
         this.rbtnKeyAndScan.AutoSize = true;
         this.rbtnKeyAndScan.Location = new System.Drawing.Point(12, 34);
         this.rbtnKeyAndScan.Margin = new Padding(4, 3, 4, 3);
         this.rbtnKeyAndScan.Name = "rbtnKeyAndScan";
         this.rbtnKeyAndScan.Size = new System.Drawing.Size(145, 20);
         this.rbtnKeyAndScan.TabIndex = 36;
         this.rbtnKeyAndScan.TabStop = true;
         this.rbtnKeyAndScan.Text = "Keyboard / Scanner";
         this.rbtnKeyAndScan.UseVisualStyleBackColor = true;
         // 
         // rbtnKeyOnly
         // 
         this.rbtnKeyOnly.AutoSize = true;
         this.rbtnKeyOnly.Location = new System.Drawing.Point(12, 58);
         this.rbtnKeyOnly.Margin = new Padding(4, 3, 4, 3);
         this.rbtnKeyOnly.Name = "rbtnKeyOnly";
         this.rbtnKeyOnly.Size = new System.Drawing.Size(113, 20);
         this.rbtnKeyOnly.TabIndex = 37;
         this.rbtnKeyOnly.TabStop = true;
         this.rbtnKeyOnly.Text = "Keyboard only";
         this.rbtnKeyOnly.UseVisualStyleBackColor = true;
         // 
         // rbtnScanOnly
         // 
         this.rbtnScanOnly.AutoSize = true;
         this.rbtnScanOnly.Location = new System.Drawing.Point(12, 82);
         this.rbtnScanOnly.Margin = new Padding(4, 3, 4, 3);
         this.rbtnScanOnly.Name = "rbtnScanOnly";
         this.rbtnScanOnly.Size = new System.Drawing.Size(104, 20);
         this.rbtnScanOnly.TabIndex = 38;
         this.rbtnScanOnly.TabStop = true;
         this.rbtnScanOnly.Text = "Scanner only";
         this.rbtnScanOnly.UseVisualStyleBackColor = true;
         // 
         // cmbAllowChars
         // 
         this.cmbAllowChars.BackColor = Color.White;
         this.cmbAllowChars.DropDownStyle = ComboBoxStyle.DropDownList;
         this.cmbAllowChars.ForeColor = Color.Black;
         this.cmbAllowChars.FormattingEnabled = true;
         this.cmbAllowChars.Items.AddRange(new object[] {
            "Any",
            "Alpha Only",
            "Numeric Only",
            "Alphanumeric Only",
            "Custom..."});
         this.cmbAllowChars.Location = new System.Drawing.Point(200, 48);
         this.cmbAllowChars.Margin = new Padding(4, 3, 4, 3);
         this.cmbAllowChars.Name = "cmbAllowChars";
         this.cmbAllowChars.Size = new System.Drawing.Size(173, 24);
         this.cmbAllowChars.TabIndex = 34;
         this.cmbAllowChars.SelectedIndexChanged += new EventHandler(this.cmbAllowChars_SelectedIndexChanged);
         // 
         // cmbCharacterCase
         // 
         this.cmbCharacterCase.BackColor = Color.White;
         this.cmbCharacterCase.DropDownStyle = ComboBoxStyle.DropDownList;
         this.cmbCharacterCase.ForeColor = Color.Black;
         this.cmbCharacterCase.FormattingEnabled = true;
         this.cmbCharacterCase.Items.AddRange(new object[] {
            "As-Entered",
            "Upper",
            "Lower"});
         this.cmbCharacterCase.Location = new System.Drawing.Point(200, 102);
         this.cmbCharacterCase.Margin = new Padding(4, 3, 4, 3);
         this.cmbCharacterCase.Name = "cmbCharacterCase";
         this.cmbCharacterCase.Size = new System.Drawing.Size(173, 24);
         this.cmbCharacterCase.TabIndex = 35;
         // 
         // groupBox2
         // 
         this.groupBox2.Controls.Add(this.cmbLookupColumn);
         this.groupBox2.Controls.Add(this.cbxLookupColumn);
         this.groupBox2.Controls.Add(this.tbxUseValue);
         this.groupBox2.Controls.Add(this.cbxTextValue);
         this.groupBox2.Location = new System.Drawing.Point(3, 156);
         this.groupBox2.Name = "groupBox2";
         this.groupBox2.Size = new System.Drawing.Size(389, 87);
         this.groupBox2.TabIndex = 41;
         this.groupBox2.TabStop = false;
         this.groupBox2.Text = "Default Value";
         // 
         // cmbLookupColumn
         // 
         this.cmbLookupColumn.BackColor = Color.White;
         this.cmbLookupColumn.DropDownStyle = ComboBoxStyle.DropDownList;
         this.cmbLookupColumn.Enabled = false;
         this.cmbLookupColumn.ForeColor = Color.Black;
         this.cmbLookupColumn.FormattingEnabled = true;
         this.cmbLookupColumn.Location = new System.Drawing.Point(131, 57);
         this.cmbLookupColumn.Margin = new Padding(4, 3, 4, 3);
         this.cmbLookupColumn.Name = "cmbLookupColumn";
         this.cmbLookupColumn.Size = new System.Drawing.Size(242, 24);
         this.cmbLookupColumn.TabIndex = 30;
         // 
         // cbxLookupColumn
         // 
         this.cbxLookupColumn.AutoSize = true;
         this.cbxLookupColumn.Location = new System.Drawing.Point(13, 59);
         this.cbxLookupColumn.Margin = new Padding(4, 3, 4, 3);
         this.cbxLookupColumn.Name = "cbxLookupColumn";
         this.cbxLookupColumn.Size = new System.Drawing.Size(75, 20);
         this.cbxLookupColumn.TabIndex = 29;
         this.cbxLookupColumn.Text = "Lookup:";
         this.cbxLookupColumn.UseVisualStyleBackColor = true;
         this.cbxLookupColumn.CheckedChanged += new EventHandler(this.cbxLookupColumn_CheckedChanged);
         // 
         // tbxUseValue
         // 
         this.tbxUseValue.BackColor = Color.White;
         this.tbxUseValue.Enabled = false;
         this.tbxUseValue.ForeColor = Color.Black;
         this.tbxUseValue.Location = new System.Drawing.Point(131, 29);
         this.tbxUseValue.Margin = new Padding(4, 3, 4, 3);
         this.tbxUseValue.Name = "tbxUseValue";
         this.tbxUseValue.Size = new System.Drawing.Size(242, 22);
         this.tbxUseValue.TabIndex = 18;
         // 
         // cbxTextValue
         // 
         this.cbxTextValue.AutoSize = true;
         this.cbxTextValue.Location = new System.Drawing.Point(13, 31);
         this.cbxTextValue.Margin = new Padding(4, 3, 4, 3);
         this.cbxTextValue.Name = "cbxTextValue";
         this.cbxTextValue.Size = new System.Drawing.Size(56, 20);
         this.cbxTextValue.TabIndex = 26;
         this.cbxTextValue.Text = "Text:";
         this.cbxTextValue.UseVisualStyleBackColor = true;
         this.cbxTextValue.CheckedChanged += new EventHandler(this.cbxUseValue_CheckedChanged);
         // 
         // groupBox3
         // 
         this.groupBox3.Controls.Add(this.cbxPersistent);
         this.groupBox3.Controls.Add(this.cbxRequireKeypress);
         this.groupBox3.Controls.Add(this.cbxAllowDup);
         this.groupBox3.Controls.Add(this.cmbBoxSize);
         this.groupBox3.Controls.Add(this.lblFieldLength);
         this.groupBox3.Controls.Add(this.nudMaxLength);
         this.groupBox3.Controls.Add(this.cbxHidden);
         this.groupBox3.Controls.Add(this.nudMinLength);
         this.groupBox3.Controls.Add(this.cbxLockable);
         this.groupBox3.Controls.Add(this.lblMaxLength);
         this.groupBox3.Controls.Add(this.cbxLockOnEntry);
         this.groupBox3.Controls.Add(this.lblMinLength);
         this.groupBox3.Location = new System.Drawing.Point(405, 3);
         this.groupBox3.Name = "groupBox3";
         this.groupBox3.Size = new System.Drawing.Size(220, 240);
         this.groupBox3.TabIndex = 41;
         this.groupBox3.TabStop = false;
         this.groupBox3.Text = "Properties";
         // 
         // cbxPersistent
         // 
         this.cbxPersistent.AutoSize = true;
         this.cbxPersistent.Location = new System.Drawing.Point(20, 130);
         this.cbxPersistent.Margin = new Padding(4, 3, 4, 3);
         this.cbxPersistent.Name = "cbxPersistent";
         this.cbxPersistent.Size = new System.Drawing.Size(86, 20);
         this.cbxPersistent.TabIndex = 33;
         this.cbxPersistent.Text = "Persistent";
         this.cbxPersistent.UseVisualStyleBackColor = true;
         // 
         // cbxRequireKeypress
         // 
         this.cbxRequireKeypress.AutoSize = true;
         this.cbxRequireKeypress.Location = new System.Drawing.Point(20, 109);
         this.cbxRequireKeypress.Margin = new Padding(4, 3, 4, 3);
         this.cbxRequireKeypress.Name = "cbxRequireKeypress";
         this.cbxRequireKeypress.Size = new System.Drawing.Size(135, 20);
         this.cbxRequireKeypress.TabIndex = 32;
         this.cbxRequireKeypress.Text = "Require Keypress";
         this.cbxRequireKeypress.UseVisualStyleBackColor = true;
         // 
         // cbxAllowDup
         // 
         this.cbxAllowDup.AutoSize = true;
         this.cbxAllowDup.Location = new System.Drawing.Point(20, 21);
         this.cbxAllowDup.Margin = new Padding(4, 3, 4, 3);
         this.cbxAllowDup.Name = "cbxAllowDup";
         this.cbxAllowDup.Size = new System.Drawing.Size(124, 20);
         this.cbxAllowDup.TabIndex = 31;
         this.cbxAllowDup.Text = "Allow duplicates";
         this.cbxAllowDup.UseVisualStyleBackColor = true;
         // 
         // cmbBoxSize
         // 
         this.cmbBoxSize.BackColor = Color.White;
         this.cmbBoxSize.DropDownStyle = ComboBoxStyle.DropDownList;
         this.cmbBoxSize.ForeColor = Color.Black;
         this.cmbBoxSize.FormattingEnabled = true;
         this.cmbBoxSize.Items.AddRange(new object[] {
            "0.5",
            "1",
            "2",
            "3"});
         this.cmbBoxSize.Location = new System.Drawing.Point(124, 210);
         this.cmbBoxSize.Margin = new Padding(4, 3, 4, 3);
         this.cmbBoxSize.Name = "cmbBoxSize";
         this.cmbBoxSize.Size = new System.Drawing.Size(78, 24);
         this.cmbBoxSize.TabIndex = 26;
         // 
         // nudMaxLength
         // 
         this.nudMaxLength.BackColor = Color.White;
         this.nudMaxLength.ForeColor = Color.Black;
         this.nudMaxLength.Location = new System.Drawing.Point(124, 185);
         this.nudMaxLength.Margin = new Padding(4, 3, 4, 3);
         this.nudMaxLength.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
         this.nudMaxLength.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
         this.nudMaxLength.Name = "nudMaxLength";
         this.nudMaxLength.Size = new System.Drawing.Size(78, 22);
         this.nudMaxLength.TabIndex = 9;
         this.nudMaxLength.Value = new decimal(new int[] {
            50,
            0,
            0,
            0});
         // 
         // cbxHidden
         // 
         this.cbxHidden.AutoSize = true;
         this.cbxHidden.Location = new System.Drawing.Point(20, 87);
         this.cbxHidden.Margin = new Padding(4, 3, 4, 3);
         this.cbxHidden.Name = "cbxHidden";
         this.cbxHidden.Size = new System.Drawing.Size(71, 20);
         this.cbxHidden.TabIndex = 30;
         this.cbxHidden.Text = "Hidden";
         this.cbxHidden.UseVisualStyleBackColor = true;
         this.cbxHidden.CheckedChanged += new EventHandler(this.cbxHidden_CheckedChanged);
         // 
         // nudMinLength
         // 
         this.nudMinLength.BackColor = Color.White;
         this.nudMinLength.ForeColor = Color.Black;
         this.nudMinLength.Location = new System.Drawing.Point(124, 160);
         this.nudMinLength.Margin = new Padding(4, 3, 4, 3);
         this.nudMinLength.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
         this.nudMinLength.Name = "nudMinLength";
         this.nudMinLength.Size = new System.Drawing.Size(78, 22);
         this.nudMinLength.TabIndex = 8;
         // 
         // cbxLockable
         // 
         this.cbxLockable.AutoSize = true;
         this.cbxLockable.Location = new System.Drawing.Point(20, 43);
         this.cbxLockable.Margin = new Padding(4, 3, 4, 3);
         this.cbxLockable.Name = "cbxLockable";
         this.cbxLockable.Size = new System.Drawing.Size(83, 20);
         this.cbxLockable.TabIndex = 15;
         this.cbxLockable.Text = "Lockable";
         this.cbxLockable.UseVisualStyleBackColor = true;
         this.cbxLockable.CheckedChanged += new EventHandler(this.cbxLockable_CheckedChanged);
         // 
         // cbxLockOnEntry
         // 
         this.cbxLockOnEntry.AutoSize = true;
         this.cbxLockOnEntry.Location = new System.Drawing.Point(20, 65);
         this.cbxLockOnEntry.Margin = new Padding(4, 3, 4, 3);
         this.cbxLockOnEntry.Name = "cbxLockOnEntry";
         this.cbxLockOnEntry.Size = new System.Drawing.Size(121, 20);
         this.cbxLockOnEntry.TabIndex = 16;
         this.cbxLockOnEntry.Text = "Locked on input";
         this.cbxLockOnEntry.UseVisualStyleBackColor = true;
         this.cbxLockOnEntry.CheckedChanged += new EventHandler(this.cbxLockOnEntry_CheckedChanged);
         // 
         // CntrlTextBoxProps
         // 
         this.AutoScaleMode = AutoScaleMode.Inherit;
         this.BackColor = Color.WhiteSmoke;
         this.Controls.Add(this.groupBox3);
         this.Controls.Add(this.groupBox2);
         this.Controls.Add(this.groupBox1);
         this.DoubleBuffered = true;
         this.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
         this.ForeColor = Color.Black;
         this.Margin = new Padding(4, 3, 4, 3);
         this.Name = "CntrlTextBoxProps";
         this.Size = new System.Drawing.Size(629, 246);
         this.groupBox1.ResumeLayout(false);
         this.groupBox1.PerformLayout();
         this.groupBox2.ResumeLayout(false);
         this.groupBox2.PerformLayout();
         this.groupBox3.ResumeLayout(false);
         this.groupBox3.PerformLayout();
         ((System.ComponentModel.ISupportInitialize)(this.nudMaxLength)).EndInit();
         ((System.ComponentModel.ISupportInitialize)(this.nudMinLength)).EndInit();
         this.ResumeLayout(false);
      }

      #region Implement IFieldProps

      /// <summary>
      /// Explicit interface member that forwards to the control's own Visible.
      /// </summary>
      bool IFieldProperties.Visible {
         get {
            return base.Visible;
         }
         set {
            base.Visible = value;
         }
      }

      /// <summary>
      /// Explicit interface member that forwards to the control's own Location.
      /// </summary>
      Point IFieldProperties.Location {
         get {
            return base.Location;
         }
         set {
            base.Location = value;
         }
      }
      #endregion
   }
}

/*
 * Property panel for text-only display fields. SetIncomingFieldProps loads a FieldInfo into the
 * controls, and CommitFieldProps writes the controls back into a FieldInfo. Field size is stored
 * as MaxLength 2, 4 or 6 and font size is stored in MinLength. In lookup mode a lookup column name
 * goes into DefaultValue instead of typed text. A static reference to the last constructed panel
 * lets _SetLookupColumns refill the column list from the current app's first lookup file, and the
 * size and font handlers resize the preview text box.
 */
using Console.Model;
using Console.Common;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Console.Core.Apps.AppView.DisplayField
{
    internal partial class CntrlTextOnlyProps : UserControl, IFieldProperties
    {
        /// <summary>
        /// Holds the most recently constructed panel; each construction overwrites it, so
        /// _SetLookupColumns refreshes only that one instance.
        /// </summary>
        static CntrlTextOnlyProps _thisInstance = null;

        /// <summary>
        /// Static entry point that refills the lookup column list of the last constructed panel; it
        /// does nothing if no panel has been created yet.
        /// </summary>
        public static void _SetLookupColumns()
        {
            if (_thisInstance != null)
            {
                _thisInstance.SetLookupColumns();
            }
        }

        public CntrlTextOnlyProps()
        {
            this.InitializeComponent();
            _thisInstance = this;   // Needed to create lookups after the lookup file is loaded
        }

        bool IFieldProperties.Visible
        {
            get { return Visible; }
            set { Visible = value; }
        }

        System.Drawing.Point IFieldProperties.Location
        {
            get { return Location; }
            set { Location = value; }
        }


        /// <summary>
        /// First entry of cmbLookup once columns are loaded; CommitFieldProps turns it into an
        /// empty DefaultValue so it is never saved as a column name.
        /// </summary>
        private const string SELECT_LOOKUP_COLUMN = "Select Column";

        /// <summary>
        /// Resets every control to its default and then applies the incoming field; a null field
        /// gets a fresh FieldInfo run through InitField, so it shows as an empty plain-text label.
        /// </summary>
        public void SetIncomingFieldProps(FieldInfo field)
        {
            if (field == null)
            {
                field = new FieldInfo();
                InitField(field);
            }

            // Init parameters
            this.tbxDisplayText.Text = "";
            this.cmbFieldSize.SelectedIndex = 0;
            // Index 6 is "14" in the font size list.
            this.cmbFontSize.SelectedIndex = 6;
            this.cbxLookup.Checked = false;
            this.cmbLookup.Enabled = false;
            // The lookup checkbox is only usable when SetLookupColumns has loaded columns.
            if (cmbLookup.Items.Count > 0)
            {
                this.cbxLookup.Enabled = true;
                this.cmbLookup.SelectedIndex = 0;
            }
            else
            {
                cbxLookup.Enabled = false;
            }

            // Load incoming parameters
            if (field.MaxLength < 3)
            {
                // MaxLength buckets: 0 to 2 selects size "1", 3 to 4 selects "2", and 5 or more
                // selects "3". For example, MaxLength 4 selects index 1, the reverse of the 2/4/6
                // values written by CommitFieldProps.
                this.cmbFieldSize.SelectedIndex = 0;
            }
            else if (field.MaxLength < 5)
            {
                this.cmbFieldSize.SelectedIndex = 1;
            }
            else
            {
                this.cmbFieldSize.SelectedIndex = 2;
            }
            // Font size is kept in MinLength; for example, MinLength 10 finds "10" at index 2. A
            // value outside the 8 to 18 list leaves the default of 14 selected.
            int cmbIndx = this.cmbFontSize.Items.IndexOf(field.MinLength.ToString());
            if (cmbIndx > -1)
            {
                this.cmbFontSize.SelectedIndex = cmbIndx;
            }

            this.cbxLookup.Enabled = (this.cmbLookup.Items.Count > 0);  // May not have lookup file set up
            // In lookup mode DefaultValue holds a column name, not display text.
            if (field.DefaultValType == DefaultValType.Lookup)
            {
                this.cbxLookup.Checked = true;

                // Check for appropriate lookup part name.
                cmbIndx = cmbLookup.Items.IndexOf(field.DefaultValue);
                // An unknown column name falls back to index 0, the "Select Column" placeholder;
                // with an empty list the index stays -1 and the selection is cleared.
                if (cmbIndx == -1 && this.cmbLookup.Items.Count > 0)
                {
                    cmbIndx = 0;
                }

                this.cmbLookup.SelectedIndex = cmbIndx;     // This moves the text in tbxDisplayText
                // While a lookup is chosen the text box only shows a placeholder, matching what
                // cbxLookup_CheckedChanged does.
                this.tbxDisplayText.Text = "Example";
            }
            else
            {
                // Text is set last to ensure text is not moved around by other routine.
                // A timing conflict
                this.tbxDisplayText.Text = field.DefaultValue;
            }
        }

        /// <summary>
        /// Rebuilds the field from InitField defaults before applying the controls, so earlier
        /// flags, lock type and default value are overwritten; it returns true in every case.
        /// </summary>
        public bool CommitFieldProps(ref FieldInfo field)
        {
            InitField(field);

            // Field size index 0, 1 or 2 becomes MaxLength 2, 4 or 6.
            if (this.cmbFieldSize.SelectedIndex == 0)
            {
                field.MaxLength = 2;
            }
            else if (this.cmbFieldSize.SelectedIndex == 1)
            {
                field.MaxLength = 4;
            }
            else if (this.cmbFieldSize.SelectedIndex == 2)
            {
                field.MaxLength = 6;
            }
            // The selected string is converted to a byte; for example, "14" is stored as 14.
            field.MinLength = Convert.ToByte(this.cmbFontSize.SelectedItem);

            if (cbxLookup.Checked)
            {
                field.DefaultValType = DefaultValType.Lookup;

                // A missing selection is stored as an empty string.
                string lookupPartName = (string)cmbLookup.SelectedItem ?? "";
                if (lookupPartName == SELECT_LOOKUP_COLUMN)
                {
                    lookupPartName = "";
                }
                field.DefaultValue = lookupPartName;
            }
            else
            {
                // TrimEnd keeps leading spaces but drops trailing spaces and trailing line breaks
                // from the multiline box.
                field.DefaultValue = tbxDisplayText.Text.TrimEnd();
            }
            // Assigns a generated "Label" display name when DFHelper reports that the current one
            // needs a default.
            if (DFHelper.NeedsDefaultDisplayName(field.DisplayName, "Label"))
            {
                field.DisplayName = CntrlScreenView._GetNextDefaultDisplayName("Label");
            }

            return true;
        }

        private void InitField(FieldInfo field)
        {
            field.AllowedChars = AllowedCharType.All;
            field.AllowedInput = AllowedInputType.All;
            field.CharCase = CharCaseType.None;
            field.CntrlType = ControlType.TextOnly;
            field.DataPadding = '\0';
            field.DefaultValType = DefaultValType.Text;
            field.DefaultValue = "";
            field.Flags = FieldFlags.Accessible;
            field.LockType = LockType.None;
            field.MaxLength = 0;
            field.MaxLength = 0;
        }

        #region UI CONTROL HANDLERS

        /// <summary>
        /// Preview height follows the field size: 52, 107 or 162 pixels, about 55 per step, with
        /// the width fixed at 216.
        /// </summary>
        private void cmbFieldSize_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.cmbFieldSize.SelectedIndex == 0)
            {
                this.tbxDisplayText.Size = new System.Drawing.Size(216, 52);
            }
            else if (this.cmbFieldSize.SelectedIndex == 1)
            {
                this.tbxDisplayText.Size = new System.Drawing.Size(216, 107);
            }
            else if (this.cmbFieldSize.SelectedIndex == 2)
            {
                this.tbxDisplayText.Size = new System.Drawing.Size(216, 162);
            }
        }

        /// <summary>
        /// The preview uses Tahoma at the chosen size; the guard skips index -1, which has no item
        /// to convert.
        /// </summary>
        private void cmbFontSize_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.cmbFontSize.SelectedIndex > -1)
            {
                int size = Convert.ToInt32(this.cmbFontSize.SelectedItem);
                this.tbxDisplayText.Font = new System.Drawing.Font("Tahoma", size, System.Drawing.FontStyle.Regular);
            }
        }

        private void tbxDisplayText_KeyPress(object sender, KeyPressEventArgs e)
        {
        }

        /// <summary>
        /// Refills cmbLookup from only the first lookup file of Manager.CurrentAppInfo.LookupFiles.
        /// A null column array leaves the list empty, which disables the lookup checkbox on the
        /// next SetIncomingFieldProps.
        /// </summary>
        private void SetLookupColumns()
        {
            cmbLookup.Items.Clear();

            // See if a file is set up.
            List<LookupFileEx> lookupFiles = Manager.CurrentAppInfo.LookupFiles;
            if (lookupFiles.Count > 0)
            {
                LookupFileEx lookupFile = lookupFiles[0];

                string[] cols = lookupFile.GetColumnsAsArray();

                // Check if lookupFile is in error.
                if (cols != null)
                {
                    // The placeholder sits at index 0, so real columns start at index 1.
                    this.cmbLookup.Items.Add(SELECT_LOOKUP_COLUMN);
                    for (int i = 0; i < cols.Length; i++)
                    {
                        this.cmbLookup.Items.Add(cols[i]);
                    }

                    this.cmbLookup.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// Lookup mode and typed text exclude each other. Checking enables the column list and
        /// locks the preview showing "Example"; unchecking clears the text box, so earlier typed
        /// text is lost.
        /// </summary>
        private void cbxLookup_CheckedChanged(object sender, EventArgs e)
        {
            if (cbxLookup.Checked)
            {
                this.cmbLookup.Enabled = true;
                this.tbxDisplayText.Enabled = false;
                this.tbxDisplayText.Text = "Example";
            }
            else
            {
                this.cmbLookup.Enabled = false;
                this.tbxDisplayText.Enabled = true;
                this.tbxDisplayText.Text = "";
            }
        }
        #endregion
    }
}

/*
 * Property panel for timestamp fields. SetIncomingFieldProps maps the field's CntrlType to either
 * the Hidden checkbox or one of four box sizes, and shows DefaultValue as the date/time format
 * string. CommitFieldProps maps the controls back and validates the format by trying it on the
 * current time. m_ignoreEvents keeps the Hidden handler quiet while the controls are being reset.
 */
using Console.Model;
using System;
using System.Windows.Forms;

namespace Console.Core.Apps.AppView.DisplayField
{
    internal partial class CntrlTimeStampProps : UserControl, IFieldProperties
    {
        /// <summary>
        /// True only while SetIncomingFieldProps resets the controls, so cbxHidden_CheckedChanged
        /// leaves the enabled state alone during the reset.
        /// </summary>
        bool m_ignoreEvents = false;

        public CntrlTimeStampProps()
        {
            this.InitializeComponent();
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
        /// A null field is replaced by a fresh FieldInfo run through InitField; any CntrlType other
        /// than the five handled below throws.
        /// </summary>
        public void SetIncomingFieldProps(FieldInfo field)
        {
            // Init display for no field
            if (field == null)
            {
                field = new FieldInfo();
                this.InitField(field);
            }

            m_ignoreEvents = true;      // UI starts with being the truth not the class, so don't use so many event handlers
            this.cbxHidden.Checked = false;
            this.lblFieldLength.Enabled = true;
            this.cmbBoxSize.Enabled = true;
            this.cmbBoxSize.SelectedIndex = 1;          // Normal field (box) size
            this.cmbTimeStampFormat.Text = "";
            m_ignoreEvents = false;

            // Apply incoming field data to UI
            switch (field.CntrlType)
            {
                // Hidden leaves the size at index 1 from the reset; events are live again here, so
                // checking the box disables the size controls.
                case ControlType.Hidden:
                    this.cbxHidden.Checked = true;
                    break;
                // Box sizes "0.5", "1", "2" and "3" stand for TimeOnly, Normal, DateOnly and
                // DateTime; CommitFieldProps uses the same mapping.
                case ControlType.TimeOnly:          // TimeOnly
                    cmbBoxSize.SelectedIndex = 0;
                    break;
                case ControlType.Normal:       // Normal (full size)
                    cmbBoxSize.SelectedIndex = 1;
                    break;
                case ControlType.DateOnly:      // DateOnly
                    cmbBoxSize.SelectedIndex = 2;
                    break;
                case ControlType.DateTime:      // DateTime
                    cmbBoxSize.SelectedIndex = 3;
                    break;
                default:
                    throw new System.Exception("Not supported");
            }
            // DefaultValue holds the format string; the format combo is editable, so any text can
            // show here.
            this.cmbTimeStampFormat.Text = field.DefaultValue;
        }

        /// <summary>
        /// Returns false after a warning when the format is blank or cannot be used to format a
        /// date; by then the field has already been modified.
        /// </summary>
        public bool CommitFieldProps(ref FieldInfo field)
        {
            this.InitField(field);

            // Changes on UI for an existing field
            if (this.cbxHidden.Checked)
            {
                field.CntrlType = ControlType.Hidden;
            }
            else
            {
                switch (cmbBoxSize.SelectedIndex)
                {
                    case 0:
                        field.CntrlType = ControlType.TimeOnly;
                        break;
                    case 1:
                        field.CntrlType = ControlType.Normal;
                        break;
                    case 2:
                        field.CntrlType = ControlType.DateOnly;
                        break;
                    case 3:
                        field.CntrlType = ControlType.DateTime;
                        break;
                    default:
                        throw new Exception("Not supported");

                }
            }
            // Trims both ends; for example, "  yyyy-MM-dd " is stored as "yyyy-MM-dd".
            field.DefaultValue = cmbTimeStampFormat.Text.Trim();
            if (!ValidTimeStampFormat(field.DefaultValue))
            {
                return false;
            }
            if (DFHelper.NeedsDefaultDisplayName(field.DisplayName, "TimeStamp"))
            {
                field.DisplayName = CntrlScreenView._GetNextDefaultDisplayName("TimeStamp");
            }

            return true;
        }

        /// <summary>
        /// Sets DefaultValType to TimeStamp and resets the lengths and flags; CntrlType and
        /// DefaultValue are left for CommitFieldProps to fill in.
        /// </summary>
        private void InitField(FieldInfo field)
        {
            field.AllowedChars = AllowedCharType.All;
            field.AllowedInput = AllowedInputType.All;
            field.CharCase = CharCaseType.None;
            field.DefaultValType = DefaultValType.TimeStamp;
            field.Flags = FieldFlags.Accessible;
            field.LockType = LockType.None;
            field.MaxLength = 0;
            field.MinLength = 0;
        }

        /// <summary>
        /// A format passes if formatting DateTime.Now does not throw. "yyyy-MM-dd" passes, while a
        /// single letter such as "Q" is not a standard format specifier and is rejected.
        /// </summary>
        private bool ValidTimeStampFormat(string format)
        {
            if (format == "")
            {
                Console.Common.VALBERIOMsgBox.ShowWarning("Date Time format value cannot be blank when selected.", "Invalid Field", false);
                return false;
            }

            try
            {
                System.DateTime.Now.ToString(format);
            }
            catch
            {
                Console.Common.VALBERIOMsgBox.ShowWarning("Invalid format set for Date Time.", "Invalid Field", false);
                return false;
            }

            return true;
        }
        #region UI CONTROL HANDLERS

        /// <summary>
        /// Hidden disables the size choice because CommitFieldProps ignores the box size when
        /// Hidden is checked.
        /// </summary>
        private void cbxHidden_CheckedChanged(object sender, EventArgs e)
        {
            if (m_ignoreEvents)
                return;

            this.lblFieldLength.Enabled = !this.cbxHidden.Checked;
            this.cmbBoxSize.Enabled = !this.cbxHidden.Checked;
        }
        #endregion
    }
}

/*
 * Edits the properties of a radio-button display field. SetIncomingFieldProps loads a FieldInfo
 * into the controls, and CommitFieldProps validates the controls and writes them back. The button
 * count is stored in MaxLength as the combo index plus 2, so it ranges from 2 to 6. The persist
 * checkbox is stored as MinLength 0, and the button labels and values are stored as one
 * pipe-joined DefaultValue of text|value pairs. Changing the count enables only the matching rows
 * and clears the disabled ones, so stale entries stay out of the saved string.
 */
using Console.Common;
using Console.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace Console.Core.Apps.AppView.DisplayField
{
    internal class CntrlRadioBtnProps : UserControl, IFieldProperties
    {
        public CntrlRadioBtnProps()
        {
            InitializeComponent();
        }

        #region IFieldProperties Members

        /// <summary>
        /// InitField, the count and the persist flag are written before validation, so the field is
        /// already changed even when this returns false.
        /// </summary>
        public bool CommitFieldProps(ref FieldInfo field)
        {
            InitField(field);

            // Index 0 to 4 maps to counts 2 to 6; for example, index 2 ("4") gives MaxLength 4.
            field.MaxLength = (byte)(cmbBtnCount.SelectedIndex + 2);
            // A MinLength of 0 marks persist as checked; SetIncomingFieldProps reads it back with
            // MinLength < 1.
            field.MinLength = (byte)((cbxPersist.Checked) ? 0 : 1);

            //make sure we have valid values:
            if(!(tbxText1.Text.Trim() == "") && !(tbxText2.Text.Trim() == ""))
            {
                bool valid = true;
                StringBuilder sb = new StringBuilder();
                // Only the text boxes are checked for blanks, so values may be empty. For three
                // buttons the result looks like "Yes|Y|No|N|Maybe|M".
                sb.Append(tbxText1.Text.Trim()).Append("|").Append(tbxValue1.Text.Trim()).Append("|");
                sb.Append(tbxText2.Text.Trim()).Append("|").Append(tbxValue2.Text.Trim());
                // Each deeper level runs only when the count needs it and the previous text was
                // non-blank. A blank required text sets valid to false and stops the descent.
                if(field.MaxLength > 2)
                {
                    if (tbxText3.Text.Trim() == "") valid = false;
                    else
                    {
                        sb.Append("|").Append(tbxText3.Text.Trim()).Append("|").Append(tbxValue3.Text.Trim());
                        if (field.MaxLength > 3)
                        {
                            if (tbxText4.Text.Trim() == "") valid = false;
                            else
                            {
                                sb.Append("|").Append(tbxText4.Text.Trim()).Append("|").Append(tbxValue4.Text.Trim());
                                if (field.MaxLength > 4)
                                {
                                    if (tbxText5.Text.Trim() == "") valid = false;
                                    else
                                    {
                                        sb.Append("|").Append(tbxText5.Text.Trim()).Append("|").Append(tbxValue5.Text.Trim());
                                        if (field.MaxLength > 5)
                                        {
                                            if (tbxText6.Text.Trim() == "") valid = false;
                                            else
                                                sb.Append("|").Append(tbxText6.Text.Trim()).Append("|").Append(tbxValue6.Text.Trim());
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                if (valid)
                {
                    field.DefaultValue = sb.ToString();
                    // A default display name is assigned only on a successful commit.
                    if (DFHelper.NeedsDefaultDisplayName(field.DisplayName, "Radio"))
                        field.DisplayName = CntrlScreenView._GetNextDefaultDisplayName("Radio");
                    return true;
                }
            }
            // Reached when text 1 or 2 is blank or when any required later text is blank.
            VALBERIOMsgBox.ShowWarning("'Button Text' fields cannot be blank.", "Invalid Field", false);
            return false;
        }

        public void SetIncomingFieldProps(FieldInfo field)
        {
            // The new FieldInfo replaces only the local parameter, so the controls are filled from
            // InitField defaults and the caller's reference is not changed.
            if (field == null)
            {
                field = new FieldInfo();
                InitField(field);
            }

            cbxPersist.Checked = (field.MinLength < 1);
           
            // The stored count is clamped to the combo range. MaxLength 0 or 1 selects index 0
            // (two buttons), and anything above 6 selects the last item.
            int sc = field.MaxLength - 2;
            if (sc < 0) sc = 0;
            else if (sc > cmbBtnCount.Items.Count - 1) sc = cmbBtnCount.Items.Count - 1;
            cmbBtnCount.SelectedIndex = sc;

            //set button display values if available:
            if (field.DefaultValue == null) return;
            // Parts fill the boxes by position without regard to the selected count. Missing parts
            // leave boxes unchanged, and parts past the twelfth are ignored.
            string[] parts = field.DefaultValue.Split(new char[] { '|' });
            if (parts.Length > 0) tbxText1.Text = parts[0];
            if (parts.Length > 1) tbxValue1.Text = parts[1];
            if (parts.Length > 2) tbxText2.Text = parts[2];
            if (parts.Length > 3) tbxValue2.Text = parts[3];
            if (parts.Length > 4) tbxText3.Text = parts[4];
            if (parts.Length > 5) tbxValue3.Text = parts[5];
            if (parts.Length > 6) tbxText4.Text = parts[6];
            if (parts.Length > 7) tbxValue4.Text = parts[7];
            if (parts.Length > 8) tbxText5.Text = parts[8];
            if (parts.Length > 9) tbxValue5.Text = parts[9];
            if (parts.Length > 10) tbxText6.Text = parts[10];
            if (parts.Length > 11) tbxValue6.Text = parts[11];
        }

        #endregion

        /// <summary>
        /// Sets only the fixed radio-button settings. MaxLength, MinLength, DefaultValue and
        /// DisplayName are left to the callers.
        /// </summary>
        private void InitField(FieldInfo field)
        {
            field.AllowedChars = AllowedCharType.None;
            field.AllowedInput = AllowedInputType.None;
            field.CharCase = CharCaseType.NoClasp;
            field.CntrlType = ControlType.RadioBtn;
            field.DataPadding = (char)0;
            field.DefaultValType = DefaultValType.TextValue;
            field.Flags = (FieldFlags.DisplayEdit | FieldFlags.DisplayRead);
            field.LockType = LockType.Unlocked;
        }

        /// <summary>
        /// Explicit interface members forward to the control's own Visible and Location.
        /// </summary>
        bool IFieldProperties.Visible
        {
            get
            {
                return Visible;
            }
            set
            {
                Visible = value;
            }
        }

        System.Drawing.Point IFieldProperties.Location
        {
            get
            {
                return Location;
            }
            set
            {
                Location = value;
            }
        }

        /// <summary>
        /// Index 0 (two buttons) disables rows 3 to 6, and each higher index enables one more row.
        /// The loops cast every child to TextBox, which holds because groupBox1 and groupBox2
        /// contain only text boxes.
        /// </summary>
        private void cmbBtnCount_SelectedIndexChanged(object sender, EventArgs e)
        {
            tbxText3.Enabled = tbxValue3.Enabled = (cmbBtnCount.SelectedIndex > 0);
            tbxText4.Enabled = tbxValue4.Enabled = (cmbBtnCount.SelectedIndex > 1);
            tbxText5.Enabled = tbxValue5.Enabled = (cmbBtnCount.SelectedIndex > 2);
            tbxText6.Enabled = tbxValue6.Enabled = (cmbBtnCount.SelectedIndex > 3);
            foreach (TextBox tb in groupBox1.Controls)
                if (!tb.Enabled) tb.Text = "";
            foreach (TextBox tb in groupBox2.Controls)
                if (!tb.Enabled) tb.Text = "";
        }

        #region Component Designer generated code

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Disposes designer-held components before the base control releases its child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.tbxText6 = new System.Windows.Forms.TextBox();
            this.tbxText5 = new System.Windows.Forms.TextBox();
            this.tbxText4 = new System.Windows.Forms.TextBox();
            this.tbxText3 = new System.Windows.Forms.TextBox();
            this.tbxText2 = new System.Windows.Forms.TextBox();
            this.tbxText1 = new System.Windows.Forms.TextBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.tbxValue6 = new System.Windows.Forms.TextBox();
            this.tbxValue5 = new System.Windows.Forms.TextBox();
            this.tbxValue4 = new System.Windows.Forms.TextBox();
            this.tbxValue3 = new System.Windows.Forms.TextBox();
            this.tbxValue2 = new System.Windows.Forms.TextBox();
            this.tbxValue1 = new System.Windows.Forms.TextBox();
            this.cmbBtnCount = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.cbxPersist = new System.Windows.Forms.CheckBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.tbxText6);
            this.groupBox1.Controls.Add(this.tbxText5);
            this.groupBox1.Controls.Add(this.tbxText4);
            this.groupBox1.Controls.Add(this.tbxText3);
            this.groupBox1.Controls.Add(this.tbxText2);
            this.groupBox1.Controls.Add(this.tbxText1);
            this.groupBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupBox1.Location = new System.Drawing.Point(172, 22);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(214, 207);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Button Text";
            // 
            // tbxText6
            // 
            this.tbxText6.BackColor = System.Drawing.Color.White;
            this.tbxText6.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbxText6.ForeColor = System.Drawing.Color.Black;
            this.tbxText6.Location = new System.Drawing.Point(15, 173);
            this.tbxText6.Name = "tbxText6";
            this.tbxText6.Size = new System.Drawing.Size(184, 26);
            this.tbxText6.TabIndex = 5;
            // 
            // tbxText5
            // 
            this.tbxText5.BackColor = System.Drawing.Color.White;
            this.tbxText5.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbxText5.ForeColor = System.Drawing.Color.Black;
            this.tbxText5.Location = new System.Drawing.Point(15, 145);
            this.tbxText5.Name = "tbxText5";
            this.tbxText5.Size = new System.Drawing.Size(184, 26);
            this.tbxText5.TabIndex = 4;
            // 
            // tbxText4
            // 
            this.tbxText4.BackColor = System.Drawing.Color.White;
            this.tbxText4.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbxText4.ForeColor = System.Drawing.Color.Black;
            this.tbxText4.Location = new System.Drawing.Point(15, 117);
            this.tbxText4.Name = "tbxText4";
            this.tbxText4.Size = new System.Drawing.Size(184, 26);
            this.tbxText4.TabIndex = 3;
            // 
            // tbxText3
            // 
            this.tbxText3.BackColor = System.Drawing.Color.White;
            this.tbxText3.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbxText3.ForeColor = System.Drawing.Color.Black;
            this.tbxText3.Location = new System.Drawing.Point(15, 89);
            this.tbxText3.Name = "tbxText3";
            this.tbxText3.Size = new System.Drawing.Size(184, 26);
            this.tbxText3.TabIndex = 2;
            // 
            // tbxText2
            // 
            this.tbxText2.BackColor = System.Drawing.Color.White;
            this.tbxText2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbxText2.ForeColor = System.Drawing.Color.Black;
            this.tbxText2.Location = new System.Drawing.Point(15, 61);
            this.tbxText2.Name = "tbxText2";
            this.tbxText2.Size = new System.Drawing.Size(184, 26);
            this.tbxText2.TabIndex = 1;
            // 
            // tbxText1
            // 
            this.tbxText1.BackColor = System.Drawing.Color.White;
            this.tbxText1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbxText1.ForeColor = System.Drawing.Color.Black;
            this.tbxText1.Location = new System.Drawing.Point(15, 33);
            this.tbxText1.Name = "tbxText1";
            this.tbxText1.Size = new System.Drawing.Size(184, 26);
            this.tbxText1.TabIndex = 0;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.tbxValue6);
            this.groupBox2.Controls.Add(this.tbxValue5);
            this.groupBox2.Controls.Add(this.tbxValue4);
            this.groupBox2.Controls.Add(this.tbxValue3);
            this.groupBox2.Controls.Add(this.tbxValue2);
            this.groupBox2.Controls.Add(this.tbxValue1);
            this.groupBox2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupBox2.Location = new System.Drawing.Point(392, 22);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(231, 207);
            this.groupBox2.TabIndex = 1;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Button Values";
            // 
            // tbxValue6
            // 
            this.tbxValue6.BackColor = System.Drawing.Color.White;
            this.tbxValue6.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbxValue6.ForeColor = System.Drawing.Color.Black;
            this.tbxValue6.Location = new System.Drawing.Point(15, 173);
            this.tbxValue6.Name = "tbxValue6";
            this.tbxValue6.Size = new System.Drawing.Size(202, 26);
            this.tbxValue6.TabIndex = 11;
            // 
            // tbxValue5
            // 
            this.tbxValue5.BackColor = System.Drawing.Color.White;
            this.tbxValue5.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbxValue5.ForeColor = System.Drawing.Color.Black;
            this.tbxValue5.Location = new System.Drawing.Point(15, 145);
            this.tbxValue5.Name = "tbxValue5";
            this.tbxValue5.Size = new System.Drawing.Size(202, 26);
            this.tbxValue5.TabIndex = 10;
            // 
            // tbxValue4
            // 
            this.tbxValue4.BackColor = System.Drawing.Color.White;
            this.tbxValue4.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbxValue4.ForeColor = System.Drawing.Color.Black;
            this.tbxValue4.Location = new System.Drawing.Point(15, 117);
            this.tbxValue4.Name = "tbxValue4";
            this.tbxValue4.Size = new System.Drawing.Size(202, 26);
            this.tbxValue4.TabIndex = 9;
            // 
            // tbxValue3
            // 
            this.tbxValue3.BackColor = System.Drawing.Color.White;
            this.tbxValue3.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbxValue3.ForeColor = System.Drawing.Color.Black;
            this.tbxValue3.Location = new System.Drawing.Point(15, 89);
            this.tbxValue3.Name = "tbxValue3";
            this.tbxValue3.Size = new System.Drawing.Size(202, 26);
            this.tbxValue3.TabIndex = 8;
            // 
            // tbxValue2
            // 
            this.tbxValue2.BackColor = System.Drawing.Color.White;
            this.tbxValue2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbxValue2.ForeColor = System.Drawing.Color.Black;
            this.tbxValue2.Location = new System.Drawing.Point(15, 61);
            this.tbxValue2.Name = "tbxValue2";
            this.tbxValue2.Size = new System.Drawing.Size(202, 26);
            this.tbxValue2.TabIndex = 7;
            // 
            // tbxValue1
            // 
            this.tbxValue1.BackColor = System.Drawing.Color.White;
            this.tbxValue1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbxValue1.ForeColor = System.Drawing.Color.Black;
            this.tbxValue1.Location = new System.Drawing.Point(15, 33);
            this.tbxValue1.Name = "tbxValue1";
            this.tbxValue1.Size = new System.Drawing.Size(202, 26);
            this.tbxValue1.TabIndex = 6;
            // 
            // cmbBtnCount
            // 
            this.cmbBtnCount.BackColor = System.Drawing.Color.White;
            this.cmbBtnCount.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbBtnCount.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmbBtnCount.ForeColor = System.Drawing.Color.Black;
            this.cmbBtnCount.FormattingEnabled = true;
            this.cmbBtnCount.Items.AddRange(new object[] {
            "2",
            "3",
            "4",
            "5",
            "6"});
            this.cmbBtnCount.Location = new System.Drawing.Point(17, 71);
            this.cmbBtnCount.Name = "cmbBtnCount";
            this.cmbBtnCount.Size = new System.Drawing.Size(79, 28);
            this.cmbBtnCount.TabIndex = 2;
            this.cmbBtnCount.SelectedIndexChanged += new System.EventHandler(this.cmbBtnCount_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(14, 51);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(107, 20);
            this.label1.TabIndex = 3;
            this.label1.Text = "Button Count";
            // 
            // cbxPersist
            // 
            this.cbxPersist.AutoSize = true;
            this.cbxPersist.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cbxPersist.Location = new System.Drawing.Point(18, 128);
            this.cbxPersist.Name = "cbxPersist";
            this.cbxPersist.Size = new System.Drawing.Size(128, 44);
            this.cbxPersist.TabIndex = 4;
            this.cbxPersist.Text = " Persist after\r\n record entry";
            this.cbxPersist.UseVisualStyleBackColor = true;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.cbxPersist);
            this.groupBox3.Controls.Add(this.label1);
            this.groupBox3.Controls.Add(this.cmbBtnCount);
            this.groupBox3.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupBox3.Location = new System.Drawing.Point(7, 22);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(147, 207);
            this.groupBox3.TabIndex = 5;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Properties";
            // 
            // CntrlRadioBtnProps
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.ForeColor = System.Drawing.Color.Black;
            this.Name = "CntrlRadioBtnProps";
            this.Size = new System.Drawing.Size(629, 246);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.TextBox tbxText1;
        private System.Windows.Forms.TextBox tbxText4;
        private System.Windows.Forms.TextBox tbxText3;
        private System.Windows.Forms.TextBox tbxText2;
        private System.Windows.Forms.TextBox tbxText6;
        private System.Windows.Forms.TextBox tbxText5;
        private System.Windows.Forms.TextBox tbxValue6;
        private System.Windows.Forms.TextBox tbxValue5;
        private System.Windows.Forms.TextBox tbxValue4;
        private System.Windows.Forms.TextBox tbxValue3;
        private System.Windows.Forms.TextBox tbxValue2;
        private System.Windows.Forms.TextBox tbxValue1;
        /// <summary>
        /// Items "2" to "6" in a DropDownList, so the selected index, not the item text, drives the
        /// count.
        /// </summary>
        private System.Windows.Forms.ComboBox cmbBtnCount;
        private System.Windows.Forms.Label label1;
        /// <summary>
        /// Mapped to MinLength: checked gives 0, unchecked gives 1.
        /// </summary>
        private System.Windows.Forms.CheckBox cbxPersist;
        private System.Windows.Forms.GroupBox groupBox3;

        #endregion
    }
}

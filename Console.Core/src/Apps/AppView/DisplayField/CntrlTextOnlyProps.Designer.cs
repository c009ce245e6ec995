namespace Console.Core.Apps.AppView.DisplayField
{
    partial class CntrlTextOnlyProps
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.tbxDisplayText = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.cmbFontSize = new System.Windows.Forms.ComboBox();
            this.cmbFieldSize = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.cbxLookup = new System.Windows.Forms.CheckBox();
            this.cmbLookup = new System.Windows.Forms.ComboBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // tbxDisplayText
            // 
            this.tbxDisplayText.BackColor = System.Drawing.Color.White;
            this.tbxDisplayText.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbxDisplayText.ForeColor = System.Drawing.Color.Black;
            this.tbxDisplayText.Location = new System.Drawing.Point(15, 26);
            this.tbxDisplayText.Multiline = true;
            this.tbxDisplayText.Name = "tbxDisplayText";
            this.tbxDisplayText.Size = new System.Drawing.Size(216, 155);
            this.tbxDisplayText.TabIndex = 0;
            this.tbxDisplayText.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tbxDisplayText_KeyPress);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(129, 41);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(66, 16);
            this.label2.TabIndex = 4;
            this.label2.Text = "Font Size:";
            // 
            // cmbFontSize
            // 
            this.cmbFontSize.BackColor = System.Drawing.Color.White;
            this.cmbFontSize.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbFontSize.ForeColor = System.Drawing.Color.Black;
            this.cmbFontSize.FormattingEnabled = true;
            this.cmbFontSize.Items.AddRange(new object[] {
            "8",
            "9",
            "10",
            "11",
            "12",
            "13",
            "14",
            "15",
            "16",
            "17",
            "18"});
            this.cmbFontSize.Location = new System.Drawing.Point(132, 61);
            this.cmbFontSize.Name = "cmbFontSize";
            this.cmbFontSize.Size = new System.Drawing.Size(93, 24);
            this.cmbFontSize.TabIndex = 5;
            this.cmbFontSize.SelectedIndexChanged += new System.EventHandler(this.cmbFontSize_SelectedIndexChanged);
            // 
            // cmbFieldSize
            // 
            this.cmbFieldSize.BackColor = System.Drawing.Color.White;
            this.cmbFieldSize.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbFieldSize.ForeColor = System.Drawing.Color.Black;
            this.cmbFieldSize.FormattingEnabled = true;
            this.cmbFieldSize.Items.AddRange(new object[] {
            "1",
            "2",
            "3"});
            this.cmbFieldSize.Location = new System.Drawing.Point(21, 61);
            this.cmbFieldSize.Name = "cmbFieldSize";
            this.cmbFieldSize.Size = new System.Drawing.Size(93, 24);
            this.cmbFieldSize.TabIndex = 6;
            this.cmbFieldSize.SelectedIndexChanged += new System.EventHandler(this.cmbFieldSize_SelectedIndexChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(18, 41);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(70, 16);
            this.label3.TabIndex = 7;
            this.label3.Text = "Field Size:";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.cbxLookup);
            this.groupBox1.Controls.Add(this.cmbLookup);
            this.groupBox1.Controls.Add(this.cmbFontSize);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.cmbFieldSize);
            this.groupBox1.Location = new System.Drawing.Point(55, 25);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(247, 198);
            this.groupBox1.TabIndex = 8;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Properties";
            // 
            // cbxLookup
            // 
            this.cbxLookup.AutoSize = true;
            this.cbxLookup.Location = new System.Drawing.Point(22, 114);
            this.cbxLookup.Name = "cbxLookup";
            this.cbxLookup.Size = new System.Drawing.Size(75, 20);
            this.cbxLookup.TabIndex = 10;
            this.cbxLookup.Text = "Lookup:";
            this.cbxLookup.UseVisualStyleBackColor = true;
            this.cbxLookup.CheckedChanged += new System.EventHandler(this.cbxLookup_CheckedChanged);
            // 
            // cmbLookup
            // 
            this.cmbLookup.BackColor = System.Drawing.Color.White;
            this.cmbLookup.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbLookup.ForeColor = System.Drawing.Color.Black;
            this.cmbLookup.FormattingEnabled = true;
            this.cmbLookup.Location = new System.Drawing.Point(21, 140);
            this.cmbLookup.Name = "cmbLookup";
            this.cmbLookup.Size = new System.Drawing.Size(204, 24);
            this.cmbLookup.TabIndex = 9;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.tbxDisplayText);
            this.groupBox2.Location = new System.Drawing.Point(326, 25);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(247, 198);
            this.groupBox2.TabIndex = 9;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Display Text";
            // 
            // CntrlTextOnlyProps
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.DoubleBuffered = true;
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ForeColor = System.Drawing.Color.Black;
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "CntrlTextOnlyProps";
            this.Size = new System.Drawing.Size(629, 246);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.TextBox tbxDisplayText;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox cmbFontSize;
        private System.Windows.Forms.ComboBox cmbFieldSize;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.ComboBox cmbLookup;
        private System.Windows.Forms.CheckBox cbxLookup;
    }
}

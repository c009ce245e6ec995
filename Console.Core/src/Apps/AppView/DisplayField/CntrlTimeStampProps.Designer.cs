namespace Console.Core.Apps.AppView.DisplayField
{
    partial class CntrlTimeStampProps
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
            this.cmbTimeStampFormat = new System.Windows.Forms.ComboBox();
            this.cbxHidden = new System.Windows.Forms.CheckBox();
            this.cmbBoxSize = new System.Windows.Forms.ComboBox();
            this.lblFieldLength = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // cmbTimeStampFormat
            // 
            this.cmbTimeStampFormat.BackColor = System.Drawing.Color.White;
            this.cmbTimeStampFormat.ForeColor = System.Drawing.Color.Black;
            this.cmbTimeStampFormat.FormattingEnabled = true;
            this.cmbTimeStampFormat.Items.AddRange(new object[] {
            "yyyy-MM-dd hh:mm:ss",
            "yyyy-MM-dd HH:mm:ss",
            "yyyy-MM-dd hh:mm:ss tt",
            "yyyy-MM-dd",
            "yy-MM-dd",
            "MM/dd/yyyy hh:mm:ss",
            "MM/dd/yyyy HH:mm:ss",
            "MM/dd/yyyy hh:mm:ss tt",
            "MM/dd/yyyy",
            "MM/dd/yy",
            "MM/dd",
            "hh:mm:ss",
            "HH:mm:ss",
            "hh:mm:ss tt",
            "MMM dd yy",
            "ddd hh:mm",
            "ddd HH:mm",
            "ddd hh:mm tt",
            "yyyyMMddhhmmss",
            "yyyyMMddHHmmss",
            "yyyyMMddhhmmsstt"});
            this.cmbTimeStampFormat.Location = new System.Drawing.Point(81, 34);
            this.cmbTimeStampFormat.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.cmbTimeStampFormat.Name = "cmbTimeStampFormat";
            this.cmbTimeStampFormat.Size = new System.Drawing.Size(304, 24);
            this.cmbTimeStampFormat.TabIndex = 24;
            // 
            // cbxHidden
            // 
            this.cbxHidden.AutoSize = true;
            this.cbxHidden.Location = new System.Drawing.Point(207, 36);
            this.cbxHidden.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.cbxHidden.Name = "cbxHidden";
            this.cbxHidden.Size = new System.Drawing.Size(71, 20);
            this.cbxHidden.TabIndex = 31;
            this.cbxHidden.Text = "Hidden";
            this.cbxHidden.UseVisualStyleBackColor = true;
            this.cbxHidden.CheckedChanged += new System.EventHandler(this.cbxHidden_CheckedChanged);
            // 
            // cmbBoxSize
            // 
            this.cmbBoxSize.BackColor = System.Drawing.Color.White;
            this.cmbBoxSize.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbBoxSize.ForeColor = System.Drawing.Color.Black;
            this.cmbBoxSize.FormattingEnabled = true;
            this.cmbBoxSize.Items.AddRange(new object[] {
            "0.5",
            "1",
            "2",
            "3"});
            this.cmbBoxSize.Location = new System.Drawing.Point(98, 34);
            this.cmbBoxSize.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.cmbBoxSize.Name = "cmbBoxSize";
            this.cmbBoxSize.Size = new System.Drawing.Size(67, 24);
            this.cmbBoxSize.TabIndex = 33;
            // 
            // lblFieldLength
            // 
            this.lblFieldLength.AutoSize = true;
            this.lblFieldLength.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblFieldLength.Location = new System.Drawing.Point(20, 37);
            this.lblFieldLength.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblFieldLength.Name = "lblFieldLength";
            this.lblFieldLength.Size = new System.Drawing.Size(70, 16);
            this.lblFieldLength.TabIndex = 32;
            this.lblFieldLength.Text = "Field Size:";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(20, 37);
            this.label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(53, 16);
            this.label1.TabIndex = 34;
            this.label1.Text = "Format:";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.cmbBoxSize);
            this.groupBox1.Controls.Add(this.lblFieldLength);
            this.groupBox1.Controls.Add(this.cbxHidden);
            this.groupBox1.Location = new System.Drawing.Point(107, 123);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(302, 80);
            this.groupBox1.TabIndex = 36;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Properties";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.label1);
            this.groupBox2.Controls.Add(this.cmbTimeStampFormat);
            this.groupBox2.Location = new System.Drawing.Point(107, 26);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(407, 82);
            this.groupBox2.TabIndex = 37;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Date Time";
            // 
            // CntrlTimeStampProps
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.DoubleBuffered = true;
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ForeColor = System.Drawing.Color.Black;
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "CntrlTimeStampProps";
            this.Size = new System.Drawing.Size(629, 246);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.ComboBox cmbTimeStampFormat;
        private System.Windows.Forms.CheckBox cbxHidden;
        private System.Windows.Forms.ComboBox cmbBoxSize;
        private System.Windows.Forms.Label lblFieldLength;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox groupBox2;
    }
}

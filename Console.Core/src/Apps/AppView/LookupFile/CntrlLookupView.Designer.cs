namespace Console.Core.Apps.AppView.LookupFile
{
  partial class CntrlLookupView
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
      System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
      System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
      this.dataGridView1 = new System.Windows.Forms.DataGridView();
      this.lblSearchColumn = new System.Windows.Forms.Label();
      this.lblMatchField = new System.Windows.Forms.Label();
      this.cmbSearchColumn = new System.Windows.Forms.ComboBox();
      this.label3 = new System.Windows.Forms.Label();
      this.tbxLookupFile = new System.Windows.Forms.TextBox();
      this.pbxQuestion2 = new System.Windows.Forms.PictureBox();
      this.pbxQuestion1 = new System.Windows.Forms.PictureBox();
      this.pictureBox1 = new System.Windows.Forms.PictureBox();
      this.btnLookupFile = new System.Windows.Forms.Button();
      this.lbl_DataGridMsg = new System.Windows.Forms.Label();
      this.cmbMatchField = new MatchFieldBox();
      ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.pbxQuestion2)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.pbxQuestion1)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
      this.SuspendLayout();
      // 
      // dataGridView1
      // 
      this.dataGridView1.AllowUserToAddRows = false;
      this.dataGridView1.AllowUserToDeleteRows = false;
      dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
      dataGridViewCellStyle1.BackColor = System.Drawing.Color.DarkRed;
      dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
      dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
      dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
      dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
      this.dataGridView1.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
      this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
      dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
      dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Window;
      dataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.ControlText;
      dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
      dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
      dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
      this.dataGridView1.DefaultCellStyle = dataGridViewCellStyle2;
      this.dataGridView1.Location = new System.Drawing.Point(57, 234);
      this.dataGridView1.MinimumSize = new System.Drawing.Size(725, 136);
      this.dataGridView1.Name = "dataGridView1";
      this.dataGridView1.ReadOnly = true;
      this.dataGridView1.RightToLeft = System.Windows.Forms.RightToLeft.No;
      this.dataGridView1.RowHeadersVisible = false;
      this.dataGridView1.Size = new System.Drawing.Size(725, 136);
      this.dataGridView1.TabIndex = 0;
      this.dataGridView1.Visible = false;
      // 
      // lblSearchColumn
      // 
      this.lblSearchColumn.AutoSize = true;
      this.lblSearchColumn.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.lblSearchColumn.Location = new System.Drawing.Point(460, 130);
      this.lblSearchColumn.Name = "lblSearchColumn";
      this.lblSearchColumn.Size = new System.Drawing.Size(188, 24);
      this.lblSearchColumn.TabIndex = 1;
      this.lblSearchColumn.Text = "Primary Lookup Field";
      // 
      // lblMatchField
      // 
      this.lblMatchField.AutoSize = true;
      this.lblMatchField.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.lblMatchField.Location = new System.Drawing.Point(45, 130);
      this.lblMatchField.Name = "lblMatchField";
      this.lblMatchField.Size = new System.Drawing.Size(166, 24);
      this.lblMatchField.TabIndex = 4;
      this.lblMatchField.Text = "Primary Input Field";
      // 
      // cmbSearchColumn
      // 
      this.cmbSearchColumn.BackColor = System.Drawing.Color.WhiteSmoke;
      this.cmbSearchColumn.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cmbSearchColumn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.cmbSearchColumn.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.cmbSearchColumn.FormattingEnabled = true;
      this.cmbSearchColumn.Location = new System.Drawing.Point(472, 167);
      this.cmbSearchColumn.Name = "cmbSearchColumn";
      this.cmbSearchColumn.Size = new System.Drawing.Size(310, 32);
      this.cmbSearchColumn.TabIndex = 5;
      this.cmbSearchColumn.SelectedIndexChanged += new System.EventHandler(this.cmbSearchColumn_SelectedIndexChanged);
      // 
      // label3
      // 
      this.label3.AutoSize = true;
      this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.label3.Location = new System.Drawing.Point(45, 43);
      this.label3.Name = "label3";
      this.label3.Size = new System.Drawing.Size(109, 24);
      this.label3.TabIndex = 7;
      this.label3.Text = "Lookup File";
      // 
      // tbxLookupFile
      // 
      this.tbxLookupFile.BackColor = System.Drawing.Color.WhiteSmoke;
      this.tbxLookupFile.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.tbxLookupFile.Location = new System.Drawing.Point(57, 80);
      this.tbxLookupFile.Name = "tbxLookupFile";
      this.tbxLookupFile.ReadOnly = true;
      this.tbxLookupFile.Size = new System.Drawing.Size(725, 29);
      this.tbxLookupFile.TabIndex = 9;
      // 
      // pbxQuestion2
      // 
      this.pbxQuestion2.BackgroundImage = global::Console.Core.Properties.Resources.help;
      this.pbxQuestion2.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
      this.pbxQuestion2.Location = new System.Drawing.Point(651, 134);
      this.pbxQuestion2.Name = "pbxQuestion2";
      this.pbxQuestion2.Size = new System.Drawing.Size(16, 16);
      this.pbxQuestion2.TabIndex = 12;
      this.pbxQuestion2.TabStop = false;
      this.pbxQuestion2.Click += new System.EventHandler(this.pbxQuestion2_Click);
      // 
      // pbxQuestion1
      // 
      this.pbxQuestion1.BackgroundImage = global::Console.Core.Properties.Resources.help;
      this.pbxQuestion1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
      this.pbxQuestion1.Location = new System.Drawing.Point(214, 134);
      this.pbxQuestion1.Name = "pbxQuestion1";
      this.pbxQuestion1.Size = new System.Drawing.Size(16, 16);
      this.pbxQuestion1.TabIndex = 11;
      this.pbxQuestion1.TabStop = false;
      this.pbxQuestion1.Click += new System.EventHandler(this.pbxQuestion1_Click);
      // 
      // pictureBox1
      // 
      this.pictureBox1.BackgroundImage = global::Console.Core.Properties.Resources.lookup_link;
      this.pictureBox1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
      this.pictureBox1.Location = new System.Drawing.Point(383, 171);
      this.pictureBox1.Name = "pictureBox1";
      this.pictureBox1.Size = new System.Drawing.Size(72, 22);
      this.pictureBox1.TabIndex = 10;
      this.pictureBox1.TabStop = false;
      // 
      // btnLookupFile
      // 
      this.btnLookupFile.BackgroundImage = global::Console.Core.Properties.Resources.gear_small;
      this.btnLookupFile.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
      this.btnLookupFile.FlatAppearance.BorderColor = System.Drawing.Color.White;
      this.btnLookupFile.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.btnLookupFile.Location = new System.Drawing.Point(788, 78);
      this.btnLookupFile.Name = "btnLookupFile";
      this.btnLookupFile.Size = new System.Drawing.Size(35, 31);
      this.btnLookupFile.TabIndex = 8;
      this.btnLookupFile.TabStop = false;
      this.btnLookupFile.UseVisualStyleBackColor = false;
      this.btnLookupFile.Click += new System.EventHandler(this.btnLookupFile_Click);
      // 
      // lbl_DataGridMsg
      // 
      this.lbl_DataGridMsg.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.lbl_DataGridMsg.Location = new System.Drawing.Point(57, 203);
      this.lbl_DataGridMsg.Name = "lbl_DataGridMsg";
      this.lbl_DataGridMsg.Size = new System.Drawing.Size(725, 29);
      this.lbl_DataGridMsg.TabIndex = 13;
      this.lbl_DataGridMsg.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
      // 
      // cmbMatchField
      // 
      this.cmbMatchField.BackColor = System.Drawing.Color.WhiteSmoke;
      this.cmbMatchField.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cmbMatchField.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.cmbMatchField.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.cmbMatchField.ForeColor = System.Drawing.Color.Black;
      this.cmbMatchField.FormattingEnabled = true;
      this.cmbMatchField.Location = new System.Drawing.Point(57, 167);
      this.cmbMatchField.Name = "cmbMatchField";
      this.cmbMatchField.Size = new System.Drawing.Size(310, 32);
      this.cmbMatchField.TabIndex = 6;
      this.cmbMatchField.SelectedIndexChanged += new System.EventHandler(this.cmbMatchField_SelectedIndexChanged);
      // 
      // CntrlLookupView
      // 
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
      this.BackColor = System.Drawing.Color.White;
      this.Controls.Add(this.lbl_DataGridMsg);
      this.Controls.Add(this.pbxQuestion2);
      this.Controls.Add(this.pbxQuestion1);
      this.Controls.Add(this.pictureBox1);
      this.Controls.Add(this.tbxLookupFile);
      this.Controls.Add(this.btnLookupFile);
      this.Controls.Add(this.label3);
      this.Controls.Add(this.cmbMatchField);
      this.Controls.Add(this.cmbSearchColumn);
      this.Controls.Add(this.lblMatchField);
      this.Controls.Add(this.lblSearchColumn);
      this.Controls.Add(this.dataGridView1);
      this.DoubleBuffered = true;
      this.Name = "CntrlLookupView";
      this.Size = new System.Drawing.Size(868, 385);
      this.SizeChanged += new System.EventHandler(this.CntrlLookupView_SizeChanged);
      ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.pbxQuestion2)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.pbxQuestion1)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion

    private System.Windows.Forms.DataGridView dataGridView1;
    private System.Windows.Forms.Label lblSearchColumn;
    private System.Windows.Forms.Label lblMatchField;
    private System.Windows.Forms.ComboBox cmbSearchColumn;
    private MatchFieldBox cmbMatchField;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.Button btnLookupFile;
    private System.Windows.Forms.TextBox tbxLookupFile;
    private System.Windows.Forms.PictureBox pictureBox1;
    private System.Windows.Forms.PictureBox pbxQuestion1;
    private System.Windows.Forms.PictureBox pbxQuestion2;
    private System.Windows.Forms.Label lbl_DataGridMsg;
  }
}

using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Console.Core.Sync.View
{
  partial class CntrlIpAndPortProps2
  {
    /// <summary> 
    /// Required designer variable.
    /// </summary>
    private IContainer components = null;

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.lblDisplayName = new System.Windows.Forms.Label();
      this.btn_Cancel = new System.Windows.Forms.Button();
      this.btn_OK = new System.Windows.Forms.Button();
      this.tbx_Port = new System.Windows.Forms.TextBox();
      this.cmb_AvailableIPs = new System.Windows.Forms.ComboBox();
      this.groupBox1 = new System.Windows.Forms.GroupBox();
      this.btn_CheckPortUsage = new System.Windows.Forms.Button();
      this.label1 = new System.Windows.Forms.Label();
      this.lbl_IpAddrDescription = new System.Windows.Forms.Label();
      this.tbx_IpAddr1 = new System.Windows.Forms.TextBox();
      this.groupBox3 = new System.Windows.Forms.GroupBox();
      this.label2 = new System.Windows.Forms.Label();
      this.label3 = new System.Windows.Forms.Label();
      this.tbx_IpAddr4 = new System.Windows.Forms.TextBox();
      this.tbx_IpAddr3 = new System.Windows.Forms.TextBox();
      this.tbx_IpAddr2 = new System.Windows.Forms.TextBox();
      this.groupBox1.SuspendLayout();
      this.groupBox3.SuspendLayout();
      this.SuspendLayout();
      // 
      // lblDisplayName
      // 
      this.lblDisplayName.Font = new Font("Microsoft Sans Serif", 15.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
      this.lblDisplayName.Location = new Point(135, 16);
      this.lblDisplayName.Name = "lblDisplayName";
      this.lblDisplayName.Size = new Size(430, 35);
      this.lblDisplayName.TabIndex = 33;
      this.lblDisplayName.Text = "Network Sync";
      this.lblDisplayName.TextAlign = ContentAlignment.TopCenter;
      // 
      // btn_Cancel
      // 
      this.btn_Cancel.BackColor = Color.Gray;
      this.btn_Cancel.FlatAppearance.BorderColor = Color.Black;
      this.btn_Cancel.FlatStyle = FlatStyle.Flat;
      this.btn_Cancel.Font = new Font("Microsoft Sans Serif", 14.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
      this.btn_Cancel.ForeColor = Color.White;
      this.btn_Cancel.Location = new Point(361, 354);
      this.btn_Cancel.Margin = new Padding(4, 3, 4, 3);
      this.btn_Cancel.Name = "btn_Cancel";
      this.btn_Cancel.Size = new Size(113, 58);
      this.btn_Cancel.TabIndex = 36;
      this.btn_Cancel.Text = "Cancel";
      this.btn_Cancel.UseVisualStyleBackColor = false;
      this.btn_Cancel.Click += new System.EventHandler(this.button2_Click);
      // 
      // btn_OK
      // 
      this.btn_OK.BackColor = Color.Gray;
      this.btn_OK.FlatAppearance.BorderColor = Color.Black;
      this.btn_OK.FlatStyle = FlatStyle.Flat;
      this.btn_OK.Font = new Font("Microsoft Sans Serif", 14.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
      this.btn_OK.ForeColor = Color.White;
      this.btn_OK.Location = new Point(214, 354);
      this.btn_OK.Margin = new Padding(4, 3, 4, 3);
      this.btn_OK.Name = "btn_OK";
      this.btn_OK.Size = new Size(113, 58);
      this.btn_OK.TabIndex = 35;
      this.btn_OK.Text = "OK";
      this.btn_OK.UseVisualStyleBackColor = false;
      this.btn_OK.Click += new System.EventHandler(this.button1_Click);
      // 
      // tbx_Port
      // 
      this.tbx_Port.AllowDrop = true;
      this.tbx_Port.BackColor = Color.White;
      this.tbx_Port.Font = new Font("Microsoft Sans Serif", 14.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
      this.tbx_Port.ForeColor = Color.Black;
      this.tbx_Port.Location = new Point(29, 30);
      this.tbx_Port.MaxLength = 5;
      this.tbx_Port.Name = "tbx_Port";
      this.tbx_Port.Size = new Size(84, 29);
      this.tbx_Port.TabIndex = 38;
      this.tbx_Port.Text = "65535";
      // 
      // cmb_AvailableIPs
      // 
      this.cmb_AvailableIPs.BackColor = Color.White;
      this.cmb_AvailableIPs.DropDownStyle = ComboBoxStyle.DropDownList;
      this.cmb_AvailableIPs.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
      this.cmb_AvailableIPs.ForeColor = Color.Black;
      this.cmb_AvailableIPs.FormattingEnabled = true;
      this.cmb_AvailableIPs.Items.AddRange(new object[] {
            "Select IP Address"});
      this.cmb_AvailableIPs.Location = new Point(29, 95);
      this.cmb_AvailableIPs.Name = "cmb_AvailableIPs";
      this.cmb_AvailableIPs.Size = new Size(207, 28);
      this.cmb_AvailableIPs.TabIndex = 40;
      this.cmb_AvailableIPs.SelectedIndexChanged += new System.EventHandler(this.cmb_AvailableIPs_SelectedIndexChanged);
      this.cmb_AvailableIPs.DropDownClosed += new System.EventHandler(this.cmb_AvailableIPs_DropDownClosed);
      // 
      // groupBox1
      // 
      this.groupBox1.Controls.Add(this.btn_CheckPortUsage);
      this.groupBox1.Controls.Add(this.label1);
      this.groupBox1.Controls.Add(this.tbx_Port);
      this.groupBox1.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
      this.groupBox1.Location = new Point(53, 239);
      this.groupBox1.Name = "groupBox1";
      this.groupBox1.Size = new Size(596, 79);
      this.groupBox1.TabIndex = 47;
      this.groupBox1.TabStop = false;
      this.groupBox1.Text = "Server Port";
      // 
      // btn_CheckPortUsage
      // 
      this.btn_CheckPortUsage.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
      this.btn_CheckPortUsage.Location = new Point(119, 29);
      this.btn_CheckPortUsage.Name = "btn_CheckPortUsage";
      this.btn_CheckPortUsage.Size = new Size(117, 31);
      this.btn_CheckPortUsage.TabIndex = 64;
      this.btn_CheckPortUsage.Text = "Check Usage";
      this.btn_CheckPortUsage.UseVisualStyleBackColor = true;
      this.btn_CheckPortUsage.Click += new System.EventHandler(this.btn_CheckPortUsage_Click);
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
      this.label1.Location = new Point(255, 37);
      this.label1.Name = "label1";
      this.label1.Size = new Size(239, 16);
      this.label1.TabIndex = 59;
      this.label1.Text = "Set Server Port  (Range: 10021 - 65535)";
      // 
      // lbl_IpAddrDescription
      // 
      this.lbl_IpAddrDescription.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
      this.lbl_IpAddrDescription.Location = new Point(263, 80);
      this.lbl_IpAddrDescription.Name = "lbl_IpAddrDescription";
      this.lbl_IpAddrDescription.Size = new Size(317, 61);
      this.lbl_IpAddrDescription.TabIndex = 54;
      this.lbl_IpAddrDescription.Text = "N/A";
      // 
      // tbx_IpAddr1
      // 
      this.tbx_IpAddr1.AllowDrop = true;
      this.tbx_IpAddr1.BackColor = Color.White;
      this.tbx_IpAddr1.Font = new Font("Microsoft Sans Serif", 14.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
      this.tbx_IpAddr1.ForeColor = Color.Black;
      this.tbx_IpAddr1.Location = new Point(29, 58);
      this.tbx_IpAddr1.MaxLength = 3;
      this.tbx_IpAddr1.Name = "tbx_IpAddr1";
      this.tbx_IpAddr1.Size = new Size(48, 29);
      this.tbx_IpAddr1.TabIndex = 53;
      this.tbx_IpAddr1.Text = "000";
      // 
      // groupBox3
      // 
      this.groupBox3.Controls.Add(this.label2);
      this.groupBox3.Controls.Add(this.label3);
      this.groupBox3.Controls.Add(this.tbx_IpAddr4);
      this.groupBox3.Controls.Add(this.tbx_IpAddr3);
      this.groupBox3.Controls.Add(this.tbx_IpAddr2);
      this.groupBox3.Controls.Add(this.cmb_AvailableIPs);
      this.groupBox3.Controls.Add(this.lbl_IpAddrDescription);
      this.groupBox3.Controls.Add(this.tbx_IpAddr1);
      this.groupBox3.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
      this.groupBox3.Location = new Point(53, 70);
      this.groupBox3.Name = "groupBox3";
      this.groupBox3.Size = new Size(596, 144);
      this.groupBox3.TabIndex = 49;
      this.groupBox3.TabStop = false;
      this.groupBox3.Text = "Server IP Address";
      // 
      // label2
      // 
      this.label2.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
      this.label2.Location = new Point(255, 58);
      this.label2.Name = "label2";
      this.label2.Size = new Size(325, 17);
      this.label2.TabIndex = 65;
      this.label2.Text = "Current IP address description:";
      // 
      // label3
      // 
      this.label3.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
      this.label3.Location = new Point(27, 25);
      this.label3.Name = "label3";
      this.label3.Size = new Size(310, 23);
      this.label3.TabIndex = 64;
      this.label3.Text = "Select or enter an IP address:";
      this.label3.TextAlign = ContentAlignment.BottomLeft;
      // 
      // tbx_IpAddr4
      // 
      this.tbx_IpAddr4.AllowDrop = true;
      this.tbx_IpAddr4.BackColor = Color.White;
      this.tbx_IpAddr4.Font = new Font("Microsoft Sans Serif", 14.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
      this.tbx_IpAddr4.ForeColor = Color.Black;
      this.tbx_IpAddr4.Location = new Point(188, 58);
      this.tbx_IpAddr4.MaxLength = 3;
      this.tbx_IpAddr4.Name = "tbx_IpAddr4";
      this.tbx_IpAddr4.Size = new Size(48, 29);
      this.tbx_IpAddr4.TabIndex = 62;
      // 
      // tbx_IpAddr3
      // 
      this.tbx_IpAddr3.AllowDrop = true;
      this.tbx_IpAddr3.BackColor = Color.White;
      this.tbx_IpAddr3.Font = new Font("Microsoft Sans Serif", 14.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
      this.tbx_IpAddr3.ForeColor = Color.Black;
      this.tbx_IpAddr3.Location = new Point(135, 58);
      this.tbx_IpAddr3.MaxLength = 3;
      this.tbx_IpAddr3.Name = "tbx_IpAddr3";
      this.tbx_IpAddr3.Size = new Size(48, 29);
      this.tbx_IpAddr3.TabIndex = 61;
      // 
      // tbx_IpAddr2
      // 
      this.tbx_IpAddr2.AllowDrop = true;
      this.tbx_IpAddr2.BackColor = Color.White;
      this.tbx_IpAddr2.Font = new Font("Microsoft Sans Serif", 14.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
      this.tbx_IpAddr2.ForeColor = Color.Black;
      this.tbx_IpAddr2.Location = new Point(82, 58);
      this.tbx_IpAddr2.MaxLength = 3;
      this.tbx_IpAddr2.Name = "tbx_IpAddr2";
      this.tbx_IpAddr2.Size = new Size(48, 29);
      this.tbx_IpAddr2.TabIndex = 60;
      // 
      // CntrlIpAndPortProps2
      // 
      this.AutoScaleMode = AutoScaleMode.Inherit;
      this.BackColor = Color.WhiteSmoke;
      this.Controls.Add(this.groupBox3);
      this.Controls.Add(this.groupBox1);
      this.Controls.Add(this.btn_Cancel);
      this.Controls.Add(this.btn_OK);
      this.Controls.Add(this.lblDisplayName);
      this.DoubleBuffered = true;
      this.ForeColor = Color.Black;
      this.Name = "CntrlIpAndPortProps2";
      this.Size = new Size(702, 428);
      this.groupBox1.ResumeLayout(false);
      this.groupBox1.PerformLayout();
      this.groupBox3.ResumeLayout(false);
      this.groupBox3.PerformLayout();
      this.ResumeLayout(false);

    }

    #endregion

    private Label lblDisplayName;
    private Button btn_Cancel;
    private Button btn_OK;
    private TextBox tbx_Port;
    private ComboBox cmb_AvailableIPs;
    private GroupBox groupBox1;
    private Button btn_CheckPortUsage;
    private TextBox tbx_IpAddr1;
    private Label lbl_IpAddrDescription;
    private GroupBox groupBox3;
    private Label label1;
    private TextBox tbx_IpAddr4;
    private TextBox tbx_IpAddr3;
    private TextBox tbx_IpAddr2;
    private Label label3;
    private Label label2;
  }
}

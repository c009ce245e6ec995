/*
 * Shows a USB mode picker inside the shared animated container, preselected from the flag passed
 * to _Show. OK turns the chosen item into a legacy flag, saves it as "UseLegacyCommunication",
 * switches the USB manager and collapses. Cancel only collapses. Both clear the static instance so
 * a later _Show can open the picker again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Console.Core.Sync.View
{
    public class CntrlUsbOptions : UserControl
    {
        /// <summary>
        /// Non-null while the picker is open, so repeated _Show calls do nothing until OK or Cancel
        /// resets it.
        /// </summary>
        private static CntrlUsbOptions Instance;
        private IContainer components;
        private Label lblTitle;
        private Button btn_Cancel;
        private Button btn_OK;
        private ComboBox cmb_Modes;
        private Label lblMode;

        public static void _Show(bool legacy)
        {
            if (Instance == null)
            {
                Instance = new CntrlUsbOptions();
                Instance.SetFieldProps(legacy);

                SubControls.CntrlAnimatedContainer.Instance.Expand(Instance);
                Instance.Focus();
            }
        }

        public CntrlUsbOptions()
        {
            InitializeComponent();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            bool useLegacy = false;
            // Only the exact text "WMDC Legacy Mode" gives true, so "Serial Mode" saves false.
            if (cmb_Modes.SelectedItem.ToString().Equals("WMDC Legacy Mode"))
            {
                useLegacy = true;
            }
            DC.Cfg.SetValue("UseLegacyCommunication", useLegacy);
            ComPort.UsbManager.ChangeModes(useLegacy);
            SubControls.CntrlAnimatedContainer.Instance.Collapse();
            Instance = null;
        }

        private void button2_Click(object sender, EventArgs e)
        {
            SubControls.CntrlAnimatedContainer.Instance.Collapse();
            Instance = null;
        }

        /// <summary>
        /// Index 0 is "WMDC Legacy Mode" and index 1 is "Serial Mode", following the Items order
        /// set in InitializeComponent.
        /// </summary>
        private void SetFieldProps(bool legacy)
        {
            if (legacy)
            {
                cmb_Modes.SelectedIndex = 0;
            }
            else
            {
                cmb_Modes.SelectedIndex = 1;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void cmb_Modes_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        private void cmb_Modes_DropDownClosed(object sender, EventArgs e)
        {

        }

        private void InitializeComponent()
        {
            lblTitle = new Label();
            btn_Cancel = new Button();
            btn_OK = new Button();
            cmb_Modes = new ComboBox();
            lblMode = new Label();
            SuspendLayout();
            // 
            // lblTitle
            // 
            lblTitle.Font = new Font("Microsoft Sans Serif", 15.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            lblTitle.Location = new Point(135, 16);
            lblTitle.Name = "lblTitle";
            lblTitle.Size = new Size(430, 35);
            lblTitle.TabIndex = 33;
            lblTitle.Text = "USB Options";
            lblTitle.TextAlign = ContentAlignment.TopCenter;
            // 
            // btn_Cancel
            // 
            btn_Cancel.BackColor = Color.Gray;
            btn_Cancel.FlatAppearance.BorderColor = Color.Black;
            btn_Cancel.FlatStyle = FlatStyle.Flat;
            btn_Cancel.Font = new Font("Microsoft Sans Serif", 14.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            btn_Cancel.ForeColor = Color.White;
            btn_Cancel.Location = new Point(361, 200);
            btn_Cancel.Margin = new Padding(4, 3, 4, 3);
            btn_Cancel.Name = "btn_Cancel";
            btn_Cancel.Size = new Size(113, 58);
            btn_Cancel.TabIndex = 36;
            btn_Cancel.Text = "Cancel";
            btn_Cancel.UseVisualStyleBackColor = false;
            btn_Cancel.Click += new EventHandler(button2_Click);
            // 
            // btn_OK
            // 
            btn_OK.BackColor = Color.Gray;
            btn_OK.FlatAppearance.BorderColor = Color.Black;
            btn_OK.FlatStyle = FlatStyle.Flat;
            btn_OK.Font = new Font("Microsoft Sans Serif", 14.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            btn_OK.ForeColor = Color.White;
            btn_OK.Location = new Point(214, 200);
            btn_OK.Margin = new Padding(4, 3, 4, 3);
            btn_OK.Name = "btn_OK";
            btn_OK.Size = new Size(113, 58);
            btn_OK.TabIndex = 35;
            btn_OK.Text = "OK";
            btn_OK.UseVisualStyleBackColor = false;
            btn_OK.Click += new EventHandler(button1_Click);
            // 
            // cmb_Modes
            // 
            cmb_Modes.BackColor = Color.White;
            cmb_Modes.DropDownStyle = ComboBoxStyle.DropDownList;
            cmb_Modes.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            cmb_Modes.ForeColor = Color.Black;
            cmb_Modes.FormattingEnabled = true;
            cmb_Modes.Items.AddRange(new object[] { "WMDC Legacy Mode", "Serial Mode" });
            cmb_Modes.Location = new Point(27, 105);
            cmb_Modes.Name = "cmb_Modes";
            cmb_Modes.Size = new Size(207, 28);
            cmb_Modes.TabIndex = 40;
            cmb_Modes.SelectedIndexChanged += new EventHandler(cmb_Modes_SelectedIndexChanged);
            cmb_Modes.DropDownClosed += new EventHandler(cmb_Modes_DropDownClosed);
            // 
            // lblMode
            // 
            lblMode.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            lblMode.Location = new Point(27, 65);
            lblMode.Name = "lblMode";
            lblMode.Size = new Size(310, 23);
            lblMode.TabIndex = 64;
            lblMode.Text = "Select USB Mode:";
            lblMode.TextAlign = ContentAlignment.BottomLeft;
            // 
            // CntrlUsbOptions
            // 
            AutoScaleMode = AutoScaleMode.Inherit;
            BackColor = Color.WhiteSmoke;
            Controls.Add(lblMode);
            Controls.Add(cmb_Modes);
            Controls.Add(btn_Cancel);
            Controls.Add(btn_OK);
            Controls.Add(lblTitle);
            DoubleBuffered = true;
            ForeColor = Color.Black;
            Name = "CntrlUsbOptions";
            Size = new Size(702, 428);
            ResumeLayout(false);
        }
    }
}

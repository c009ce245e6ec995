#region Using Directives

using System.ComponentModel;
using System.Windows.Forms;

#endregion

namespace Console.Common.DashUI
{
    public partial class VALBERIOApp
    {
        #region Component Designer generated code

        /// <summary>
        /// Clean up any resources being used
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private IContainer components;
        private LabelEx lblTitle;
        private VALBERIOButton valberioButton1;
        private VALBERIOButton valberioButton2;
        private VALBERIOButton valberioButton3;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            lblTitle = new LabelEx();
            valberioButton3 = new VALBERIOButton();
            valberioButton2 = new VALBERIOButton();
            valberioButton1 = new VALBERIOButton();
            SuspendLayout();
            // 
            // lblTitle
            // 
            lblTitle.BackColor = System.Drawing.Color.Black;
            lblTitle.ForeColor = System.Drawing.Color.White;
            lblTitle.Location = new System.Drawing.Point(0, 0);
            lblTitle.Name = "lblTitle";
            lblTitle.Size = new System.Drawing.Size(240, 20);
            lblTitle.Tag = "t";
            lblTitle.Text = "label1";
            lblTitle.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // valberioButton3
            // 
            valberioButton3.AutoRefreshCount = true;
            valberioButton3.BackColor = System.Drawing.Color.Black;
            valberioButton3.CountTitle = "Record";
            valberioButton3.ForeColor = System.Drawing.Color.White;
            valberioButton3.Location = new System.Drawing.Point(160, 259);
            valberioButton3.Name = "valberioButton3";
            valberioButton3.Size = new System.Drawing.Size(80, 46);
            valberioButton3.TabIndex = 33;
            valberioButton3.TabStop = false;
            valberioButton3.Tag = "3";
            // 
            // valberioButton2
            // 
            valberioButton2.AutoRefreshCount = true;
            valberioButton2.BackColor = System.Drawing.Color.Black;
            valberioButton2.CountTitle = "Record";
            valberioButton2.ForeColor = System.Drawing.Color.White;
            valberioButton2.Location = new System.Drawing.Point(80, 259);
            valberioButton2.Name = "valberioButton2";
            valberioButton2.Size = new System.Drawing.Size(80, 46);
            valberioButton2.TabIndex = 32;
            valberioButton2.TabStop = false;
            valberioButton2.Tag = "2";
            // 
            // valberioButton1
            // 
            valberioButton1.AutoRefreshCount = true;
            valberioButton1.BackColor = System.Drawing.Color.Black;
            valberioButton1.CountTitle = "Record";
            valberioButton1.ForeColor = System.Drawing.Color.White;
            valberioButton1.Location = new System.Drawing.Point(0, 259);
            valberioButton1.Name = "valberioButton1";
            valberioButton1.Size = new System.Drawing.Size(80, 46);
            valberioButton1.TabIndex = 31;
            valberioButton1.TabStop = false;
            valberioButton1.Tag = "1";
            // 
            // VALBERIOApp
            // 
            AutoScaleMode = AutoScaleMode.None;
            BackColor = System.Drawing.Color.WhiteSmoke;
            Controls.Add(valberioButton3);
            Controls.Add(valberioButton2);
            Controls.Add(valberioButton1);
            Controls.Add(lblTitle);
            Name = "VALBERIOApp";
            Size = new System.Drawing.Size(240, 305);
            MouseMove += VALBERIOApp_MouseMove;
            ResumeLayout(false);
        }

        #endregion Windows Form Designer generated code

        #endregion Component Designer generated code
    }
}

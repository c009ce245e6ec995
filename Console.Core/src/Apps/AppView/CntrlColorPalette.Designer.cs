namespace Console.Core.Apps.AppView
{
    partial class CntrlColorPalette
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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
            this.label3 = new System.Windows.Forms.Label();
            this.btn_Selection = new System.Windows.Forms.Button();
            this.btn_Primary = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.colorDialog1 = new System.Windows.Forms.ColorDialog();
            this.btn_Secondary = new System.Windows.Forms.Button();
            this.cbx_UseSecondary = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.ForeColor = System.Drawing.Color.Black;
            this.label3.Location = new System.Drawing.Point(-4, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(133, 24);
            this.label3.TabIndex = 15;
            this.label3.Text = "Custom Colors";
            // 
            // btn_Selection
            // 
            this.btn_Selection.BackColor = System.Drawing.Color.DimGray;
            this.btn_Selection.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_Selection.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btn_Selection.ForeColor = System.Drawing.Color.White;
            this.btn_Selection.Location = new System.Drawing.Point(185, 42);
            this.btn_Selection.Name = "btn_Selection";
            this.btn_Selection.Size = new System.Drawing.Size(68, 64);
            this.btn_Selection.TabIndex = 11;
            this.btn_Selection.UseVisualStyleBackColor = false;
            this.btn_Selection.Click += new System.EventHandler(this.btn_Selection_Click);
            // 
            // btn_Primary
            // 
            this.btn_Primary.BackColor = System.Drawing.Color.DimGray;
            this.btn_Primary.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_Primary.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btn_Primary.ForeColor = System.Drawing.Color.White;
            this.btn_Primary.Location = new System.Drawing.Point(16, 42);
            this.btn_Primary.Name = "btn_Primary";
            this.btn_Primary.Size = new System.Drawing.Size(68, 64);
            this.btn_Primary.TabIndex = 13;
            this.btn_Primary.UseVisualStyleBackColor = false;
            this.btn_Primary.Click += new System.EventHandler(this.btn_Primary_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.ForeColor = System.Drawing.Color.Black;
            this.label2.Location = new System.Drawing.Point(259, 64);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(75, 20);
            this.label2.TabIndex = 14;
            this.label2.Text = "Selection";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.ForeColor = System.Drawing.Color.Black;
            this.label1.Location = new System.Drawing.Point(90, 64);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(61, 20);
            this.label1.TabIndex = 12;
            this.label1.Text = "Primary";
            // 
            // btn_Secondary
            // 
            this.btn_Secondary.BackColor = System.Drawing.Color.DimGray;
            this.btn_Secondary.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_Secondary.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btn_Secondary.ForeColor = System.Drawing.Color.White;
            this.btn_Secondary.Location = new System.Drawing.Point(16, 118);
            this.btn_Secondary.Name = "btn_Secondary";
            this.btn_Secondary.Size = new System.Drawing.Size(68, 64);
            this.btn_Secondary.TabIndex = 17;
            this.btn_Secondary.UseVisualStyleBackColor = false;
            this.btn_Secondary.Click += new System.EventHandler(this.btn_Secondary_Click);
            // 
            // cbx_UseSecondary
            // 
            this.cbx_UseSecondary.AutoSize = true;
            this.cbx_UseSecondary.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cbx_UseSecondary.Location = new System.Drawing.Point(94, 139);
            this.cbx_UseSecondary.Name = "cbx_UseSecondary";
            this.cbx_UseSecondary.Size = new System.Drawing.Size(104, 24);
            this.cbx_UseSecondary.TabIndex = 18;
            this.cbx_UseSecondary.Text = "Secondary";
            this.cbx_UseSecondary.UseVisualStyleBackColor = true;
            this.cbx_UseSecondary.CheckedChanged += new System.EventHandler(this.cbx_UseSecondary_CheckedChanged);
            // 
            // CntrlColorPalette
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.cbx_UseSecondary);
            this.Controls.Add(this.btn_Secondary);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.btn_Selection);
            this.Controls.Add(this.btn_Primary);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.ForeColor = System.Drawing.Color.Black;
            this.Name = "CntrlColorPalette";
            this.Size = new System.Drawing.Size(363, 208);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button btn_Selection;
        private System.Windows.Forms.Button btn_Primary;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ColorDialog colorDialog1;
        private System.Windows.Forms.Button btn_Secondary;
        private System.Windows.Forms.CheckBox cbx_UseSecondary;
    }
}

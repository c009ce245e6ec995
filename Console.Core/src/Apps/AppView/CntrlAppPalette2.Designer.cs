namespace Console.Core.Apps.AppView
{
    partial class CntrlAppPalette2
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

        private System.Windows.Forms.Button btn_SaveSuiteAs;
        private System.Windows.Forms.Button btn_SendToDevice;
        private System.Windows.Forms.Button btn_OpenSuite;
        private System.Windows.Forms.Button btn_SaveSuite;
        private System.Windows.Forms.Button btn_NewApp;
        private System.Windows.Forms.Button btn_NewSuite;
        private System.Windows.Forms.Button btn_CopyApp;
        private System.Windows.Forms.Button btn_CopyAppTo;
        private System.Windows.Forms.Button btn_DeleteApp;

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.btn_NewApp = new System.Windows.Forms.Button();
            this.btn_OpenSuite = new System.Windows.Forms.Button();
            this.btn_SaveSuite = new System.Windows.Forms.Button();
            this.btn_SaveSuiteAs = new System.Windows.Forms.Button();
            this.btn_SendToDevice = new System.Windows.Forms.Button();
            this.btn_NewSuite = new System.Windows.Forms.Button();
            this.btn_CopyApp = new System.Windows.Forms.Button();
            this.btn_CopyAppTo = new System.Windows.Forms.Button();
            this.btn_DeleteApp = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // btn_NewApp
            // 
            this.btn_NewApp.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.btn_NewApp.BackColor = System.Drawing.Color.Transparent;
            this.btn_NewApp.BackgroundImage = global::Console.Core.Properties.Resources.appPal_new_suite_app_up;
            this.btn_NewApp.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btn_NewApp.FlatAppearance.BorderColor = System.Drawing.Color.DimGray;
            this.btn_NewApp.FlatAppearance.BorderSize = 0;
            this.btn_NewApp.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Gray;
            this.btn_NewApp.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Gray;
            this.btn_NewApp.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_NewApp.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btn_NewApp.ForeColor = System.Drawing.Color.White;
            this.btn_NewApp.Location = new System.Drawing.Point(386, 10);
            this.btn_NewApp.Name = "btn_NewApp";
            this.btn_NewApp.Size = new System.Drawing.Size(140, 57);
            this.btn_NewApp.TabIndex = 5;
            this.btn_NewApp.Text = "           New\r\n           App";
            this.btn_NewApp.UseVisualStyleBackColor = false;
            // 
            // btn_OpenSuite
            // 
            this.btn_OpenSuite.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.btn_OpenSuite.BackColor = System.Drawing.Color.Transparent;
            this.btn_OpenSuite.BackgroundImage = global::Console.Core.Properties.Resources.appPal_open_suite_up;
            this.btn_OpenSuite.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btn_OpenSuite.FlatAppearance.BorderColor = System.Drawing.Color.DimGray;
            this.btn_OpenSuite.FlatAppearance.BorderSize = 0;
            this.btn_OpenSuite.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Gray;
            this.btn_OpenSuite.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Gray;
            this.btn_OpenSuite.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_OpenSuite.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btn_OpenSuite.ForeColor = System.Drawing.Color.White;
            this.btn_OpenSuite.Location = new System.Drawing.Point(10, 73);
            this.btn_OpenSuite.Name = "btn_OpenSuite";
            this.btn_OpenSuite.Size = new System.Drawing.Size(140, 57);
            this.btn_OpenSuite.TabIndex = 2;
            this.btn_OpenSuite.Text = "           Open\r\n           Suite";
            this.btn_OpenSuite.UseVisualStyleBackColor = false;
            // 
            // btn_SaveSuite
            // 
            this.btn_SaveSuite.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.btn_SaveSuite.BackColor = System.Drawing.Color.Transparent;
            this.btn_SaveSuite.BackgroundImage = global::Console.Core.Properties.Resources.appPal_save_suite_up;
            this.btn_SaveSuite.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btn_SaveSuite.FlatAppearance.BorderColor = System.Drawing.Color.DimGray;
            this.btn_SaveSuite.FlatAppearance.BorderSize = 0;
            this.btn_SaveSuite.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Gray;
            this.btn_SaveSuite.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Gray;
            this.btn_SaveSuite.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_SaveSuite.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btn_SaveSuite.ForeColor = System.Drawing.Color.White;
            this.btn_SaveSuite.Location = new System.Drawing.Point(156, 10);
            this.btn_SaveSuite.Name = "btn_SaveSuite";
            this.btn_SaveSuite.Size = new System.Drawing.Size(140, 57);
            this.btn_SaveSuite.TabIndex = 4;
            this.btn_SaveSuite.Text = "           Save\r\n           Suite";
            this.btn_SaveSuite.UseVisualStyleBackColor = false;
            // 
            // btn_SaveSuiteAs
            // 
            this.btn_SaveSuiteAs.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.btn_SaveSuiteAs.BackColor = System.Drawing.Color.Transparent;
            this.btn_SaveSuiteAs.BackgroundImage = global::Console.Core.Properties.Resources.appPal_save_suite_as_up;
            this.btn_SaveSuiteAs.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btn_SaveSuiteAs.FlatAppearance.BorderColor = System.Drawing.Color.DimGray;
            this.btn_SaveSuiteAs.FlatAppearance.BorderSize = 0;
            this.btn_SaveSuiteAs.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Gray;
            this.btn_SaveSuiteAs.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Gray;
            this.btn_SaveSuiteAs.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_SaveSuiteAs.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btn_SaveSuiteAs.ForeColor = System.Drawing.Color.White;
            this.btn_SaveSuiteAs.Location = new System.Drawing.Point(156, 73);
            this.btn_SaveSuiteAs.Name = "btn_SaveSuiteAs";
            this.btn_SaveSuiteAs.Size = new System.Drawing.Size(140, 57);
            this.btn_SaveSuiteAs.TabIndex = 0;
            this.btn_SaveSuiteAs.Text = "           Save\r\n           Suite As";
            this.btn_SaveSuiteAs.UseVisualStyleBackColor = false;
            // 
            // btn_SendToDevice
            // 
            this.btn_SendToDevice.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.btn_SendToDevice.BackColor = System.Drawing.Color.Transparent;
            this.btn_SendToDevice.BackgroundImage = global::Console.Core.Properties.Resources.appPal_send_to_device_full_up;
            this.btn_SendToDevice.FlatAppearance.BorderColor = System.Drawing.Color.DimGray;
            this.btn_SendToDevice.FlatAppearance.BorderSize = 0;
            this.btn_SendToDevice.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Gray;
            this.btn_SendToDevice.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Gray;
            this.btn_SendToDevice.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_SendToDevice.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btn_SendToDevice.ForeColor = System.Drawing.Color.White;
            this.btn_SendToDevice.Location = new System.Drawing.Point(874, 10);
            this.btn_SendToDevice.Name = "btn_SendToDevice";
            this.btn_SendToDevice.Size = new System.Drawing.Size(140, 118);
            this.btn_SendToDevice.TabIndex = 1;
            this.btn_SendToDevice.Text = "\r\n\r\n\r\n\r\nSend to Device";
            this.btn_SendToDevice.UseVisualStyleBackColor = false;
            // 
            // btn_NewSuite
            // 
            this.btn_NewSuite.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.btn_NewSuite.BackColor = System.Drawing.Color.Transparent;
            this.btn_NewSuite.BackgroundImage = global::Console.Core.Properties.Resources.appPal_new_suite_app_up;
            this.btn_NewSuite.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btn_NewSuite.FlatAppearance.BorderColor = System.Drawing.Color.DimGray;
            this.btn_NewSuite.FlatAppearance.BorderSize = 0;
            this.btn_NewSuite.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Gray;
            this.btn_NewSuite.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Gray;
            this.btn_NewSuite.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_NewSuite.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btn_NewSuite.ForeColor = System.Drawing.Color.White;
            this.btn_NewSuite.Location = new System.Drawing.Point(10, 10);
            this.btn_NewSuite.Name = "btn_NewSuite";
            this.btn_NewSuite.Size = new System.Drawing.Size(140, 57);
            this.btn_NewSuite.TabIndex = 6;
            this.btn_NewSuite.Text = "           New\r\n           Suite";
            this.btn_NewSuite.UseVisualStyleBackColor = false;
            // 
            // btn_CopyApp
            // 
            this.btn_CopyApp.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.btn_CopyApp.BackColor = System.Drawing.Color.Transparent;
            this.btn_CopyApp.BackgroundImage = global::Console.Core.Properties.Resources.appPal_copy_app_up;
            this.btn_CopyApp.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btn_CopyApp.FlatAppearance.BorderColor = System.Drawing.Color.DimGray;
            this.btn_CopyApp.FlatAppearance.BorderSize = 0;
            this.btn_CopyApp.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Gray;
            this.btn_CopyApp.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Gray;
            this.btn_CopyApp.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_CopyApp.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btn_CopyApp.ForeColor = System.Drawing.Color.White;
            this.btn_CopyApp.Location = new System.Drawing.Point(532, 10);
            this.btn_CopyApp.Name = "btn_CopyApp";
            this.btn_CopyApp.Size = new System.Drawing.Size(140, 57);
            this.btn_CopyApp.TabIndex = 7;
            this.btn_CopyApp.Text = "           Copy\r\n           App";
            this.btn_CopyApp.UseVisualStyleBackColor = false;
            // 
            // btn_CopyAppTo
            // 
            this.btn_CopyAppTo.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.btn_CopyAppTo.BackColor = System.Drawing.Color.Transparent;
            this.btn_CopyAppTo.BackgroundImage = global::Console.Core.Properties.Resources.appPal_copy_app_to_up;
            this.btn_CopyAppTo.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btn_CopyAppTo.FlatAppearance.BorderColor = System.Drawing.Color.DimGray;
            this.btn_CopyAppTo.FlatAppearance.BorderSize = 0;
            this.btn_CopyAppTo.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Gray;
            this.btn_CopyAppTo.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Gray;
            this.btn_CopyAppTo.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_CopyAppTo.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btn_CopyAppTo.ForeColor = System.Drawing.Color.White;
            this.btn_CopyAppTo.Location = new System.Drawing.Point(532, 73);
            this.btn_CopyAppTo.Name = "btn_CopyAppTo";
            this.btn_CopyAppTo.Size = new System.Drawing.Size(140, 57);
            this.btn_CopyAppTo.TabIndex = 8;
            this.btn_CopyAppTo.Text = "           Copy\r\n           App To";
            this.btn_CopyAppTo.UseVisualStyleBackColor = false;
            // 
            // btn_DeleteApp
            // 
            this.btn_DeleteApp.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.btn_DeleteApp.BackColor = System.Drawing.Color.Transparent;
            this.btn_DeleteApp.BackgroundImage = global::Console.Core.Properties.Resources.appPal_delete_app_up;
            this.btn_DeleteApp.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btn_DeleteApp.FlatAppearance.BorderColor = System.Drawing.Color.DimGray;
            this.btn_DeleteApp.FlatAppearance.BorderSize = 0;
            this.btn_DeleteApp.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Gray;
            this.btn_DeleteApp.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Gray;
            this.btn_DeleteApp.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btn_DeleteApp.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btn_DeleteApp.ForeColor = System.Drawing.Color.White;
            this.btn_DeleteApp.Location = new System.Drawing.Point(386, 73);
            this.btn_DeleteApp.Name = "btn_DeleteApp";
            this.btn_DeleteApp.Size = new System.Drawing.Size(140, 57);
            this.btn_DeleteApp.TabIndex = 9;
            this.btn_DeleteApp.Text = "           Delete\r\n           App";
            this.btn_DeleteApp.UseVisualStyleBackColor = false;
            // 
            // CntrlAppPalette2
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.Color.Black;
            this.Controls.Add(this.btn_DeleteApp);
            this.Controls.Add(this.btn_CopyAppTo);
            this.Controls.Add(this.btn_CopyApp);
            this.Controls.Add(this.btn_NewSuite);
            this.Controls.Add(this.btn_NewApp);
            this.Controls.Add(this.btn_OpenSuite);
            this.Controls.Add(this.btn_SaveSuite);
            this.Controls.Add(this.btn_SaveSuiteAs);
            this.Controls.Add(this.btn_SendToDevice);
            this.Name = "CntrlAppPalette2";
            this.ResumeLayout(false);

        }

        #endregion
    }
}

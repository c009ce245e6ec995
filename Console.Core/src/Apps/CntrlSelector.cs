/*
 * Runs a sliding suite selector that opens to its designed width to offer Factory, Device and File
 * suites, then closes back to its start width. A static pointer to the instance lets
 * CntrlLeftFrame open it through _Show. Other code can call _SetButtons and _SetDeviceXML, which
 * run on the UI thread. SetButtons moves the loaded suite's button into the leftmost slot.
 * m_loadedButton records the loaded suite so CollapseDone can lay the buttons out again once the
 * close animation ends.
 */
using Console.Common;
using Console.Controls;
using Console.Core.Apps.AppView;
using Console.Core.Sync;
using Console.Core.Sync.ComPort;
using Console.Core.Sync.Tools;
using Console.Model;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Button = System.Windows.Forms.Button;

namespace Console.Core.Apps
{

    internal class CntrlSelector : UserControl
    {
        /// <summary>
        /// Assigned at the end of the constructor; static calls before that do nothing.
        /// </summary>
        private static CntrlSelector _this = null;
        internal static void _Show(Boolean show)
        {
            if (_this != null)
            {
                _this._ShowSelector(show);
            }
        }
        public static void _SetButtons(SuiteType type)
        {
            if (_this == null)
            {
                return;
            }
            if (_this.InvokeRequired)
            {
                _this.Invoke(new Action(() => _this.SetButtons(type)));
                return;
            }
            _this.SetButtons(type);
        }

        public static void _SetDeviceXML()
        {
            if (_this == null)
            {
                return;
            }
            if (_this.InvokeRequired)
            {
                _this.Invoke(new Action(() => _this.SetDeviceXML()));
                return;
            }
            _this.SetDeviceXML();
        }

        /// <summary>
        /// Button of the loaded suite; CollapseDone lays out the buttons from it.
        /// </summary>
        Button m_loadedButton = null;
        /// <summary>
        /// Designed positions of button1 to button3, captured before any rearranging; slot 0 is the
        /// leftmost (x 3), then 140 and 277.
        /// </summary>
        readonly Point[] m_buttonLocations = null;
        /// <summary>
        /// The designed width (448) is the open width; the width passed to the constructor is the
        /// closed width.
        /// </summary>
        private readonly int MAX_WIDTH;
        private readonly int MIN_WIDTH;

        private IContainer components = null;
        private Button button2;
        private Button button3;
        private Button button1;
        private Button button4;
        
        /// <summary>
        /// Each child gets a Tag before the loop because the loop casts every Tag to TwoStateBtn; a
        /// child without one would throw there.
        /// </summary>
        public CntrlSelector(int startWidth, Point startLocation)
        {
            InitializeComponent();

            MAX_WIDTH = this.Width;
            this.Width = startWidth;
            MIN_WIDTH = startWidth;
            this.Location = startLocation;

        
            this.Visible = false;

            button1.Tag = TwoStateBtn.LoadPredefined;
            button2.Tag = TwoStateBtn.LoadDevice;
            button3.Tag = TwoStateBtn.LoadFile;
            button4.Tag = TwoStateBtn.LoaderClose;

            button1.Enabled = false;

            foreach (Control ctrlBtn in this.Controls)
            {
                ctrlBtn.BackgroundImage = ButtonImages.GetButtonUpImage((TwoStateBtn)ctrlBtn.Tag);
                ctrlBtn.Click += button_Click;
                ctrlBtn.MouseDown += new MouseEventHandler(button_MouseDown);
                ctrlBtn.MouseUp += new MouseEventHandler(button_MouseUp);
            }
            m_buttonLocations = new Point[] { button1.Location, button2.Location, button3.Location };
            SetButtons(Manager.SuiteType);
            _this = this;
        }
        /// <summary>
        /// Runs after the close animation: hides the panel, re-enables the other controls and lays
        /// out the buttons for the loaded suite again.
        /// </summary>
        private void CollapseDone()
        {
            this.Visible = false;
            DC.EnableControls(true, null);
            if (m_loadedButton == button1)
            {
                SetButtons(SuiteType.Factory);
            }
            else if (m_loadedButton == button2)
            {
                SetButtons(SuiteType.Device);
            }
            else if (m_loadedButton == button3)
            {
                SetButtons(SuiteType.File);
            }
        }
        private void ExpandDone()
        {
            button4.Focus();
            this.Focus();
        }
        /// <summary>
        /// Factory and Device disable their own button in the leftmost slot, while File leaves
        /// button3 enabled; other suite types change nothing.
        /// </summary>
        public void SetButtons(SuiteType type)
        {
            if (type == SuiteType.Factory)
            {
                button1.Location = m_buttonLocations[0];
                button1.Enabled = false;
                button2.Location = m_buttonLocations[1];
                button3.Location = m_buttonLocations[2];
                button2.Enabled = button3.Enabled = true;
                m_loadedButton = button1;
            }
            else if (type == SuiteType.Device)
            {
                button2.Location = m_buttonLocations[0];
                button2.Enabled = false;
                button1.Location = m_buttonLocations[1];
                button3.Location = m_buttonLocations[2];
                button1.Enabled = button3.Enabled = true;
                m_loadedButton = button2;
            }
            else if (type == SuiteType.File)
            {
                button3.Location = m_buttonLocations[0];

                button1.Location = m_buttonLocations[1];
                button2.Location = m_buttonLocations[2];
                button1.Enabled = button2.Enabled = button3.Enabled = true;
                m_loadedButton = button3;
            }
        }
        /// <summary>
        /// Opening is refused when Manager reports suite changes, and other controls stay disabled
        /// until CollapseDone. Closing runs only while the panel is wider than its closed width.
        /// </summary>
        private void _ShowSelector(Boolean show)
        {
            if (show)
            {
                if (Manager.SuiteIsNotModified())
                {
                    DC.EnableControls(false,this);
                    this.Visible = true;
                    this.BringToFront();
                    this.Focus();
                    GHelp.Animate(this, AnimateType.ExpandRight, MAX_WIDTH, 40, 1, 10, new Action(() => ExpandDone()));
                }
            }
            else
            {
                if (this.Width > MIN_WIDTH)
                {
                    CntrlLeftFrame._ResetButton();
                    Collapse();
                }
            }
        }
        private void Collapse()
        {
            GHelp.Animate(this, AnimateType.CollapseRight, MIN_WIDTH, 40, 1, 5, new Action(() => CollapseDone()));
        }
        #region Button Handlers
        /// <summary>
        /// Press and release each flip the background image, so a full click returns it to the
        /// starting image.
        /// </summary>
        private void button_MouseUp(Object sender, MouseEventArgs e)
        {
            Button btn = sender as Button;
            btn.BackgroundImage = ButtonImages.GetOppositeImage((TwoStateBtn)btn.Tag, btn.BackgroundImage);
        }

        private void button_MouseDown(Object sender, MouseEventArgs e)
        {
            Button btn = sender as Button;
            btn.BackgroundImage = ButtonImages.GetOppositeImage((TwoStateBtn)btn.Tag, btn.BackgroundImage);
        }

        /// <summary>
        /// Factory and File record the loaded button only when Manager reports success, then close
        /// either way; Device returns without closing.
        /// </summary>
        private void button_Click(Object sender, EventArgs e)
        {
            Button btn = sender as Button;
            if (btn == button2)
            {
                UsbManager.LoadSuite();
                return;
            }
            else if (btn == button1)
            {
                if (Manager.OpenFactorySuite())
                {
                    m_loadedButton = button1;
                }
                Collapse();
            }
            else if (btn == button3)
            {
                if (Manager.OpenSuite())
                {
                    m_loadedButton = button3;
                }
                Collapse();
            }
            else //Close button;
            {
                _ShowSelector(false);
            }
        }

        /// <summary>
        /// Switches Manager to the Device suite, records button2 only if the app buttons load, and
        /// closes the panel.
        /// </summary>
        public void SetDeviceXML()
        {
            Manager.SetSuite(SuiteType.Device);
            if (Manager.LoadAppButtons(1))
            {
                m_loadedButton = button2;
            }
            Collapse();
            
        }

        #endregion

        #region .: ProtectedMethods :.
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.button4 = new System.Windows.Forms.Button();
            this.button1 = new System.Windows.Forms.Button();
            this.button3 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // button4
            // 
            this.button4.BackColor = System.Drawing.Color.Transparent;
            this.button4.BackgroundImage = global::Console.Core.Properties.Resources.close_slider_menu;
            this.button4.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.button4.FlatAppearance.BorderColor = System.Drawing.Color.DimGray;
            this.button4.FlatAppearance.BorderSize = 0;
            this.button4.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Gray;
            this.button4.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Gray;
            this.button4.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button4.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button4.ForeColor = System.Drawing.Color.White;
            this.button4.Location = new System.Drawing.Point(414, 1);
            this.button4.Name = "button4";
            this.button4.Size = new System.Drawing.Size(33, 77);
            this.button4.TabIndex = 3;
            this.button4.UseVisualStyleBackColor = false;
            // 
            // button1
            // 
            this.button1.BackColor = System.Drawing.Color.Transparent;
            this.button1.FlatAppearance.BorderColor = System.Drawing.Color.DimGray;
            this.button1.FlatAppearance.BorderSize = 0;
            this.button1.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Gray;
            this.button1.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Gray;
            this.button1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button1.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button1.ForeColor = System.Drawing.Color.White;
            this.button1.Location = new System.Drawing.Point(3, 1);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(134, 77);
            this.button1.TabIndex = 2;
            this.button1.Text = "Factory";
            this.button1.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.button1.UseVisualStyleBackColor = false;
            // 
            // button3
            // 
            this.button3.BackColor = System.Drawing.Color.Transparent;
            this.button3.BackgroundImage = global::Console.Core.Properties.Resources.load_file_slider_menu;
            this.button3.FlatAppearance.BorderColor = System.Drawing.Color.DimGray;
            this.button3.FlatAppearance.BorderSize = 0;
            this.button3.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Gray;
            this.button3.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Gray;
            this.button3.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button3.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button3.ForeColor = System.Drawing.Color.White;
            this.button3.Location = new System.Drawing.Point(277, 1);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(134, 77);
            this.button3.TabIndex = 1;
            this.button3.Text = "File";
            this.button3.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.button3.UseVisualStyleBackColor = false;
            // 
            // button2
            // 
            this.button2.BackColor = System.Drawing.Color.Transparent;
            this.button2.BackgroundImage = global::Console.Core.Properties.Resources.device_apps_slider_menu;
            this.button2.FlatAppearance.BorderColor = System.Drawing.Color.DimGray;
            this.button2.FlatAppearance.BorderSize = 0;
            this.button2.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Gray;
            this.button2.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Gray;
            this.button2.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button2.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button2.ForeColor = System.Drawing.Color.White;
            this.button2.Location = new System.Drawing.Point(140, 1);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(134, 77);
            this.button2.TabIndex = 0;
            this.button2.Text = "Device";
            this.button2.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.button2.UseVisualStyleBackColor = false;
            // 
            // CntrlSelector
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.Color.Black;
            this.Controls.Add(this.button4);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.button3);
            this.Controls.Add(this.button2);
            this.DoubleBuffered = true;
            this.ForeColor = System.Drawing.Color.Black;
            this.Name = "CntrlSelector";
            this.Size = new System.Drawing.Size(448, 79);
            this.ResumeLayout(false);

        }
        #endregion
    }
}

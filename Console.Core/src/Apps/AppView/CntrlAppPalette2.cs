/*
 * Runs a single palette of suite and app buttons. The constructor tags each button with a
 * TwoStateBtn value, and that tag later picks the button's images and the Manager or selector call
 * its click makes. Static entry points reach the one instance through m_thisInstance and do
 * nothing until it exists. SetSuiteSettings enables buttons from the suite type and app count, and
 * SetModeSettings shows or hides the app buttons by mode string. Mouse down and up swap each
 * button between its two images.
 */
using Console.Core.Apps.SubControls;
using Console.Model;
using System;
using System.Windows.Forms;

namespace Console.Core.Apps.AppView
{
    partial class CntrlAppPalette2 : Console.Common.CntrlPaletteBase
    {
        #region private members

        /// <summary>
        /// Holds the one palette. It is set only at the end of the constructor, so a constructor
        /// that throws before then leaves it null.
        /// </summary>
        private static CntrlAppPalette2 m_thisInstance = null;

        #endregion private members

        #region Public Members

        /// <summary>
        /// Creates the palette on the first call and returns that same object afterwards; calling
        /// the constructor directly after this throws.
        /// </summary>
        public static CntrlAppPalette2 _GetInstance()
        {
            if (m_thisInstance == null)
            {
                m_thisInstance = new CntrlAppPalette2();
            }

            return m_thisInstance;
        }

        /// <summary>
        /// Forwards to the instance, so a mode set before any palette has been constructed is
        /// dropped.
        /// </summary>
        public static void _SetModeSettings(string mode)
        {
            if (m_thisInstance != null)
            {
                m_thisInstance.SetModeSettings(mode);
            }
        }

        /// <summary>
        /// Like _SetModeSettings, this is ignored while no instance exists.
        /// </summary>
        public static void _SetSuiteSettings(SuiteType type, int numOfApps)
        {
            if (m_thisInstance != null)
            {
                m_thisInstance.SetSuiteSettings(type, numOfApps);
            }
        }

        #endregion Public Members

        #region constructor

        public CntrlAppPalette2()
        {
            // A second construction throws, which keeps the static calls pointed at one palette.
            if (m_thisInstance != null)
            {
                throw new ApplicationException("Only one instance of CntrlAppPalette2 allowed.");
            }

            this.InitializeComponent();

            // Tags must be set before the loop below, because it casts every Tag to TwoStateBtn.
            this.btn_NewSuite.Tag = TwoStateBtn.NewSuite;
            this.btn_OpenSuite.Tag = TwoStateBtn.OpenSuite;
            this.btn_SaveSuite.Tag = TwoStateBtn.SaveSuite;
            this.btn_SaveSuiteAs.Tag = TwoStateBtn.SaveSuiteAs;

            this.btn_NewApp.Tag = TwoStateBtn.NewApp;
            this.btn_DeleteApp.Tag = TwoStateBtn.DeleteApp;
            this.btn_CopyApp.Tag = TwoStateBtn.CopyApp;
            this.btn_CopyAppTo.Tag = TwoStateBtn.CopyAppTo;

            this.btn_SendToDevice.Tag = TwoStateBtn.SuiteToDevice;

            // The loop expects every child control to be a Button. The up image from ButtonImages
            // replaces the background image set by the designer.
            foreach (Control control in this.Controls)
            {
                Button button = control as Button;
                button.BackgroundImage = ButtonImages.GetButtonUpImage((TwoStateBtn)button.Tag);

                button.MouseDown += new MouseEventHandler(button_MouseDown);
                button.MouseUp += new MouseEventHandler(button_MouseUp);
                button.Click += new EventHandler(button_Click);
            }

            m_thisInstance = this;
        }

        private void SetSuiteSettings(SuiteType type, int numOfApps)
        {
            // Only File suites allow New App, Copy App, Delete App and Save Suite. For example, a
            // Device suite with 3 apps ends with those four and Send to Device disabled, and Copy
            // App To enabled.
            bool enabal = (type == SuiteType.File);

            this.btn_NewApp.Enabled = enabal;
            this.btn_CopyApp.Enabled = enabal;
            this.btn_DeleteApp.Enabled = enabal;

            this.btn_SaveSuite.Enabled = enabal;

            // Send to Device stays enabled for every suite type except Device.
            this.btn_SendToDevice.Enabled = !(type == SuiteType.Device);

            // Delete, copy and copy-to need an app; a suite without one has them disabled.
            if (numOfApps > 0)
            {
                if (enabal)
                {
                    this.btn_DeleteApp.Enabled = true;
                    this.btn_CopyApp.Enabled = true;
                }
                // Copy App To depends only on the app count, not on the suite type.
                this.btn_CopyAppTo.Enabled = true;
            }
            else
                this.btn_DeleteApp.Enabled = this.btn_CopyApp.Enabled = this.btn_CopyAppTo.Enabled = false;
        }

        private void SetModeSettings(string mode)
        {
            // The comparison is exact and case-sensitive. Any mode other than ADMIN or APPS leaves
            // visibility as it was.
            if (mode == "ADMIN")
            {
                this.btn_NewApp.Visible =
                this.btn_DeleteApp.Visible = 
                this.btn_CopyApp.Visible = 
                this.btn_CopyAppTo.Visible = false;
            }
            else if (mode == "APPS")
            {
                this.btn_NewApp.Visible =
                this.btn_DeleteApp.Visible = 
                this.btn_CopyApp.Visible =
                this.btn_CopyAppTo.Visible = true;
            }
        }
        #endregion constructor

        #region methods

        #region event handlers

        /// <summary>
        /// Down and up each swap to the opposite image, so a press followed by a release returns
        /// the button to the image it started with.
        /// </summary>
        private void button_MouseDown(object sender, MouseEventArgs e)
        {
            Button button = sender as Button;
            button.BackgroundImage = ButtonImages.GetOppositeImage((TwoStateBtn)button.Tag, button.BackgroundImage);
        }

        private void button_MouseUp(object sender, MouseEventArgs e)
        {
            Button button = sender as Button;
            button.BackgroundImage = ButtonImages.GetOppositeImage((TwoStateBtn)button.Tag, button.BackgroundImage);
        }

        private void button_Click(object sender, EventArgs e)
        {
            Button button = sender as Button;
            // The Tag set in the constructor picks the action.
            switch ((TwoStateBtn)button.Tag)
            {
                case TwoStateBtn.NewSuite:
                    Manager.NewSuite();
                    break;
                case TwoStateBtn.OpenSuite:
                    CntrlSelector._Show(true);
                    break;
                case TwoStateBtn.SaveSuite:
                    Manager.SaveSuite();
                    break;
                case TwoStateBtn.SaveSuiteAs:
                    Manager.SaveSuiteAs();
                    break;

                case TwoStateBtn.NewApp:
                    // AppHelp builds the new app first, and the result is then handed to Manager.
                    Manager.NewApp(AppHelp.CreateNewApp());
                    break;
                case TwoStateBtn.DeleteApp:
                    Manager.DeleteApp();
                    break;
                case TwoStateBtn.CopyApp:
                    Manager.CopyApp();
                    break;
                case TwoStateBtn.CopyAppTo:
                    Manager.CopyAppTo();
                    break;

                case TwoStateBtn.SuiteToDevice:
                    Manager.SendSuiteToDevice();
                    break;

                // Reached only for a tag with no case above; every tag assigned in the constructor
                // has one.
                default:
                    Console.Common.VALBERIOMsgBox.ShowError("Not implemented", null, false);
                    break;
            }
        }

        #endregion event handlers

        #endregion methods
    }
}

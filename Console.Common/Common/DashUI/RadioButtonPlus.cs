/*
 * Wraps a WinForms RadioButton so it can be driven through IRadioButtonPlus, IControl and IBase.
 * It carries a string CaptureValue alongside the checked state. Every interface member is an
 * explicit implementation that forwards to the RadioButton member of the same name, so reading or
 * writing through the interface behaves exactly like using the control directly.
 */
using Console.Common.Common;
using System;
using System.Windows.Forms;

namespace Console.Common.DashUI
{
    /// <summary>
    /// Radio button with an attached string value and interface pass-throughs.
    /// </summary>
    public class RadioButtonPlus : RadioButton, IRadioButtonPlus
    {
        /// <summary>
        /// Free-form string stored with the button. This class only holds it and never reads it.
        /// </summary>
        public string CaptureValue { get; set; }
        public bool IsFocused { get { return Focused; } }

        #region IRadioButtonPlus Members

        /// <summary>
        /// Reads and writes RadioButton.Checked. When AutoCheck is on, setting it to true unchecks
        /// the other radio buttons in the same container, as a click would.
        /// </summary>
        bool IRadioButtonPlus.Checked
        {
            get
            {
                return Checked;
            }
            set
            {
                Checked = value;
            }
        }

        #endregion

        #region - IControl -
        /// <summary>
        /// Each explicit IControl property reads or writes the RadioButton property of the same
        /// name.
        /// </summary>
        bool IControl.Enabled {
            get { return Enabled; }
            set { Enabled = value; }
        }

        int IControl.Height {
            get { return Height; }
            set { Height = value; }
        }
        int IControl.Width {
            get { return Width; }
            set { Width = value; }
        }

        System.Drawing.Point IControl.Location {
            get { return Location; }
            set { Location = value; }
        }
        System.Drawing.Size IControl.Size {
            get { return Size; }
            set { Size = value; }
        }

        int IControl.TabIndex {
            get { return TabIndex; }
            set { TabIndex = value; }
        }
        bool IControl.TabStop {
            get { return TabStop; }
            set { TabStop = value; }
        }

        bool IControl.Visible {
            get { return Visible; }
            set { Visible = value; }
        }

        /// <summary>
        /// Handlers added through the interface attach to the control's own events, so they fire on
        /// normal user input.
        /// </summary>
        event EventHandler IControl.Click {
            add { Click += value; }
            remove { Click -= value; }
        }
        event EventHandler IControl.DoubleClick {
            add { DoubleClick += value; }
            remove { DoubleClick -= value; }
        }
        event EventHandler IControl.GotFocus {
            add { GotFocus += value; }
            remove { GotFocus -= value; }
        }
        event EventHandler IControl.LostFocus {
            add { LostFocus += value; }
            remove { LostFocus -= value; }
        }
        event KeyPressEventHandler IControl.KeyPress {
            add { KeyPress += value; }
            remove { KeyPress -= value; }
        }
        event KeyEventHandler IControl.KeyUp {
            add { KeyUp += value; }
            remove { KeyUp -= value; }
        }
        event MouseEventHandler IControl.MouseMove {
            add { MouseMove += value; }
            remove { MouseMove -= value; }
        }
        event MouseEventHandler IControl.MouseUp {
            add { MouseUp += value; }
            remove { MouseUp -= value; }
        }
        #endregion
        #region - IControl - Method
        /// <summary>
        /// Runs the delegate asynchronously on the thread that owns the control's handle.
        /// </summary>
        IAsyncResult IControl.BeginInvoke(Delegate method) {
            return BeginInvoke(method);
        }
        void IControl.BringToFront() {
            BringToFront();
        }
        /// <summary>
        /// Returns whatever Control.Focus reports about whether focus was set.
        /// </summary>
        bool IControl.Focus() {
            return Focus();
        }
        void IControl.Hide() {
            Hide();
        }
        void IControl.SendToBack() {
            SendToBack();
        }
        void IControl.Show() {
            Show();
        }
        #endregion
        #region - IBase -
        /// <summary>
        /// Maps the interface Tag onto Control.Tag.
        /// </summary>
        object IBase.Tag {
            get {
                return Tag;
            }
            set {
                Tag = value;
            }
        }
        #endregion
    }
}

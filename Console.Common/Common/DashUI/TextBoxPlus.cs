/*
 * Provides a capture text box that can be disabled, editable or locked, with a linked
 * PictureBoxPlus showing a lock icon. Enable switches between disabled (read-only, dark gray) and
 * editable (white) and always shows the open icon. LockField toggles between editable and locked
 * (read-only, orange), but only when the box is enabled and has a linked icon. Reset and Unlocked
 * both depend on ReadOnly, so they follow whichever of the two methods ran last. Key handling
 * swallows Up and Down and lets an optional KeyPressAct callback decide whether each typed
 * character is consumed.
 */
using Console.Common.Common;
using System;
using System.Windows.Forms;

namespace Console.Common.DashUI
{
    public class TextBoxPlus : TextBox, ITextBoxPlus
    {
        /// <summary>
        /// Optional lock icon. Enable updates it when present, and LockField does nothing and
        /// returns false without it.
        /// </summary>
        public IPictureBoxPlus PbxIndex { get; set; }

        public bool IsFocused { get { return Focused; } }
        public int FocusIndex { get; set; }
        public string DefaultValue { get; set; }

        /// <summary>
        /// Called for each key press with this box and the character. Its return value becomes
        /// KeyPressEventArgs.Handled, so returning true stops the character from being inserted.
        /// </summary>
        public Func<ITextBoxPlus, char, bool> KeyPressAct { get; set; }

        public TextBoxPlus()
            : base()
        {
            DefaultValue = "";
        }

        public void FieldFocus()
        {
            Focus();
        }

        /// <summary>
        /// Editable means not read-only; both Enable(false) and LockField(true) make this return
        /// false.
        /// </summary>
        public bool Unlocked()
        {
            return !ReadOnly;
        }

        /// <summary>
        /// Restores DefaultValue only when the box is editable and returns false otherwise. For
        /// example, a locked box keeps its text and Reset returns false.
        /// </summary>
        public bool Reset()
        {
            if (ReadOnly == false)
            {
                Text = DefaultValue;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Enabled and ReadOnly always end up as opposites. The icon is set to open even when
        /// disabling.
        /// </summary>
        public void Enable(bool enable) {
            Enabled = enable;
            ReadOnly = !enable;

            BackColor = enable ? System.Drawing.Color.White : System.Drawing.Color.DarkGray;

            if (PbxIndex != null) {
                PbxIndex.Lock(false);
            }
        }

        /// <summary>
        /// Returns false and changes nothing when the box is disabled or has no icon. For example,
        /// LockField(true) on an enabled box with an icon shows the closed lock, turns the box
        /// orange, makes it read-only and returns true.
        /// </summary>
        public bool LockField(bool lockField) {
            if (Enabled == false || PbxIndex == null) {
                return false;
            }

            if (lockField)
            {
                PbxIndex.Lock(true);
                BackColor = System.Drawing.Color.Orange;
            }
            else
            {
                PbxIndex.Lock(false);
                BackColor = System.Drawing.Color.White;
            }

            // Set after the icon and color changes, so Unlocked and Reset reflect the new lock
            // state as soon as this returns.
            ReadOnly = lockField;

            return true;
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            // Prevent default beep sound for the ENTER key.
            if (e.KeyChar == (char)Keys.Enter)
                e.Handled = true;

            // When a callback is set, its result replaces Handled, including the true already set
            // for Enter.
            if (KeyPressAct != null)
                e.Handled = KeyPressAct(this, e.KeyChar);

            // The base raises the KeyPress event after Handled is decided, so subscribers see the
            // final value.
            base.OnKeyPress(e);
        }

        /// <summary>
        /// Marks Up and Down as handled before the base raises KeyUp, so subscribers receive them
        /// already handled.
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs e) {
            if (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down) {
                e.Handled = true;
            }

            base.OnKeyUp(e);
        }

        /// <summary>
        /// Same treatment for KeyDown: Up and Down reach KeyDown subscribers already marked as
        /// handled.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e) {
            if (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down) {
                e.Handled = true;
            }

            base.OnKeyDown(e);
        }

        #region - ITextBoxPlus -
        /// <summary>
        /// Writes ReadOnly directly, without the color and icon changes that Enable and LockField
        /// make.
        /// </summary>
        bool ITextBoxPlus.ReadOnly {
            get {
                return ReadOnly;
            }
            set {
                ReadOnly = value;
            }
        }

        /// <summary>
        /// Caret position as a character index into Text.
        /// </summary>
        int ITextBoxPlus.SelectionStart {
            get {
                return SelectionStart;
            }
            set {
                SelectionStart = value;
            }
        }

        void ITextBoxPlus.SelectAll() {
            SelectAll();
        }
        #endregion
        #region - IControl -
        /// <summary>
        /// Each explicit IControl property reads or writes the TextBox property of the same name.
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
        /// <summary>
        /// Handlers added here run when the base raises KeyPress, after KeyPressAct has set
        /// Handled.
        /// </summary>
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

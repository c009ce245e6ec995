/*
 * Adds a lock-icon display to a PictureBox and an extra mouse-up notification. Lock chooses
 * between two images that are loaded once and shared by every instance. TextBoxPlus calls Lock
 * through its PbxIndex link when it locks, unlocks or enables a field, so this box shows that
 * field's state. Raising the mouse-up notification lets a handler react to clicks on the icon. All
 * IControl and IBase members forward to the PictureBox's own members.
 */
using Console.Common.Common;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Console.Common.DashUI {

    public class PictureBoxPlus : PictureBox, IPictureBoxPlus
    {
        /// <summary>
        /// Static fields, so the resource images are fetched once for the type and the same Image
        /// objects are shared by all instances.
        /// </summary>
        private static Image _ImgOpenLock = Console.Common.Properties.Resources.wide_unlock;
        private static Image _ImgCloseLock = Console.Common.Properties.Resources.wide_lock;

        public bool IsFocused { get { return Focused; } }


        /// <summary>
        /// Link to a text box. Nothing in this class reads it.
        /// </summary>
        public ITextBoxPlus TbxIndex { get; set; }
        

        /// <summary>
        /// Raised from OnMouseUp with the same MouseEventArgs, after the standard MouseUp handlers
        /// have run.
        /// </summary>
        public event EventHandler MouseUpAct;

        /// <summary>
        /// true shows the closed-lock image and false shows the open one. Assigning Image makes the
        /// PictureBox redraw.
        /// </summary>
        public void Lock(Boolean yes) {
           Image = yes ? _ImgCloseLock : _ImgOpenLock;
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            // Calling the base first raises the ordinary MouseUp event before MouseUpAct.
            base.OnMouseUp(e);

            // Skips raising the event when no handler is attached.
            if (MouseUpAct != null)
            {
                MouseUpAct(this, e);
            }
        }

        public void BeginInit() {
        }

        public void EndInit() {
        }


        #region - IControl -
        /// <summary>
        /// Each explicit IControl property reads or writes the PictureBox property of the same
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
        /// <summary>
        /// Maps to the standard MouseUp event, not to MouseUpAct. A handler attached here runs
        /// before MouseUpAct.
        /// </summary>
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

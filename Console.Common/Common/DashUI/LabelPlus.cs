/*
 * Provides a label-like control that draws its own text, plus two concrete forms of it. The
 * abstract base keeps a SolidBrush built from ForeColor and rebuilds it whenever ForeColor is set.
 * Its Text setter only asks for a repaint when the text actually changes, and OnPaint draws the
 * text with that brush. TextOnlyPlus adds no drawing of its own. LabelPlus adds a one-pixel black
 * border and a DefaultValue that Reset writes back into Text. Both subclasses expose their Control
 * members through explicit IControl and IBase implementations, each of which forwards to the
 * member of the same name.
 */
using Console.Common.Common;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Console.Common.DashUI
{

    /// <summary>
    /// Inherits from Control rather than Label, so nothing draws the text except the OnPaint
    /// override below.
    /// </summary>
    public abstract class LabelPlusAbs : Control
    {
        /// <summary>
        /// Brush used by OnPaint to draw the text. The constructor creates it and the ForeColor
        /// setter replaces it, disposing the old one first.
        /// </summary>
        protected SolidBrush m_foreColorBrush;

        public bool IsFocused { get { return Focused; } }
        public int FocusIndex { get; set; }


        #region - Constructor -
        /// <summary>
        /// Starts with empty text and a brush made from whatever ForeColor the control has at
        /// construction.
        /// </summary>
        public LabelPlusAbs()
            : base()
        {
            // Goes through the overridden Text setter, which calls Invalidate only if the stored
            // text differs.
            Text = "";
            // The ForeColor setter checks for null because it can run while this field is still
            // unset.
            m_foreColorBrush = new SolidBrush(ForeColor);
        }
        #endregion

        #region - ICaptureField -
        /// <summary>
        /// Moves input focus to this control.
        /// </summary>
        public void FieldFocus() {
            Focus();
        }
        /// <summary>
        /// Always returns true; no state in this class can lock it.
        /// </summary>
        public bool Unlocked() {
            return true;
        }
        /// <summary>
        /// The base version changes nothing and reports success. LabelPlus overrides it to restore
        /// its DefaultValue.
        /// </summary>
        public virtual bool Reset() {
            return true;
        }
        #endregion

        public override Color ForeColor
        {
            get
            {
                return base.ForeColor;
            }
            // Disposes the previous brush before creating the new one, so each color change leaves
            // exactly one live brush. The new brush reads ForeColor back from the property, so it
            // matches what the getter reports.
            set
            {
                base.ForeColor = value;

                if (m_foreColorBrush != null)
                {
                    m_foreColorBrush.Dispose();
                }

                m_foreColorBrush = new SolidBrush(ForeColor);
            }
        }

        public override string Text
        {
            get
            {
                return base.Text;
            }
            // The comparison skips Invalidate when the same text is assigned again, so repeated
            // identical writes cause no repaints.
            set
            {
                if (base.Text != value)
                {
                    base.Text = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// The text area starts at (3,2) but keeps the full control size, so a 100x20 control gets
        /// a layout box spanning x 3 to 103 and y 2 to 22.
        /// </summary>
        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            // Paint this control.
            base.OnPaint(e);
            // Draw the Text in the control.
            RectangleF layoutRectangle = new RectangleF(3, 2, Width, Height);
            // DrawString with a RectangleF wraps the text to the box width and clips it to the
            // box.
            e.Graphics.DrawString(Text, Font, m_foreColorBrush, layoutRectangle);
        }

    }


    /// <summary>
    /// Concrete label with no drawing beyond the base class's text and no extra state. Its explicit
    /// interface members each pass straight through to the matching Control member.
    /// </summary>
    public class TextOnlyPlus : LabelPlusAbs, ITextOnlyPlus
    {
        public TextOnlyPlus()
            : base()
        {
        }


        #region - IControl -
        /// <summary>
        /// Each explicit IControl property reads or writes the Control property of the same name,
        /// so values set through the interface are the control's real values.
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
        /// The interface events add and remove handlers on the control's own events, so handlers
        /// attached through IControl fire on normal WinForms input.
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
        /// Runs the delegate asynchronously on the thread that owns this control's handle.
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

    /// <summary>
    /// Bordered label whose Reset puts DefaultValue back into Text.
    /// </summary>
    public class LabelPlus : LabelPlusAbs, ILabelPlus
    {
        /// <summary>
        /// A one-pixel black pen that OnPaint uses to draw the border.
        /// </summary>
        private Pen m_borderColor;
        /// <summary>
        /// Text restored by Reset. The constructor sets it to an empty string.
        /// </summary>
        public string DefaultValue { get; set; }

        public LabelPlus() : base() {
            DefaultValue = "";
            m_borderColor = new Pen(Color.Black);
        }

        /// <summary>
        /// The base draws the text first and the border is drawn over it. The Width - 1 and Height
        /// - 1 keep the outline inside the control: a 100x20 control gets its edges at x 0 and 99
        /// and at y 0 and 19.
        /// </summary>
        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e) {
            // Paint this control.
            base.OnPaint(e);

            // Draw a border around this control.
            e.Graphics.DrawRectangle(m_borderColor, 0, 0, Width - 1, Height - 1);
        }

        /// <summary>
        /// Assigning Text triggers a repaint only when the text differs from DefaultValue. The
        /// method always returns true.
        /// </summary>
        public override bool Reset()
        {
            Text = DefaultValue;
            return true;
        }

        #region - IControl -
        /// <summary>
        /// Same forwarding as in TextOnlyPlus: each IControl property maps onto the Control member
        /// of the same name.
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
        /// Events added through the interface attach directly to the control's own events.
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
        /// Passes the delegate to Control.BeginInvoke for the thread that owns the handle.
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

/*
 * A black button-like control that normally shows its caption in a centred label. In count mode it
 * hides the label and paints a record count itself. Mouse down and up raise Pressed and Released,
 * and BtnDown and BtnUp apply and remove a pressed look, except in count mode. SetCountData stores
 * the count strings and invalidates, and OnPaint calls DrawCount only while CountMode is on.
 * DrawCount draws through a Graphics object created the first time count mode is switched on.
 */
#region Using Directives

using System;
using System.Drawing;
using System.Windows.Forms;
using Console.Common.Common;

#endregion

namespace Console.Common.DashUI
{
    public partial class VALBERIOButton : UserControl, IAMLButton
    {
        #region Private Fields

        private bool _countMode;
        /// <summary>
        /// Created by CreateGraphics the first time CountMode is set true, kept for the control's
        /// life and disposed in the finalizer. DrawCount does nothing while it is null.
        /// </summary>
        private Graphics m_graphics;
        private int m_widthOfLine;
        /// <summary>
        /// An empty string selects the single-number layout in DrawCount, while m_total holds the
        /// number text shown in both layouts.
        /// </summary>
        private string m_current;
        private string m_total;

        #endregion Private Fields

        #region Public Constructors

        public VALBERIOButton()
        {
            InitializeComponent();
            label1.Font = Draw.GetFont(12.0f, FontStyle.Bold);
            CountTitle = "Record";
            AutoRefreshCount = true;
        }

        #endregion Public Constructors

        #region Destructors

        ~VALBERIOButton()
        {
            if (m_graphics != null)
            {
                m_graphics.Dispose();
            }
        }

        #endregion Destructors

        #region Public Properties

        /// <summary>
        /// When false, every SetCountData overload returns without changing the stored counts or
        /// repainting.
        /// </summary>
        public bool AutoRefreshCount { get; set; }

        public string CountTitle { get; set; }

        public bool IsFocused
        {
            get { return Focused; }
        }

        #endregion Public Properties
    }

    #region Other

    public partial class VALBERIOButton
    {
        #region Private Fields

        private Color m_color = Color.Black;
        private Color m_selectColor = Color.FromArgb(120, 120, 120);

        #endregion Private Fields

        #region Public Events

        public event EventHandler Pressed;

        public event EventHandler Released;

        #endregion Public Events

        #region Public Methods

        /// <summary>
        /// Has no effect in count mode. Otherwise it shows the select colour with a sunken border
        /// until BtnUp restores m_color.
        /// </summary>
        public void BtnDown()
        {
            if (_countMode) return;
            label1.BackColor = m_selectColor;
            BackColor = m_selectColor;
            BorderStyle = BorderStyle.Fixed3D;
        }

        public void BtnUp()
        {
            if (_countMode) return;
            label1.BackColor = m_color;
            BackColor = m_color;
            BorderStyle = BorderStyle.None;
        }

        /// <summary>
        /// The colours passed here are the ones BtnDown and BtnUp apply later.
        /// </summary>
        public void SetBtnColors(Color backColor, Color foreColor, Color selectColor)
        {
            m_color = backColor;
            m_selectColor = selectColor;
            label1.BackColor = backColor;
            label1.ForeColor = foreColor;
            BackColor = backColor;
        }

        public void SetBtnFont(Font font)
        {
            label1.Font = font;
        }

        /// <summary>
        /// Clears the current value, so DrawCount shows only the title and this total in the larger
        /// font.
        /// </summary>
        public void SetCountData(string total)
        {
            if (!AutoRefreshCount) return;
            m_current = "";
            m_total = total;
            Invalidate();
        }

        public void SetCountData(int total)
        {
            SetCountData(total.ToString());
        }

        public void SetCountData(string current, int total)
        {
            if (!AutoRefreshCount) return;
            m_current = current;
            m_total = total.ToString();
            Invalidate();
        }

        #endregion Public Methods

        #region Public Properties

        /// <summary>
        /// Turning count mode on grows the button from 46 to 51 high and moves it to (0, 254),
        /// which keeps its bottom at 305. Turning it off restores (0, 259) and 80 by 46. Setting
        /// the value it already has does nothing, and the Graphics object is kept when count mode
        /// is turned off.
        /// </summary>
        public bool CountMode
        {
            get { return _countMode; }
            set
            {
                if (value && !_countMode)
                {
                    _countMode = true;
                    Location = new Point(0, 254);
                    Size = new Size(80, 51);
                    label1.Visible = false;
                    if (m_graphics == null) { m_graphics = CreateGraphics(); }
                }
                else if (!value && _countMode)
                {
                    Location = new Point(0, 259);
                    Size = new Size(80, 46);
                    label1.Visible = true;
                    _countMode = false;
                }
            }
        }

        /// <summary>
        /// The caption text lives in label1, not in the control itself.
        /// </summary>
        public override string Text
        {
            get { return label1.Text; }
            set { label1.Text = value; }
        }

        #endregion Public Properties

        #region Private Methods

        /// <summary>
        /// Fills the control black except a 2-pixel border, then writes in white, centred on the
        /// middle: the title at y 3, the current value at 17 and the total at 31. A one-pixel line
        /// at y 32, as wide as the total's text, is drawn as two halves out from the centre. With
        /// an empty current value it draws only the title and the total, at y 22 in 12-point.
        /// </summary>
        public void DrawCount()
        {
            if (m_graphics == null) { return; }

            using (StringFormat stringFormat = new StringFormat())
            using (SolidBrush blackBrush = new SolidBrush(Color.Black))
            using (Font font = Draw.GetFontNoRef(10, FontStyle.Bold))
            {
                stringFormat.Alignment = StringAlignment.Center;
                if (m_current != "")
                {
                    m_graphics.FillRectangle(blackBrush, 2, 2, Width - 4, Height - 4);
                    blackBrush.Color = Color.White;
                    m_graphics.DrawString(CountTitle, font, blackBrush, Width / 2, 3, stringFormat);
                    m_graphics.DrawString(m_current, font, blackBrush, Width / 2, 17, stringFormat);
                    m_graphics.DrawString(m_total, font, blackBrush, Width / 2, 31, stringFormat);
                    m_widthOfLine = (int)m_graphics.MeasureString(m_total, font).Width;
                    m_graphics.FillRectangle(blackBrush, Width / 2, 32, m_widthOfLine / 2, 1);
                    m_graphics.FillRectangle(blackBrush, Width / 2 - m_widthOfLine / 2, 32, m_widthOfLine / 2, 1);
                }
                else
                {
                    using (Font font1 = Draw.GetFontNoRef(12, FontStyle.Bold))
                    {
                        m_graphics.FillRectangle(blackBrush, 2, 2, Width - 4, Height - 4);
                        blackBrush.Color = Color.White;
                        m_graphics.DrawString(CountTitle, font, blackBrush, Width / 2, 3, stringFormat);
                        m_graphics.DrawString(m_total, font1, blackBrush, Width / 2, 22, stringFormat);
                    }
                }
            }
        }

        #endregion Private Methods
    }

    #endregion Other

    #region Events
    public partial class VALBERIOButton
    {
        #region Protected Methods

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            Size size = Size;
            label1.Width = size.Width;
            // Centres the label vertically. At the designer height of 46 with a 20-high label this
            // gives y 13.
            label1.Location = new Point(0, (size.Height / 2) - (label1.Height / 2));
        }

        /// <summary>
        /// Paints only in count mode; otherwise the label shows the caption.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (_countMode)
            {
                DrawCount();
            }
        }

        /// <summary>
        /// Forwards mouse events from m_picBox to this control's overrides, so they also raise
        /// Pressed and Released.
        /// </summary>
        private void m_picBox_MouseUp(object sender, MouseEventArgs e)
        {
            OnMouseUp(e);
        }

        private void m_picBox_MouseDown(object sender, MouseEventArgs e)
        {
            OnMouseDown(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Raised with null event args, as is Released.
            if (Pressed != null) { Pressed(this, null); }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (Released != null) { Released(this, null); }
        }

        #endregion Protected Methods
    }

    #endregion Events
}

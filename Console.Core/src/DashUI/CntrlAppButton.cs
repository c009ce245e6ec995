/*
 * Renders an app tile once into a cached bitmap, then repaints the control by copying that bitmap.
 * Init stores the name, colours and index. The dashboard then sets Size and FontSize and calls
 * ReInit, which fills the main colour, lets PaintDesign add the square pattern, fits the friendly
 * name into at most four words and draws them centred. OnPaint only copies m_bkgdImage, so ReInit
 * must run before the first paint and again after any size, font or colour change. The IControl
 * and IBase members forward to the inherited Control members.
 */
namespace Console.Core.DashUI
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using Console.Common.Common;
    using Console.Common.DashUI;
    using Console.Model;

    public class CntrlAppButton : UserControl, IAppTile
    {
        #region Events

        public event Action<int> AppClicked;

        #endregion Events

        #region Private Fields

        private IContainer components = null;
        /// <summary>
        /// Cached picture of the whole tile. Each ReInit replaces it and OnPaint draws it; it is
        /// null until the first ReInit.
        /// </summary>
        private Image m_bkgdImage;
        /// <summary>
        /// These five values are set only by Init and read during ReInit.
        /// </summary>
        private string _FriendlyName;
        private Color _RGBSecond;
        private Color _RGBMain;
        private string _appName;
        private int _appIndex;

        #endregion Private Fields

        #region Public Properties

        public AppInfo AppInfo { get; set; }
        public bool IsFocused { get { return Focused; } }
        public float FontSize { get; set; }

        #endregion Public Properties

        #region Public Constructors

        public CntrlAppButton()
        {
            this.InitializeComponent();

            TabStop = false; //// prevent focus
        }

        #endregion Public Constructors

        #region Public Finalizers

        /// <summary>
        /// Releases the cached bitmap when the tile is collected. Any exception is swallowed,
        /// including the one raised when ReInit never ran and the field is still null.
        /// </summary>
        ~CntrlAppButton()
        {
            try
            {
                m_bkgdImage.Dispose();
            }
            catch { }
        }

        #endregion Public Finalizers

        #region Public Methods

        /// <summary>
        /// Only stores values; nothing is drawn until ReInit.
        /// </summary>
        public void Init(string friendlyName, Color rgbSecond, Color rgbMain, string appName, int appIndex)
        {
            _FriendlyName = friendlyName;
            _RGBSecond = rgbSecond;
            _RGBMain = rgbMain;
            _appName = appName;
            _appIndex = appIndex;
        }

        public void ReInit()
        {
            // The previous bitmap is disposed before it is replaced, so repeated layout passes
            // don't keep one bitmap per call.
            if (m_bkgdImage != null)
                m_bkgdImage.Dispose();

            // The bitmap takes the tile's current size, so Size must be set before this call.
            m_bkgdImage = new Bitmap(Width, Height);

            using (Graphics g = Graphics.FromImage(m_bkgdImage))
            {
                var fontColor = GetFontColor();
                // Order matters: the fill comes first, then the pattern, then the text, which
                // keeps the name on top of the squares.
                g.Clear(_RGBMain);
                PaintDesign(g);

                using (var font = Draw.GetFontNoRef(FontSize, FontStyle.Bold))
                {
                    DrawAppName(g, FormatAndSetAppDisplayName(font), font, fontColor);
                }
            }
        }

        /// <summary>
        /// The text colour is derived from the main colour only; subclasses may override it.
        /// </summary>
        protected virtual Color GetFontColor()
        {
            return Draw.GetFontColor(_RGBMain);
        }

        /// <summary>
        /// Squares are drawn only when the two colours differ, since equal colours would hide them.
        /// An override replaces the whole pattern.
        /// </summary>
        protected virtual void PaintDesign(Graphics g)
        {
            if (_RGBMain != _RGBSecond)
            {
                PaintSquares(g, 2, Size);
            }
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Draws rows of squares along the bottom edge, each k = 6 pixels tall with m = 2 pixel
        /// gaps, widening the squares from 6 until squares and gaps exactly fill the width. For a
        /// width of 72: h = 6 gives j = 8 and 66 pixels, h = 7 gives j = 7 and 65, and h = 8 gives
        /// j = 7 and 8*2 + 7*8 = 72, so seven 8-pixel squares.
        /// </summary>
        private void PaintSquares(Graphics g, int rows, Size tileSize)
        {
            int m = 2;
            int k = 6;
            int h = 6; //// square width
            int j = (tileSize.Width - m) / (m + h); //// calculate the number of squares to cover a complete row

            while ((j + 1) * m + j * h != tileSize.Width) //// will the squares cover the tile width completely, incl. borders
            {
                h = h + 1; //// nope - increase the width

                // If no width fits before h reaches the tile width, nothing is drawn.
                if (h >= tileSize.Width) return; //// Exit on error

                j = (tileSize.Width - m) / (m + h); //// recalculate the number of squares to cover a complete row
            }

            using (Brush b1 = new SolidBrush(_RGBSecond))
            {
                // The first row starts k + m above the bottom edge, and each later row moves up by
                // the same amount. For height 68 the rows sit at y 60 and 52.
                int i = tileSize.Height - k - m;
                int f = m; //// start point of the row

                for (uint c = 0U; c < rows; c++)
                {
                    f = m; //// start point of the row

                    for (uint z = 0U; z < j; z++)
                    {
                        g.FillRectangle(b1, f, i, h, k);
                        f = f + m + h;
                    }

                    i = i - m - k;
                }
            }
        }

        /// <summary>
        /// Splits the friendly name at spaces, skips empty pieces from repeated spaces and keeps at
        /// most four words. Each word is shortened until it measures no wider than Width - 4. A
        /// word over 20 characters is cut to 17 plus three dots. A shorter word loses one net
        /// character per pass, because its last four characters become three dots, so "Dashboard"
        /// becomes "Dashb...". A word of four characters or fewer that still doesn't fit becomes
        /// "!".
        /// </summary>
        private List<string> FormatAndSetAppDisplayName(Font font)
        {
            List<string> output = new List<string>();
            string[] words = this._FriendlyName.Split(' ');
            SizeF textSize;

            using (var graph = CreateGraphics())
            {
                for (short i = 0; i < words.Length; i++)
                {
                    if (words[i].Length > 0)
                    {
                        textSize = graph.MeasureString(words[i], font);
                        while (textSize.Width > (Width - 4)) //// Fit inside
                        {
                            if (words[i].Length > 20)
                            {
                                words[i] = words[i].Substring(0, 17) + "...";
                            }
                            else if (words[i].Length > 4)
                            {
                                words[i] = words[i].Substring(0, words[i].Length - 4) + "...";
                            }
                            else
                            {
                                words[i] = "!";
                                break;
                            }
                            textSize = graph.MeasureString(words[i], font);
                        }
                        output.Add(words[i]);
                        // Words after the fourth are dropped.
                        if (output.Count == 4)
                        {
                            break;
                        }
                    }
                }
            }

            return output;
        }

        /// <summary>
        /// Centres one to four lines around the tile's middle, spaced 2 * margin apart, where
        /// margin is three quarters of font.Size. For size 8 the margin is 6, so two lines sit at
        /// row - 6 and row + 6, and four lines sit at row - 18, - 6, + 6 and + 18. An empty list
        /// draws no text.
        /// </summary>
        private void DrawAppName(Graphics g, List<string> displayAppName, Font font, Color fontColor)
        {
            float x = Width / 2;
            float row = Height / 2;
            float margin = font.Size - (font.Size / 4);

            using (StringFormat drawFormat = new StringFormat())
            using (SolidBrush drawBrush = new SolidBrush(fontColor))
            {
                drawFormat.Alignment = StringAlignment.Center;
                drawFormat.LineAlignment = StringAlignment.Center;

                switch (displayAppName.Count)
                {
                    case 1:
                        g.DrawString(displayAppName[0], font, drawBrush, x, row, drawFormat);
                        break;

                    case 2:
                        g.DrawString(displayAppName[0], font, drawBrush, x, row - margin, drawFormat);
                        g.DrawString(displayAppName[1], font, drawBrush, x, row + margin, drawFormat);
                        break;

                    case 3:
                        g.DrawString(displayAppName[0], font, drawBrush, x, row - margin * 2f, drawFormat);
                        g.DrawString(displayAppName[1], font, drawBrush, x, row, drawFormat);
                        g.DrawString(displayAppName[2], font, drawBrush, x, row + margin * 2f, drawFormat);
                        break;

                    case 4:
                        g.DrawString(displayAppName[0], font, drawBrush, x, row - margin * 3, drawFormat);
                        g.DrawString(displayAppName[1], font, drawBrush, x, row - margin, drawFormat);
                        g.DrawString(displayAppName[2], font, drawBrush, x, row + margin, drawFormat);
                        g.DrawString(displayAppName[3], font, drawBrush, x, row + margin * 3f, drawFormat);
                        break;
                }
            }
        }

        /// <summary>
        /// OnPaint covers the client area from the cached bitmap when that bitmap matches the
        /// client size, so skipping the erase loses nothing there.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            //// prevent flickering
        }

        /// <summary>
        /// Composes into a client-sized bitmap first, then copies it to the screen in one draw.
        /// This throws if ReInit has never created m_bkgdImage.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            using (Bitmap bmp = new Bitmap(ClientSize.Width, ClientSize.Height))
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.DrawImage(m_bkgdImage, 0, 0);
                e.Graphics.DrawImage(bmp, 0, 0);
            }

            base.OnPaint(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// The default 72 by 68 size equals the nine-per-page tile size. AutoScaleMode None keeps
        /// the fixed pixel positions the dashboard uses.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            //
            // CntrlAppButton
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.DarkRed;
            this.Name = "CntrlAppButton";
            this.Size = new System.Drawing.Size(72, 68);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// The explicit IControl members below forward each property, event and method unchanged to
        /// the inherited Control member of the same name. Callers that hold the tile through the
        /// interface therefore act on the real control.
        /// </summary>
        bool IControl.Enabled
        {
            get { return Enabled; }
            set { Enabled = value; }
        }

        int IControl.Height
        {
            get { return Height; }
            set { Height = value; }
        }

        int IControl.Width
        {
            get { return Width; }
            set { Width = value; }
        }

        Point IControl.Location
        {
            get { return Location; }
            set { Location = value; }
        }

        Size IControl.Size
        {
            get { return Size; }
            set { Size = value; }
        }

        int IControl.TabIndex
        {
            get { return TabIndex; }
            set { TabIndex = value; }
        }

        bool IControl.TabStop
        {
            get { return TabStop; }
            set { TabStop = value; }
        }

        bool IControl.Visible
        {
            get { return Visible; }
            set { Visible = value; }
        }

        event EventHandler IControl.Click
        {
            add { Click += value; }
            remove { Click -= value; }
        }

        event EventHandler IControl.DoubleClick
        {
            add { DoubleClick += value; }
            remove { DoubleClick -= value; }
        }

        event EventHandler IControl.GotFocus
        {
            add { GotFocus += value; }
            remove { GotFocus -= value; }
        }

        event EventHandler IControl.LostFocus
        {
            add { LostFocus += value; }
            remove { LostFocus -= value; }
        }

        event KeyPressEventHandler IControl.KeyPress
        {
            add { KeyPress += value; }
            remove { KeyPress -= value; }
        }

        event KeyEventHandler IControl.KeyUp
        {
            add { KeyUp += value; }
            remove { KeyUp -= value; }
        }

        event MouseEventHandler IControl.MouseMove
        {
            add { MouseMove += value; }
            remove { MouseMove -= value; }
        }

        event MouseEventHandler IControl.MouseUp
        {
            add { MouseUp += value; }
            remove { MouseUp -= value; }
        }

        IAsyncResult IControl.BeginInvoke(Delegate method)
        {
            return BeginInvoke(method);
        }

        void IControl.BringToFront()
        {
            BringToFront();
        }

        bool IControl.Focus()
        {
            return Focus();
        }

        void IControl.Hide()
        {
            Hide();
        }

        void IControl.SendToBack()
        {
            SendToBack();
        }

        void IControl.Show()
        {
            Show();
        }

        /// <summary>
        /// Maps to Control.Tag, so interface users and direct control users share one value.
        /// </summary>
        object IBase.Tag
        {
            get { return Tag; }
            set { Tag = value; }
        }
        #endregion Private Methods
    }
}

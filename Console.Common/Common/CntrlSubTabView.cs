/*
 * Base for one page inside a CntrlTabHandler. Mode is both the text of the page's tab label and
 * the handler's dictionary key for it. Palette is an optional strip that the handler activates
 * when this page is selected. The handler fills in TabHandler when it adds the view, so SetTitle
 * works only after that. The layout helpers place child controls relative to the handler's shared
 * border padding.
 */
using System;
using System.Windows.Forms;

#pragma warning disable CA1010 // ~ Collections should implement generic interface -- Please don't.

namespace Console.Common
{
    public class CntrlSubTabView : UserControl
    {
        /// <summary>
        /// Description of this view
        /// </summary>
        public readonly string Mode;

        private System.ComponentModel.IContainer components;

        public CntrlTabHandler TabHandler { get; set; }

        public CntrlPaletteBase Palette { get; set; }

        /// <summary>
        /// Leaves Mode and Palette unset and does not run InitializeComponent.
        /// </summary>
        public CntrlSubTabView()
        { }

        public CntrlSubTabView(string subMode, CntrlPaletteBase palette)
        {
            Palette = palette;
            Mode = subMode;
            InitializeComponent();
        }

        public virtual void Init(bool init)
        { 
        }

        /// <summary>
        /// Only X changes and Y is kept: X = _BorderPadding + 25 + additionalPadding. With the
        /// designer border left of 20 and additionalPadding 10, X = 55.
        /// </summary>
        protected void LeftAlignControl(Control cntrl, int additionalPadding)
        {
            additionalPadding += 25;

            var loc = cntrl.Location;
            loc.X = CntrlTabHandler._BorderPadding + additionalPadding;
            cntrl.Location = loc;
        }

        /// <summary>
        /// x = view width - panel width - _BorderPadding - 120, using the panel's width before it
        /// is resized to subCntrl. Y is moved up 126 from its current value. Example: width 868,
        /// panel 200 and padding 20 give x = 528.
        /// </summary>
        protected void AddPreview(Panel cntrl, Control subCntrl)
        {
            int x = Width - cntrl.Width - CntrlTabHandler._BorderPadding - 25;
            x -= 95;
            int y = cntrl.Location.Y;
            y -= 126;
            cntrl.Location = new System.Drawing.Point(x, y);
            cntrl.Size = new System.Drawing.Size(subCntrl.Width, subCntrl.Height);
            cntrl.Controls.Add(subCntrl);
        }

        /// <summary>
        /// Needs TabHandler, which CntrlTabHandler.Add sets. The handler adds or strips a leading
        /// '*' according to its modified flag.
        /// </summary>
        protected void SetTitle(string txt)
        {
            TabHandler.SetTitleLblTxt(txt);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.Color.White;
            this.DoubleBuffered = true;
            this.ForeColor = System.Drawing.Color.Black;
            this.Name = "CntrlNetworkView";
            this.Size = new System.Drawing.Size(868, 410);
            this.ResumeLayout(false);
        }
    }
}

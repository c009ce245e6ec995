/*
 * Base for palette controls: a black, double-buffered user control that paints a vertical
 * gradient, dark gray at the top to black at the bottom, under its contents. Subclasses override
 * Init and EnableButtons, and CntrlTabHandler.SetSubMode calls Init(true) on the selected
 * sub-view's palette and Init(false) on every other palette.
 */
using System;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

#pragma warning disable CA1010 // ~ Collections should implement generic interface -- Please don't.

namespace Console.Common
{
    public class CntrlPaletteBase : UserControl
    {
        private System.ComponentModel.IContainer components;

        public CntrlPaletteBase()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Empty here; the tab handler calls it with true when this palette's sub-view is selected
        /// and with false when another palette takes over.
        /// </summary>
        public virtual void Init(bool init)
        { }
        public virtual void EnableButtons(bool enable) { }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);

            int w = ClientSize.Width;
            int h = ClientSize.Height;
            // LinearGradientBrush cannot be built from an empty rectangle, so a control whose
            // gradient area would be empty skips the fill.
            if ((w > 0) && (h > 1))
            {
                // The fill starts at y = 1, so the top pixel row keeps the plain background; a
                // 1024x138 control gets a 1024x137 gradient. An angle of 90 runs the blend
                // downward.
                var rect = new System.Drawing.Rectangle(0, 1, w, h - 1);
                using (var brush =
                       new LinearGradientBrush(rect,
                                               System.Drawing.Color.FromArgb(71, 71, 71),
                                               System.Drawing.Color.Black, 90.0F))
                {
                    e.Graphics.FillRectangle(brush, rect);
                }
            }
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
            this.BackColor = System.Drawing.Color.Black;
            this.DoubleBuffered = true;
            this.ForeColor = System.Drawing.Color.Black;
            this.Name = "CntrlPaletteBase";
            this.Size = new System.Drawing.Size(1024, 138);
            this.ResumeLayout(false);
        }
    }
}

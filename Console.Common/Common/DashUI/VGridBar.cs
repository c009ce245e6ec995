/*
 * Draws the strip beside the expanded data grid that pages through its records. It maps a click's
 * y position to one of four reload actions, 'T', 'U', 'D' or 'B', and the painted arrows sit in
 * those same four bands.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Console.Common.DashUI
{
    class VGridBar : GridBarBase
    {
        /// <summary>
        /// Plus one, this is the height of each end band; DataGridEx also uses it to set the bar's
        /// expanded width.
        /// </summary>
        public Int32 m_expandWidth = 26;
        public VGridBar(Point gridLoc, Size gridSize)
        {
            // The width starts at 0, so the bar is invisible until expanded. For a grid at (5, 25)
            // and 201×201 in size, the bar sits at (206, 25) with height 227.
            Size = new Size(0, gridSize.Height + m_expandWidth);
            Location = new Point(gridLoc.X + gridSize.Width,
                gridLoc.Y);
            BackColor = BackgrdColor;
        }

        public char GetReloadAction(int x, int y)
        {
            // At height 227 the bands are y < 27 for 'T', y < 113 for 'U', y < 200 for 'D', and
            // otherwise 'B'.
            if (y < m_expandWidth + 1)
                return 'T';
            if (y < Height / 2)
                return 'U';
            if (y < Height - (m_expandWidth + 1))
                return 'D';
            return 'B';
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Pen pen = new Pen(PenColor);
            SolidBrush brush = new SolidBrush(BrushColor);
            int _w = m_expandWidth + 1;
            // draw the outer border
            e.Graphics.DrawRectangle(pen, -1, 0, Width, Height-1);
            pen.Color = brush.Color;
            // draw the section dividers
            e.Graphics.DrawLine(pen, 0, _w, Width, _w);
            e.Graphics.DrawLine(pen, 0, Height-_w, Width, Height - _w);
            e.Graphics.DrawLine(pen, 0, Height / 2, Width, Height / 2);
            // draw the first arrow
            int x = _w / 2, y = _w / 2 - 1;
            // At height 227 every arrow is centred on x = 13. The end arrows, at y = 12 and 213,
            // carry stop lines; the paired arrows at 67 and 73, and at 154 and 160, sit midway in
            // the 'U' and 'D' bands.
            PaintArrow(x, y, e.Graphics, pen, brush, 'U', true);
            // draw the middle arrows
            y = (Height / 2 + _w) / 2 - 3;
            PaintArrow(x, y, e.Graphics, pen, brush, 'U', false);
            y = (Height / 2 + _w) / 2 + 3;
            PaintArrow(x, y, e.Graphics, pen, brush, 'U', false);
            y = Height - (Height / 2 + _w) / 2 - 3;
            PaintArrow(x, y, e.Graphics, pen, brush, 'D', false);
            y = Height - (Height / 2 + _w) / 2 + 3;
            PaintArrow(x, y, e.Graphics, pen, brush, 'D', false);
            // draw the final arrow
            y = Height - (_w / 2 + 1);
            PaintArrow(x, y, e.Graphics, pen, brush, 'D', true);
            pen.Dispose();
            brush.Dispose();
        }
    }
}

/*
 * Draws the strip under the expanded data grid that scrolls it sideways, and tells a mouse-up
 * handler which half was pressed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Console.Common.DashUI
{
    class HGridBar : GridBarBase
    {
        public HGridBar(Point gridLoc, Size gridSize)
        {
            // With the grid at (5, 25) and 201×201 in size, the bar lands at (5, 226), just below
            // the grid. Its height starts at 0, so it stays flat until the grid is expanded.
            Location = new Point(gridLoc.X, gridSize.Height + 25);
            Size = new Size(gridSize.Width, 0);
            BackColor = BackgrdColor;
        }

        public bool LeftPressed(int x, int y)
        {
            // Uses integer division: at width 201 the split is x = 100, and a press exactly at 100
            // counts as neither side.
            return x < Width / 2;
        }

        public bool RightPressed(int x, int y)
        {
            return x > Width / 2;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Pen pen = new Pen(PenColor);
            SolidBrush brush = new SolidBrush(BrushColor);
            // draw the outer border
            e.Graphics.DrawRectangle(pen, 0, -1, Width - 1, Height);
            // draw the inside border, the little thinger
            e.Graphics.DrawLine(pen, 1, 0, 1, Height);
            pen.Color = brush.Color;
            // draw the inner road block
            e.Graphics.DrawLine(pen, Width / 2, 0, Width / 2, Height);
            // draw the left and right arrows for grid horiz scrolling
            PaintArrow(Width / 2 / 2, Height / 2, e.Graphics, pen, brush, 'L', false);
            PaintArrow(Width / 2 + Width / 2 / 2, Height / 2, e.Graphics, pen, brush, 'R', false);
            brush.Dispose();
            pen.Dispose();
        }
    }
}

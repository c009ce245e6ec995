/*
 * Supplies the arrow-drawing helper and fixed colours that the horizontal and vertical grid bars
 * use when they paint. Each subclass draws its own border and dividers in OnPaint, then calls
 * PaintArrow once per arrow with the point the arrow is laid out around.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Console.Common.DashUI
{
    class GridBarBase : Control
    {
        /// <summary>
        /// Draws an arrow outlined with the pen and filled with the brush
        /// </summary>
        /// <param name="direction">U for Up, D for Down, etc.</param>
        protected void PaintArrow(Int32 x, Int32 y, Graphics g, Pen pen, SolidBrush brush,
            char direction, Boolean stopLine)
        {
            // Each case builds a triangle 12 pixels across whose tip points the named way; for
            // example 'U' at (13, 12) gives a tip at (13, 10) and a base from (7, 16) to (19, 16).
            Point[] points = null;
            switch (direction)
            {
                case 'U':
                    points = new Point[] { 
                        new Point(x, y - 2),
                        new Point(x - 6, y + 4),
                        new Point(x + 6, y + 4)
                    };
                    // The stop line sits one pixel beyond the tip and marks a jump to the very end
                    // rather than a single step; 'L' and 'R' ignore this flag.
                    if (stopLine)
                    {
                        g.DrawLine(pen,
                            x - 6, y - 3,
                            x + 6, y - 3);
                    }
                    break;
                case 'D':
                    points = new Point[] { 
                        new Point(x, y + 4),
                        new Point(x - 6, y - 2),
                        new Point(x + 6, y - 2)
                    };
                    if (stopLine)
                    {
                        g.DrawLine(pen,
                            x - 6, y + 5,
                            x + 6, y + 5);
                    }
                    break;
                case 'L':
                    points = new Point[] { 
                        new Point(x - 2, y),
                        new Point(x + 4, y - 6),
                        new Point(x + 4, y + 6)
                    };
                    break;
                case 'R':
                    points = new Point[] { 
                        new Point(x + 4, y),
                        new Point(x - 2, y - 6),
                        new Point(x - 2, y + 6)
                    };
                    break;
            }
            g.DrawPolygon(pen, points);
            g.FillPolygon(brush, points);
        }

        /// <summary>
        /// Pen and brush are both black, so each arrow's outline and fill match.
        /// </summary>
        protected Color PenColor
        {
            get { return Color.Black; }
        }
        protected Color BrushColor
        {
            get { return Color.Black; }
        }
        /// <summary>
        /// Returns the control's own current BackColor, so a subclass that assigns it keeps the
        /// colour the control already has.
        /// </summary>
        protected Color BackgrdColor
        {
            get { return BackColor; }
        }
    }
}

using Console.Common;
using Console.Common.DashUI;
using System.Drawing;

namespace Console.Core.DashUI
{
    /// <summary>
    /// This is the DataCollector uplink monitoring button.
    /// The plus is that it does not inherit the StatusButton control.
    /// </summary>
    public class AppButtonDCUplink : CntrlAppButton, IDCUplinkTile
    {
        public bool Licensed { get; set; }

        /// <summary>
        /// Unlicensed tiles draw grey text; licensed ones keep the base color.
        /// </summary>
        protected override Color GetFontColor()
        {
            if (!Licensed) return Color.Gray;
            return base.GetFontColor();
        }
        protected override void PaintDesign(Graphics g)
        {
            PaintArrows(g, 2); // always Uni!
        }

        private void PaintArrows(Graphics g, int rows)
        {
            // Arrows are green and red only when licensed; both stay grey otherwise.
            Color c = Licensed ? Color.LimeGreen : Color.Gray;

            using (var b = new SolidBrush(c))
            {
                int w = 14; // width of arrow start
                int y = 17;
                int sw = 3; // arrowline width
                int zsw = 9;

                int h = y + sw;
                // The outgoing arrow ends 14 px from the right edge. With Width 100 the bar spans
                // x 14..77 and the head tip is at 86.
                int x2 = w + Width - w * 2;
                int x1 = x2 - zsw;
                int y1 = h - zsw;

                int ew = x1 - w;
                Rectangle r = new Rectangle(w, y, ew, sw);
                g.FillRectangle(b, r);
                Point[] p = new Point[]
                {
                    new Point(x2, h),   //top point
                    new Point(x1, h),   //left point
                    new Point(x1, y1),  //right between lines
                };
                g.FillPolygon(b, p);

                // 1st arrows end out > begin in
                x1 = w;
                w += zsw;

                // The incoming bar has the same length, shifted right by the head width, with its
                // bottom 17 px above the tile's bottom edge.
                y = Height - y - sw; // under first, now
                y1 = y;
                x2 = x1 + zsw;
                h = y1 + zsw;

                if (Licensed)
                    b.Color = Color.Red;

                r = new Rectangle(w, y, ew, sw);
                g.FillRectangle(b, r);

                // point of in arrow, always uni
                p[0] = new Point(x1, y1);  // left
                // The head points left to x 14 and hangs below the bar.
                p[1] = new Point(x2, y1);  // top
                p[2] = new Point(x2, h);   // right
                g.FillPolygon(b, p);
            }
        }
    }
}

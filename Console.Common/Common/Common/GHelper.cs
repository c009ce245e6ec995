/*
 * Helpers for WinForms UI work. DoUIActionLater packs a control, an action and a delay into an
 * object array for a thread-pool thread; that thread sleeps for the delay and then queues the
 * action on the control's UI thread with BeginInvoke, skipping it if the control was disposed
 * meanwhile. The other methods draw centered white text, draw single pixels and pump the message
 * queue.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace Console.Common.Common
{
    public static class GHelper
    {
        public static void DoUIActionLater(object control, Action action, int delay)
        {
            Control uiControl = control as Control;
            // An object that is not a Control, or a null action, returns without queuing anything.
            if (uiControl == null || action == null) return;

            System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback(DoUIActionLater),
                new object[] { uiControl, action, delay });
        }

        static void DoUIActionLater(object parameter)
        {
            // The array layout [control, action, delay] must match what the public overload packs,
            // or these casts throw.
            object[] args = (object[])parameter;
            Control control = args[0] as Control;
            Action doAction = (Action) args[1];
            int delay = (int)args[2];

            // A delay of zero or less marshals at once.
            if(delay > 0) Thread.Sleep(delay);
            if (control != null && !control.IsDisposed) control.BeginInvoke(doAction);
        }

        public static void DrawStringCentered(string text, Graphics g, float emSize, FontStyle style, int x, int y)
        {
            // Each call creates and disposes its own font, brush and format.
            using (Font font = Draw.GetFontNoRef(emSize, style))
            {
                using (SolidBrush b = new SolidBrush(Color.White))
                {
                    using (StringFormat format = new StringFormat())
                    {
                        format.Alignment = StringAlignment.Center;
                        format.LineAlignment = StringAlignment.Center;
                        // With both alignments set to Center, (x, y) is the midpoint of the text,
                        // not its top-left corner.
                        g.DrawString(text, font, b, x, y, format);
                    }
                }
            }
        }
        public static void DrawPoint(Graphics g, Brush b, int x, int y)
        {
            // A 1 by 1 rectangle fills exactly one pixel.
            g.FillRectangle(b, x, y, 1, 1);
        }
        /// <summary>
        /// Use these methods sparingly, they are equivalent to a Sleep,
        /// in that they force the GUI thread to stop execution. These
        /// methods should only be used for fixing race conditions in the
        /// existing framework.
        /// </summary>
        public static void DoEvents()
        {
            System.Windows.Forms.Application.DoEvents();
        }
    }
}

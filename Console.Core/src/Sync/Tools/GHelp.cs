/*
 * WinForms helpers with four jobs: resetting input controls recursively, trimming text with an
 * ellipsis to fit a width, running work on the thread pool with an optional completion callback
 * sent back to a control's UI thread, and timer-driven size and position animations. Every DoWork
 * and DoUIActionLater overload packs its arguments into a five-slot object array (control,
 * completion, delay, work, state), which _DoUIActionLater_ unpacks and runs on a pool thread.
 * Animate creates an AnimateControl, which picks a tick handler from the AnimateType. It moves the
 * control one step per timer tick until the control reaches the end value, then stops the timer
 * and runs the end action.
 */
using System;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using Timer = System.Windows.Forms.Timer;


namespace Console.Core.Sync.Tools
{
    internal static class GHelp
    {
        /// <summary>
        /// Walks the tree depth-first, so each child's descendants are reset before the child's own
        /// type check. Every control visited is re-enabled, whatever its type. A DataGridView has
        /// its bound DataTable disposed, but its DataSource reference is left as it is.
        /// </summary>
        public static void ResetChildControls(Control cntrl, bool resetComboBoxText)
        {
            foreach (Control ctrl in cntrl.Controls)
            {
                if (ctrl.HasChildren)
                {
                    ResetChildControls(ctrl, resetComboBoxText);
                }

                ctrl.Enabled = true;

                if (ctrl is CheckBox) { ((ctrl as CheckBox)).Checked = false; }
                else if (ctrl is ComboBox)
                {
                    // resetComboBoxText controls only the text reset; a list that has items is
                    // still moved back to its first entry.
                    if (resetComboBoxText) { (ctrl as ComboBox).Text = ""; }
                    if ((ctrl as ComboBox).Items.Count > 0) { (ctrl as ComboBox).SelectedIndex = 0; }
                }
                else if (ctrl is TextBox) { (ctrl as TextBox).Text = ""; }
                else if (ctrl is RadioButton) { (ctrl as RadioButton).Checked = false; }
                else if (ctrl is NumericUpDown) { (ctrl as NumericUpDown).Value = (ctrl as NumericUpDown).Minimum; }
                else
                {
                    DataGridView g = ctrl as DataGridView;
                    if (g != null)
                    {
                        DataTable dt = g.DataSource as DataTable;
                        if (dt != null) { dt.Dispose(); }
                    }
                }
            }
        }

        /// <summary>
        /// Measures text with the control's font. When the text is at least targetWidth wide, it
        /// swaps three characters for '...' at the end (trimRight) or at the start. It then removes
        /// one more character next to the ellipsis per pass until the measured width drops below
        /// targetWidth. Example with trimRight: 'ABCDEFGH' becomes 'ABCDE...', then 'ABCD...', then
        /// 'ABC...'. Trimming from the left gives '...DEFGH', then '...EFGH'.
        /// </summary>
        public static void SetTextToWidth(Control cntrl, string text, float targetWidth, bool trimRight)
        {
            Graphics g = cntrl.CreateGraphics();
            SizeF size = g.MeasureString(text, cntrl.Font);

            if (size.Width >= targetWidth)
            {
                // Text shorter than three characters, or a width too narrow even for '...' alone,
                // makes Remove throw once the string runs out. The catch then leaves text as the
                // original, untrimmed string.
                try
                {
                    StringBuilder sb = new StringBuilder(text);

                    if (trimRight) { sb.Remove(sb.Length - 3, 3).Append("..."); }
                    else { sb.Remove(0, 3).Insert(0, "..."); }

                    size = g.MeasureString(sb.ToString(), cntrl.Font);

                    while (size.Width >= targetWidth)
                    {
                        // Removing at Length - 4 drops the last real character before the trailing
                        // '...'; removing at index 3 drops the first character after the leading
                        // '...'.
                        if (trimRight) { sb.Remove(sb.Length - 4, 1); }
                        else { sb.Remove(3, 1); }

                        size = g.MeasureString(sb.ToString(), cntrl.Font);
                    }

                    text = sb.ToString();
                }
                catch { /* NOP */ }
            }

            // The Graphics from CreateGraphics is released before Text is set. Text gets the
            // trimmed string, or the original when no trim was needed or trimming failed.
            g.Dispose();
            cntrl.Text = text;
        }

        /// <summary>
        /// Queues work on a pool thread with no completion callback and no exception handling
        /// around it.
        /// </summary>
        public static void DoWork(Action work)
        {
            ThreadPool.QueueUserWorkItem(x => { work(); });
        }

        /// <summary>
        /// Runs work and then done on one pool thread with no delay. When control is non-null, done
        /// is posted to that control's UI thread through BeginInvoke.
        /// </summary>
        public static void DoWork(Control control, Action work, Action done)
        {
            _DoUIActionLater_(new object[] { control, done, 0, work, null });
        }

        /// <summary>
        /// Same path as the overload above, but state is passed both to work and, after work
        /// returns, to done.
        /// </summary>
        public static void DoWork(Control control, Action<object> work, Action<object> done, object state)
        {
            _DoUIActionLater_(new object[] { control, done, 0, work, state });
        }

        public static void DoUIActionLater(Control control, Action action) { DoUIActionLater(control, action, 0); }

        /// <summary>
        /// Returns silently when control or action is null. Otherwise a pool thread sleeps for
        /// delay milliseconds and then posts action to the control's thread, with no work step in
        /// between.
        /// </summary>
        public static void DoUIActionLater(Control control, Action action, int delay)
        {
            if (control == null || action == null) { return; }

            _DoUIActionLater_(new object[] { control, action, delay, null, null });
        }

        /// <summary>
        /// Slots 1 and 3 are each cast both as Action and as Action&lt;object&gt;, and at most one
        /// cast per slot succeeds; this lets one method serve both DoWork shapes. Slot 2 must hold
        /// a boxed int, or the unboxing cast throws before anything is queued.
        /// </summary>
        private static void _DoUIActionLater_(object parameter)
        {
            object[] parameters = parameter as object[];
            Control control = parameters[0] as Control;
            Action invokeAction = parameters[1] as Action;
            Action<object> invokeAction2 = parameters[1] as Action<object>;
            int delay = (int)parameters[2];
            Action work = parameters[3] as Action;
            Action<object> work2 = parameters[3] as Action<object>;
            object state = parameters[4];

            ThreadPool.QueueUserWorkItem(
                x =>
                {
                    // The steps run in a fixed order on the same pool thread: the delay, then the
                    // work, then the completion. BeginInvoke posts the completion without waiting,
                    // so the pool thread returns at once. BeginInvoke needs the control's window
                    // handle to exist already.
                    if (delay > 0) { Thread.Sleep(delay); }
                    if (work != null) { work(); }
                    else if (work2 != null) { work2(state); }

                    if (invokeAction != null)
                    {
                        if (control != null) { control.BeginInvoke(invokeAction); }
                        else { invokeAction(); }
                    }
                    else if (invokeAction2 != null)
                    {
                        // BeginInvoke's params array carries state as the single argument passed
                        // to invokeAction2.
                        if (control != null) { control.BeginInvoke(invokeAction2, state); }
                        else { invokeAction2(state); }
                    }
                }
            );
        }

        /// <summary>
        /// endValue is the target Width, Height or Left, depending on type. pixelStep is clamped to
        /// at least 1, and startDelay is in milliseconds. slowAtValue sets the length of the zone
        /// where the step is 1 or reduced. endAction runs when the animation finishes, or at once
        /// if there is nothing to animate.
        /// </summary>
        public static void Animate(Control cntrl, AnimateType type, int endValue, int pixelStep, int startDelay, int slowAtValue, Action endAction)
        {
            new AnimateControl(cntrl, null, type, endValue, pixelStep, startDelay, slowAtValue, endAction);
        }

        /// <summary>
        /// hugCntrl is a neighbour whose Left and Width shift by the same amount on each step, so
        /// its shared edge follows cntrl. The Top animations never touch it.
        /// </summary>
        public static void Animate(Control cntrl, Control hugCntrl, AnimateType type, int endValue, int pixelStep, int startDelay, int slowAtValue, Action endAction)
        {
            new AnimateControl(cntrl, hugCntrl, type, endValue, pixelStep, startDelay, slowAtValue, endAction);
        }

        /// <summary>
        /// Holds the state of one animation. The object is created by Animate and not kept; its
        /// progress lives entirely in the timer's Tick handler and these fields.
        /// </summary>
        private class AnimateControl
        {
            /// <summary>
            /// START_LOCATION is read only by MoveLeft_Tick. END_LOCATION is the final Top for the
            /// Top animations. ANIMATE_LENGTH is the total distance for the Right and Top
            /// animations.
            /// </summary>
            private readonly Point START_LOCATION;
            private readonly int SLOW_DOWN_LENGTH;
            private readonly AnimateType ANIMATE_TYPE;
            private readonly int END_LENGTH;
            private int END_LOCATION;
            private int ANIMATE_LENGTH;
            private readonly int MAIN_PIXEL_STEP;
            /// <summary>
            /// The current per-tick step. It stays at 1 for the Collapse and MoveLeft types, which
            /// speed up later, and is set to MAIN_PIXEL_STEP for the Expand and MoveRight types,
            /// which slow down near the end.
            /// </summary>
            private int m_pixelStep = 1;
            private Timer m_timer;
            private Control m_cntrl;
            private Control m_hugCntrl;
            private Action EndAction;

            internal AnimateControl(Control cntrl, Control hugCntrl, AnimateType type, int endLength, int pixelStep, int delay, int slowLength, Action endAction)
            {
                ANIMATE_TYPE = type;
                EndAction = endAction;
                END_LENGTH = endLength;
                m_cntrl = cntrl;
                m_hugCntrl = hugCntrl;
                SLOW_DOWN_LENGTH = slowLength;
                START_LOCATION = cntrl.Location;
                // Only the lower bound changes anything here: a step of 0 or -5 becomes 1.
                MAIN_PIXEL_STEP = Math.Max(Math.Min(pixelStep, int.MaxValue), 1);

                // Each Init helper creates the timer only when the control is not already at the
                // end value. An AnimateType not listed here also leaves m_timer null.
                switch (ANIMATE_TYPE)
                {
                    case AnimateType.ExpandRight:
                        if (InitRight())
                        {
                            m_timer.Tick += ExpandRight_Tick;
                            m_pixelStep = MAIN_PIXEL_STEP;
                        }
                        break;

                    case AnimateType.CollapseRight:
                        if (InitRight())
                        {
                            m_timer.Tick += CollapseRight_Tick;
                        }
                        break;

                    case AnimateType.ExpandTop:
                        if (InitTop())
                        {
                            m_timer.Tick += ExpandTop_Tick;
                            m_pixelStep = MAIN_PIXEL_STEP;
                        }
                        break;

                    case AnimateType.CollapseTop:
                        if (InitTop())
                        {
                            m_timer.Tick += CollapseTop_Tick;
                        }
                        break;

                    case AnimateType.MoveLeft:
                        if (InitMoveX())
                        {
                            m_timer.Tick += MoveLeft_Tick;
                        }
                        break;

                    case AnimateType.MoveRight:
                        if (InitMoveX())
                        {
                            m_timer.Tick += MoveRight_Tick;
                            m_pixelStep = MAIN_PIXEL_STEP;
                        }
                        break;
                }

                // With no timer, because the control is already at the end value or the type is
                // not handled, Done runs at once. The end action then executes synchronously
                // inside this constructor.
                if (m_timer != null)
                {
                    m_timer.Interval = 1;

                    // A delayed start goes through DoUIActionLater. The pool thread sleeps, and
                    // Start then runs on m_cntrl's UI thread.
                    if (delay > 0) { GHelp.DoUIActionLater(m_cntrl, () => { m_timer.Start(); }, delay); }
                    else { m_timer.Start(); }
                }
                else { Done(); }
            }


            /// <summary>
            /// Compares only Left with END_LENGTH; the move animations need neither ANIMATE_LENGTH
            /// nor END_LOCATION.
            /// </summary>
            private bool InitMoveX()
            {
                if (m_cntrl.Left != END_LENGTH)
                {
                    m_timer = new Timer();
                }

                return (m_timer != null);
            }

            /// <summary>
            /// ANIMATE_LENGTH is the width distance still to cover; for example, 200 down to 120
            /// gives 80.
            /// </summary>
            private bool InitRight()
            {
                if (m_cntrl.Width != END_LENGTH)
                {
                    m_timer = new Timer();
                    ANIMATE_LENGTH = Math.Abs(m_cntrl.Width - END_LENGTH);
                }

                return (m_timer != null);
            }

            /// <summary>
            /// Keeps the bottom edge still. Growing from 100 to 150 at Top 200 gives END_LOCATION
            /// 150, and shrinking from 150 to 100 at Top 150 gives END_LOCATION 200.
            /// </summary>
            private bool InitTop()
            {
                if (m_cntrl.Height != END_LENGTH)
                {
                    m_timer = new Timer();
                    ANIMATE_LENGTH = Math.Abs(m_cntrl.Height - END_LENGTH);

                    if (m_cntrl.Height < END_LENGTH)
                    {
                        END_LOCATION = m_cntrl.Top - (END_LENGTH - m_cntrl.Height);
                    }
                    else
                    {
                        END_LOCATION = m_cntrl.Top + (m_cntrl.Height - END_LENGTH);
                    }
                }

                return (m_timer != null);
            }

            /// <summary>
            /// Each tick checks for arrival first, so Done runs on the tick after the control
            /// reaches END_LENGTH. A step that would land on or past END_LENGTH becomes a snap to
            /// it, and the hug control takes up the same remaining difference.
            /// </summary>
            private void MoveLeft_Tick(object sender, EventArgs e)
            {
                if (m_cntrl.Left == END_LENGTH)
                {
                    Done();
                    return;
                }

                if ((m_cntrl.Left - m_pixelStep) > END_LENGTH)
                {
                    m_cntrl.Left -= m_pixelStep;

                    if (m_hugCntrl != null)
                    {
                        m_hugCntrl.Left -= m_pixelStep;
                        m_hugCntrl.Width += m_pixelStep;
                    }

                    // Starts at step 1 and switches to MAIN_PIXEL_STEP once the next position
                    // would be more than SLOW_DOWN_LENGTH left of the start X. Example with start
                    // X 300, slow length 20 and main step 10: 20 single-pixel steps reach 280,
                    // then the control moves 10 pixels per tick.
                    if (m_pixelStep != MAIN_PIXEL_STEP)
                    {
                        if ((m_cntrl.Left - m_pixelStep) < (START_LOCATION.X - SLOW_DOWN_LENGTH))
                        {
                            m_pixelStep = MAIN_PIXEL_STEP;
                        }
                    }
                }
                else
                {
                    int diff = (m_cntrl.Left - END_LENGTH);
                    m_cntrl.Left = END_LENGTH;

                    if (m_hugCntrl != null)
                    {
                        m_hugCntrl.Left -= diff;
                        m_hugCntrl.Width += diff;
                    }
                }
            }

            /// <summary>
            /// Moves right at full step and slows down before END_LENGTH, snapping to the exact end
            /// when the next step would reach or pass it.
            /// </summary>
            private void MoveRight_Tick(object sender, EventArgs e)
            {
                if (m_cntrl.Left == END_LENGTH)
                {
                    Done();
                    return;
                }

                if ((m_cntrl.Left + m_pixelStep) < END_LENGTH)
                {
                    m_cntrl.Left += m_pixelStep;

                    if (m_hugCntrl != null)
                    {
                        m_hugCntrl.Width -= m_pixelStep;
                        m_hugCntrl.Left += m_pixelStep;
                    }

                    // Once the step has dropped below MAIN_PIXEL_STEP, it stays at 1. At full
                    // step, when the next step would enter the last SLOW_DOWN_LENGTH pixels, the
                    // step becomes the exact distance to the start of that zone, with a minimum of
                    // 1. Example with END 200, slow length 20, main step 10 and Left 175: 185 is
                    // past 180, so the step becomes 5, the next tick reaches 180, and the step
                    // then drops to 1.
                    if (m_pixelStep != MAIN_PIXEL_STEP)
                    {
                        m_pixelStep = 1;
                    }
                    else if (m_pixelStep != 1 && (m_cntrl.Left + MAIN_PIXEL_STEP) > (END_LENGTH - SLOW_DOWN_LENGTH))
                    {
                        m_pixelStep = END_LENGTH - SLOW_DOWN_LENGTH - m_cntrl.Left;

                        if (m_pixelStep < 1) { m_pixelStep = 1; }
                    }
                }
                else
                {
                    int diff = (END_LENGTH - m_cntrl.Left);
                    m_cntrl.Left = END_LENGTH;

                    if (m_hugCntrl != null)
                    {
                        m_hugCntrl.Width -= diff;
                        m_hugCntrl.Left += diff;
                    }
                }
            }

            /// <summary>
            /// Applies the same stepping rule as MoveRight_Tick to Width, with the hug control
            /// adjusted the same way as in ExpandRight_Tick.
            /// </summary>
            private void ExpandCenter_Tick(object sender, EventArgs e)
            {
                if (m_cntrl.Width == END_LENGTH)
                {
                    Done();
                    return;
                }

                if ((m_cntrl.Width + m_pixelStep) < END_LENGTH)
                {
                    m_cntrl.Width += m_pixelStep;

                    if (m_hugCntrl != null)
                    {
                        m_hugCntrl.Width -= m_pixelStep;
                        m_hugCntrl.Left += m_pixelStep;
                    }

                    if (m_pixelStep != MAIN_PIXEL_STEP)
                    {
                        m_pixelStep = 1;
                    }
                    else if (m_pixelStep != 1 && (m_cntrl.Width + MAIN_PIXEL_STEP) > (END_LENGTH - SLOW_DOWN_LENGTH))
                    {
                        m_pixelStep = END_LENGTH - SLOW_DOWN_LENGTH - m_cntrl.Width;

                        if (m_pixelStep < 1) { m_pixelStep = 1; }
                    }
                }
                else
                {
                    int diff = (END_LENGTH - m_cntrl.Width);
                    m_cntrl.Width = END_LENGTH;

                    if (m_hugCntrl != null)
                    {
                        m_hugCntrl.Width -= diff;
                        m_hugCntrl.Left += diff;
                    }
                }
            }

            private void CollapseCenter_Tick(object sender, EventArgs e)
            {
            }

            /// <summary>
            /// Width grows toward END_LENGTH under the MoveRight slow-down rule. The hug control's
            /// Left moves right and its Width shrinks by the same amount, so its right edge stays
            /// put and the shared boundary moves with cntrl.
            /// </summary>
            private void ExpandRight_Tick(object sender, EventArgs e)
            {
                if (m_cntrl.Width == END_LENGTH)
                {
                    Done();
                    return;
                }

                if ((m_cntrl.Width + m_pixelStep) < END_LENGTH)
                {
                    m_cntrl.Width += m_pixelStep;

                    if (m_hugCntrl != null)
                    {
                        m_hugCntrl.Width -= m_pixelStep;
                        m_hugCntrl.Left += m_pixelStep;
                    }

                    if (m_pixelStep != MAIN_PIXEL_STEP)
                    {
                        m_pixelStep = 1;
                    }
                    else if (m_pixelStep != 1 && (m_cntrl.Width + MAIN_PIXEL_STEP) > (END_LENGTH - SLOW_DOWN_LENGTH))
                    {
                        m_pixelStep = END_LENGTH - SLOW_DOWN_LENGTH - m_cntrl.Width;

                        if (m_pixelStep < 1) { m_pixelStep = 1; }
                    }
                }
                else
                {
                    int diff = (END_LENGTH - m_cntrl.Width);
                    m_cntrl.Width = END_LENGTH;

                    if (m_hugCntrl != null)
                    {
                        m_hugCntrl.Width -= diff;
                        m_hugCntrl.Left += diff;
                    }
                }
            }

            /// <summary>
            /// Starts at step 1 and switches to full step once the next width falls below
            /// END_LENGTH + ANIMATE_LENGTH - SLOW_DOWN_LENGTH. Example from 200 to 100 with slow
            /// length 20: the threshold is 180, so the first 20 steps are single pixels. The hug
            /// control grows leftward by each step.
            /// </summary>
            private void CollapseRight_Tick(object sender, EventArgs e)
            {
                if (m_cntrl.Width == END_LENGTH)
                {
                    Done();
                    return;
                }

                if ((m_cntrl.Width - m_pixelStep) > END_LENGTH)
                {
                    m_cntrl.Width -= m_pixelStep;

                    if (m_hugCntrl != null)
                    {
                        m_hugCntrl.Left -= m_pixelStep;
                        m_hugCntrl.Width += m_pixelStep;
                    }

                    if (m_pixelStep != MAIN_PIXEL_STEP && (m_cntrl.Width - m_pixelStep) < (END_LENGTH + ANIMATE_LENGTH - SLOW_DOWN_LENGTH))
                    {
                        m_pixelStep = MAIN_PIXEL_STEP;
                    }
                }
                else
                {
                    int diff = (m_cntrl.Width - END_LENGTH);
                    m_cntrl.Width = END_LENGTH;

                    if (m_hugCntrl != null)
                    {
                        m_hugCntrl.Left -= diff;
                        m_hugCntrl.Width += diff;
                    }
                }
            }

            /// <summary>
            /// Top moves up by each step as Height grows, so the bottom edge stays still. The final
            /// snap sets Top from END_LOCATION computed in InitTop, not from the running Top.
            /// </summary>
            private void ExpandTop_Tick(object sender, EventArgs e)
            {
                if (m_cntrl.Height == END_LENGTH)
                {
                    Done();
                    return;
                }

                if ((m_cntrl.Height + m_pixelStep) < END_LENGTH)
                {
                    m_cntrl.Top -= m_pixelStep;
                    m_cntrl.Height += m_pixelStep;

                    if (m_pixelStep != MAIN_PIXEL_STEP)
                    {
                        m_pixelStep = 1;
                    }
                    else if (m_pixelStep != 1 && (m_cntrl.Height + MAIN_PIXEL_STEP) > (END_LENGTH - SLOW_DOWN_LENGTH))
                    {
                        m_pixelStep = END_LENGTH - SLOW_DOWN_LENGTH - m_cntrl.Height;

                        if (m_pixelStep < 1) { m_pixelStep = 1; }
                    }
                }
                else
                {
                    m_cntrl.Top = END_LOCATION;
                    m_cntrl.Height = END_LENGTH;
                }
            }

            /// <summary>
            /// Mirrors CollapseRight_Tick's speed-up rule on Height, with Top moving down by each
            /// step. The last move snaps both values to their targets.
            /// </summary>
            private void CollapseTop_Tick(object sender, EventArgs e)
            {
                if (m_cntrl.Height == END_LENGTH)
                {
                    Done();
                    return;
                }

                if ((m_cntrl.Height - m_pixelStep) > END_LENGTH)
                {
                    m_cntrl.Height -= m_pixelStep;
                    m_cntrl.Top += m_pixelStep;

                    if (m_pixelStep != MAIN_PIXEL_STEP && (m_cntrl.Height - m_pixelStep) < (END_LENGTH + ANIMATE_LENGTH - SLOW_DOWN_LENGTH))
                    {
                        m_pixelStep = MAIN_PIXEL_STEP;
                    }
                }
                else
                {
                    m_cntrl.Height = END_LENGTH;
                    m_cntrl.Top = END_LOCATION;
                }
            }

            /// <summary>
            /// Stops and disposes the timer before running EndAction, so no further ticks follow
            /// and the end action runs once per animation.
            /// </summary>
            private void Done()
            {
                if (m_timer != null)
                {
                    m_timer.Stop();
                    m_timer.Dispose();
                }

                if (EndAction != null) { EndAction(); }
            }
        }
    }
}

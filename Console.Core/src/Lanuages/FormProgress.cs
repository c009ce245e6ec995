using System;
using System.Drawing;
using System.Windows.Forms;
using Console.Core.Sync.SubControls;

namespace Console.Core.Lanuages
{
    /// <summary>
    /// The task report window: one line per step of the running task, a progress bar that runs
    /// while the task does, and Cancel when the task can be cancelled. Closing only hides it.
    /// </summary>
    internal class FormProgress : Form
    {
        private readonly ListBox _list;
        private readonly ProgressBar _bar;
        private readonly Button _cancel;

        public FormProgress()
        {
            Text = "Task Report";
            ClientSize = new Size(460, 300);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            _list = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false, HorizontalScrollbar = true };
            var foot = new Panel { Dock = DockStyle.Bottom, Height = 36 };
            _bar = new ProgressBar { Location = new Point(8, 8), Size = new Size(270, 20) };
            _cancel = new Button { Text = "Cancel", Location = new Point(290, 6), Size = new Size(75, 24), Enabled = false };
            var close = new Button { Text = "Close", Location = new Point(375, 6), Size = new Size(75, 24) };
            _cancel.Click += (s, e) => TaskReport.Cancel();
            close.Click += (s, e) => Hide();
            foot.Controls.AddRange(new Control[] { _bar, _cancel, close });
            Controls.Add(_list);
            Controls.Add(foot);
        }

        /// <summary>
        /// A new task's line starts a block of its own; a step's line is indented below it.
        /// </summary>
        public void AddItem(bool newTask, string item)
        {
            if (newTask && _list.Items.Count > 0)
                _list.Items.Add("");
            _list.Items.Add(newTask ? item : "    " + item);
            _list.TopIndex = _list.Items.Count - 1;
        }

        public void AppendLastItem(string[] msg)
        {
            if (_list.Items.Count == 0)
                _list.Items.Add("");
            int last = _list.Items.Count - 1;
            _list.Items[last] = _list.Items[last] + string.Concat(msg);
        }

        public void Progress(bool loading, bool canCancel)
        {
            _bar.Style = loading ? ProgressBarStyle.Marquee : ProgressBarStyle.Blocks;
            _bar.Value = loading ? 0 : _bar.Maximum;
            _cancel.Enabled = canCancel;
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // The one window is kept for the next task.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
            base.OnFormClosing(e);
        }
    }
}

using System;
using System.Drawing;
using System.Windows.Forms;

namespace Console.Core.Sync.SubControls
{
    /// <summary>
    /// The status strip at the foot of the main window: the USB device state on the left and a
    /// busy mark while a task runs. Clicking it (DC.Init) opens the task report.
    /// </summary>
    internal class CntrlStatus : UserControl
    {
        private static CntrlStatus _this;
        private readonly Label _device;
        private readonly Label _busy;

        public CntrlStatus()
        {
            Height = 22;
            BackColor = Color.DimGray;
            _busy = new Label { Dock = DockStyle.Right, Width = 200, ForeColor = Color.White, TextAlign = ContentAlignment.MiddleRight };
            _device = new Label { Dock = DockStyle.Fill, ForeColor = Color.White, TextAlign = ContentAlignment.MiddleLeft };
            Controls.Add(_device);
            Controls.Add(_busy);
            foreach (Control c in Controls)
                c.Click += (s, e) => OnClick(e);
            SetDevice("No device connected");
            _this = this;
        }

        /// <summary>
        /// Shows or clears the busy mark; TaskReport calls it when a task begins and ends.
        /// </summary>
        public void Loading(bool loading)
        {
            _busy.Text = loading ? "Working... (click for details)" : "";
        }

        public static void _Connected(bool connected)
        {
            _Connected(connected ? "Connected" : null);
        }

        /// <summary>
        /// state names the device's state; null means no device.
        /// </summary>
        public static void _Connected(string state)
        {
            if (_this != null)
                _this.SetDevice(state == null ? "No device connected" : "Device: " + state);
        }

        private void SetDevice(string text)
        {
            if (InvokeRequired)
                BeginInvoke(new Action<string>(SetDevice), text);
            else
                _device.Text = text;
        }
    }
}

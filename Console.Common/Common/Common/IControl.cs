/*
 * IBase is a bare Tag and Text pair. IControl mirrors common WinForms Control members (layout,
 * focus, visibility, input events and BeginInvoke), so shared code can drive controls through
 * interfaces. The other control contracts in this document extend one of the two.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Console.Common.Common
{
    public interface IBase // wrapper keeps our UI Common, despite passing in Satellite type objects
    {
        object Tag { get; set; }
        string Text { get; set; }
    }

    public interface IControl : IDisposable, IBase
    {
        // Properties
        Color BackColor { get; set; }
        bool Enabled { get; set; }
        bool IsFocused { get; }
        Font Font { get; set; }
        Color ForeColor { get; set; }
        int Height { get; set; }
        int Width { get; set; }
        /// <summary>
        /// Callers test this before touching members from another thread, and use BeginInvoke to
        /// run the work on the UI thread instead.
        /// </summary>
        bool InvokeRequired { get; }

        Point Location { get; set; }
        Size Size { get; set; }
        int TabIndex { get; set; }
        bool TabStop { get; set; }
        bool Visible { get; set; }

        // Events
        event EventHandler Click;
        event EventHandler DoubleClick;
        event EventHandler GotFocus;
        event EventHandler LostFocus;
        event KeyPressEventHandler KeyPress;
        event KeyEventHandler KeyUp;
        event MouseEventHandler MouseMove;
        event MouseEventHandler MouseUp;

        // Methods
        IAsyncResult BeginInvoke(Delegate method);
        void BringToFront();
        bool Focus();
        void Hide();
        void SendToBack();
        void Show();
    }
}

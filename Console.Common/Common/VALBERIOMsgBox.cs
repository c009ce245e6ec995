using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using Form = Console.MessageForm.MessageForm;

namespace Console.Common
{
    /// <summary>
    /// Message boxes shown modal to the main window. With async the box is posted and
    /// DialogResult.None returned at once, so only callers passing false read the user's choice;
    /// called from another thread, these wait while the box is shown on the window's own thread.
    /// </summary>
    public static class VALBERIOMsgBox
    {
        public static Control MainInstance
        {
            get { return Form.OwnerInstance; }
            set { Form.OwnerInstance = value; }
        }

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defButton, bool async = true)
        {
            Control owner = MainInstance;
            Func<DialogResult> show = () => owner == null
                ? MessageBox.Show(text, caption, buttons, icon, defButton)
                : MessageBox.Show(owner, text, caption, buttons, icon, defButton);
            if (!async)
                return owner != null && owner.InvokeRequired ? (DialogResult)owner.Invoke(show) : show();
            if (owner != null)
                owner.BeginInvoke(show);
            else
                Task.Run(show);
            return DialogResult.None;
        }

        public static void ShowError(string text, string caption = null, bool async = true)
        {
            Form.ShowError(text, caption, async);
        }

        public static void ShowWarning(string text, string caption = null, bool async = true)
        {
            Form.ShowWarning(text, caption, async);
        }

        public static void ShowInfo(string text, string caption, bool async = true)
        {
            Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, async);
        }
    }
}

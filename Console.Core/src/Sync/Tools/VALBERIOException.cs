using System;
using System.Windows.Forms;
using Console.Common;

namespace Console.Core.Sync.Tools
{
    /// <summary>
    /// The program's own error: a message shown to the user, with an optional code, caption and
    /// the context (where it was raised).
    /// </summary>
    internal class VALBERIOException : Exception
    {
        internal enum Code
        {
            ERROR,
            WARNING,
            INVALID_HANDLE
        }

        public Code VALBERIOCode { get; private set; }
        private readonly string _caption;

        public VALBERIOException(string message) : this(Code.ERROR, message, null) { }

        public VALBERIOException(string message, string context)
            : base(message + Environment.NewLine + "(" + context + ")") { }

        public VALBERIOException(Code code) : this(code, code == Code.INVALID_HANDLE ? "Invalid handle." : code.ToString(), null) { }

        public VALBERIOException(Code code, string message, string caption) : base(message)
        {
            VALBERIOCode = code;
            _caption = caption;
        }

        /// <summary>
        /// Shows the message as a warning for Code.WARNING, else as an error.
        /// </summary>
        public void Display()
        {
            if (VALBERIOCode == Code.WARNING)
                VALBERIOMsgBox.ShowWarning(Message, _caption);
            else
                VALBERIOMsgBox.ShowError(Message, _caption);
        }
    }
}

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
        internal enum C
        {
            ERROR,
            WARNING,
            INVALID_HANDLE
        }

        public C VALBERIOCode { get; private set; }
        private readonly string _caption;

        public VALBERIOException(string message) : this(C.ERROR, message, null) { }

        public VALBERIOException(string message, string context)
            : base(message + Environment.NewLine + "(" + context + ")") { }

        public VALBERIOException(C code) : this(code, code == C.INVALID_HANDLE ? "Invalid handle." : code.ToString(), null) { }

        public VALBERIOException(C code, string message, string caption) : base(message)
        {
            VALBERIOCode = code;
            _caption = caption;
        }

        /// <summary>
        /// Shows the message as a warning for C.WARNING, else as an error.
        /// </summary>
        public void Display()
        {
            if (VALBERIOCode == C.WARNING)
                VALBERIOMsgBox.ShowWarning(Message, _caption);
            else
                VALBERIOMsgBox.ShowError(Message, _caption);
        }
    }
}

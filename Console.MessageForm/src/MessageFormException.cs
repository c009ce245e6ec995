/*
 * Declares an exception that holds a MessageForm, and the result a shown form returns: the dialog
 * outcome and the check box state.
 */
using System;

namespace Console.MessageForm
{
	public class MessageFormException : Exception
	{
		public MessageForm MF { get; set; }

		public MessageFormException (MessageForm mf) {
			this.MF = mf;
		}

	
	}

	public class MessageFormResult
	{
		public bool Checked { get; set; }
		public System.Windows.Forms.DialogResult Dialog { get; set; }
	}

}

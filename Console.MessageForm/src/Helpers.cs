/*
 * Shows standard message boxes, either blocking or fire-and-forget, and builds the details text
 * for an exception display. It also fills in the caller's message when none was given.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Threading.Tasks;

namespace Console.MessageForm
{
	class Helpers {
		
		public static DialogResult ShowMessageBox (Control owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, bool async) {
			
			if (owner != null) {

				if (async) {
					// With an owner, BeginInvoke queues the box on the owner's UI thread and
					// returns at once, so the user's choice is lost.
					owner.BeginInvoke(new Action(() => MessageBox.Show(owner, text, caption, buttons, icon)));
				}
				else {
					return MessageBox.Show(owner, text, caption, buttons, icon);
				}

				
			}
			else {

				if (async) {
					// Without an owner, the async box runs unowned on a thread pool thread.
					Task.Run(new Action(() => MessageBox.Show(text, caption, buttons, icon)));
				}
				else {
					return MessageBox.Show(text, caption, buttons, icon);
				}
			}

			// Reached only on the async paths, so callers get None instead of a button result.
			return DialogResult.None;

		}

		/// <summary>
		/// When message is blank, the exception's message (or "[NULL]" with no exception) is
		/// written back through the ref and left out of the details. For example, e.Message "boom"
		/// with message null gives message "boom" and details starting at "Stack Trace:".
		/// </summary>
		public static string FormatDetailsAndMessage (Exception e, ref string message) {

			var sb = new StringBuilder();

			if (string.IsNullOrWhiteSpace(message)) {
				if (e != null) {
					message = e.Message;
				}
				else {
					message = "[NULL]";
				}
			}
			else {
				if (e != null && !string.IsNullOrWhiteSpace(e.Message)) {
					sb.Append("Exception:\r\n").Append(e.Message).Append("\r\n\r\n");
				}
			}


			if (e != null) {

				if (!string.IsNullOrWhiteSpace(e.StackTrace)) {
					sb.Append("Stack Trace:\r\n").Append(e.StackTrace).Append("\r\n\r\n");
				}

				// Only the first inner exception is reported; deeper ones are not walked.
				e = e.InnerException;

				if (e != null) {

					if (!string.IsNullOrWhiteSpace(e.Message)) {
						sb.Append("Inner Exception:\r\n").Append(e.Message).Append("\r\n\r\n");
					}

					if (!string.IsNullOrWhiteSpace(e.StackTrace)) {
						sb.Append("Inner Stack Trace:\r\n").Append(e.StackTrace).Append("\r\n\r\n");
					}

				}

			}

			return sb.ToString();


		}

	}
}

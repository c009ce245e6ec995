using System;
using System.Threading.Tasks;
using System.Windows.Forms;


namespace Console.MessageForm
{
	/// <summary>
	/// A simple class similar to a MessageBox with added features
	/// </summary>
	public class MessageForm
	{
		/// <summary>
		/// Shared by every instance, so setting OwnerInstance affects all later dialogs.
		/// </summary>
		private static Control __controlInstance;

		private PaintHelper _paintHelper;

		/// <summary>
		/// Private so instances are built through Create or ShowError. An empty or whitespace
		/// caption falls back to a default chosen by icon.
		/// </summary>
		private MessageForm(string message, MessageBoxIcon icon, string caption = null) { 

			if (string.IsNullOrWhiteSpace(caption)) {
				caption = GetCaptionFromIcon(icon);
			}

			_paintHelper = new PaintHelper(message, caption, icon);

		}

		public MessageForm AddCheckBox (string text) {
			_paintHelper.CheckBoxText = text;
			return this;
		}

		public MessageForm AddDetailsBox (string text) {
			_paintHelper.DetailsText = text;
			return this;
		}

		/// <summary>
		/// Show a Modal MessageForm and waits for a response
		/// </summary>
		public MessageFormResult Show () {

			// The owner is read at the time of Show, not at construction.
			return _paintHelper.Show(OwnerInstance);

		}

		/// <summary>
		/// Show a message and don't wait for response
		/// </summary>
		public void ShowAsync (Action<MessageFormResult> OnClosed = null) {

			// Read once so the callback uses the same owner even if OwnerInstance changes before
			// the posted work runs.
			var owner = OwnerInstance;

			if (owner != null) {
				owner.BeginInvoke(new Action(() => {

					var r = _paintHelper.Show(owner);
					OnClosed?.Invoke(r);
					
				}));
			}
			else {
				// Without an owner the modal loop runs on a pool thread, and OnClosed is called on
				// that thread, not on the UI thread.
				Task.Run(new Action(() => {
					var r = _paintHelper.Show();
					OnClosed?.Invoke(r);
				}));
			}

		}

		/// <summary>
		/// The control the forms are shown modal to. If it's not set the window still opens, but it is not bound to the window of a Control instance.
		/// </summary>
		public static Control OwnerInstance { 
			get {
				if (__controlInstance != null) {
					// A disposed owner is cleared, so later calls fall back to showing without an
					// owner.
					if (__controlInstance.IsDisposed) { // just in case. ( We never know if it was disposed by the owner even if this class assigned it. )
						__controlInstance = null;
					}
				}
				return __controlInstance;
			}
			set { 
				__controlInstance = value;
			}
		}

		public static MessageForm Create (string text, MessageBoxIcon icon, string caption = null) {
			return new MessageForm(text, icon, caption);
		}


		/// <summary>
		/// Show a MessageForm with the exception message and stack trace in a details box.  Exception will be used as the content if `text` is not defined.
		/// </summary>
		public static void ShowError (Exception e, string caption = null, string text = null, bool async = false) {

			string details = Helpers.FormatDetailsAndMessage(e, ref text);

			var w = new MessageForm(text, MessageBoxIcon.Error, caption);

			w.AddDetailsBox(details);

			if (async) {
				w.ShowAsync();
			}
			else {
				w.Show();
			}

				

		}

		/// <summary>
		/// Get a default caption based on the icon. When no specific icon is requested, the information caption is used.
		/// </summary>
		private static string GetCaptionFromIcon (MessageBoxIcon icon) {

			switch (icon) {
				case MessageBoxIcon.Error:
					return "VALBERIO Error";
				case MessageBoxIcon.Question:
					return "VALBERIO Question";
				case MessageBoxIcon.Warning:
					return "VALBERIO Warning";
				// Any icon that has no case of its own, including None, gets the information
				// caption.
				default:
				case MessageBoxIcon.Information:
					return "VALBERIO Information";
			}

		}


		/// <summary>
		/// Shows a plain message box, not a MessageForm, and defaults to async, unlike the
		/// exception overload.
		/// </summary>
		public static void ShowError (string text, string caption = null, bool async = true) {

			if (string.IsNullOrWhiteSpace(caption)) {
				caption = "VALBERIO Error"; // Default
			}

			Helpers.ShowMessageBox(OwnerInstance, text, caption, MessageBoxButtons.OK, MessageBoxIcon.Error, async);
		}
		

		public static void ShowWarning (string text, string caption, bool async = true) {

			if (string.IsNullOrWhiteSpace(caption)) {
				caption = "VALBERIO Warning"; // Default
			}

			// Exclamation has the same value as Warning, so this shows the same icon
			// GetCaptionFromIcon would pair with "VALBERIO Warning".
			Helpers.ShowMessageBox(OwnerInstance, text, caption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, async);
		}
		
	}
}

/*
 * Builds a plain dialog in code with a message label, an OK button and an optional check box and
 * details box, then shows it modally and returns the outcome. Controls start at fixed initial
 * positions. The form's Paint handler does the real layout: it draws the system icon, stacks the
 * controls below it and resizes the client area to fit. The check box writes its state into a
 * shared result object as it changes, and Show adds the dialog result before returning that same
 * object.
 */
using System.Drawing;
using System.Windows.Forms;
using System;


namespace Console.MessageForm {
	/// <summary>
	/// A simple form class that will contain icons similar to a windows MessageBox
	/// </summary>
	class PaintHelper
	{

		/// <summary>
		/// Base client width; Paint widens it by 80 when a details box is present.
		/// </summary>
		private const int DEFAULT_FORM_WIDTH = 430;
		private const int ICON_LOCATION = 26;

		public const int CONTROL_SPACING = 10;
		public const int MARGIN = 26;

		private MessageBoxIcon _icon;
		private string _caption;
		private string _message;

		/// <summary>
		/// Running bottom edge that Paint uses to stack controls; it is recomputed on every paint.
		/// </summary>
		private int _lastAddedControlBottom;

		public string CheckBoxText { get; set; }
		public string DetailsText { get; set; }



		/// <summary>
		/// Every Show returns this same instance, and Checked changes only when the check box is
		/// toggled.
		/// </summary>
		private MessageFormResult _result = new MessageFormResult();

		//---------------------------------------------------------------------


		/// <summary>
		/// Show a message
		/// </summary>
		public PaintHelper(string message, string caption, MessageBoxIcon icon) {

			_caption = caption;
			_message = message;
			_icon = icon;

		}


		/// <summary>
		/// Show a message
		/// </summary>
		public MessageFormResult Show (Control owner = null) {

			// Disposes the form and its controls once ShowDialog returns.
			using (var f = new Form()) {

				f.SuspendLayout();

				InitForm(f, _caption);

				var lblMessage = AddMessageLabel(f, _message);
				var button = AddButton(f);


				CheckBox check = null;
				if (!string.IsNullOrWhiteSpace(CheckBoxText)) {
					check = AddCheckbox(f, CheckBoxText);
				}

				TextBox details = null;
				if (!string.IsNullOrWhiteSpace(DetailsText)) {
					details = AddDetailsBox(f, DetailsText);
				}


				// Layout runs on each Paint because it needs the icon's drawn bounds and the
				// label's auto-sized height.
				f.Paint += (s, e) => {

					Paint(f, e, lblMessage, button, details, check);

				};


				f.ResumeLayout();

				if (owner != null) {
					_result.Dialog = f.ShowDialog(owner);
				}
				else {
					_result.Dialog = f.ShowDialog();
				}

			}

			return _result;

		}



		/// <summary>
		/// Adjust all the UI elements after the Form is laid out so we can set positions.
		/// </summary>
		private void Paint (Form form, PaintEventArgs e, Label _lblMessage, Button _button, TextBox _details, CheckBox checkBox) {

			int formWidth = form.ClientSize.Width;

			if (_details != null) {
				// With a details box the width is at least 430 + 80 = 510.
				formWidth = Math.Max(formWidth, DEFAULT_FORM_WIDTH + 80);
			}

			var iconBounds = SystemIconHandler.DrawIcon(e.Graphics, _icon, MARGIN, ICON_LOCATION);


			///////////////////////////////////
			// Message

			int labelLeft = (int)(MARGIN + iconBounds.Width + CONTROL_SPACING);
			// The label top is pushed down a quarter of the icon height; a 32-high icon gives 26 +
			// 8 = 34.
			int labelLocationTop = (int)(ICON_LOCATION + (iconBounds.Height / 4f));


			// Example: at width 430 with a 32-wide icon, labelLeft = 26 + 32 + 10 = 68, so the
			// maximum width is 430 - 68 - 26 = 336.
			int messageMaxWidth = formWidth - labelLeft - MARGIN;

			_lblMessage.Left = labelLeft;
			_lblMessage.Top = labelLocationTop;
			// A height of 0 leaves the height unbounded, so the auto-sized label wraps at the
			// maximum width and grows downward.
			_lblMessage.MaximumSize = new Size(messageMaxWidth, 0);

			int iconBottom = (int)(iconBounds.Top + iconBounds.Height);

			// Following controls start a margin below whichever is lower, the label or the icon.
			_lastAddedControlBottom = Math.Max(_lblMessage.Bottom, iconBottom) + MARGIN;


			if (_details != null) {

				_details.Left = MARGIN;
				_details.Width = formWidth - (2 * MARGIN);
				_details.Top = _lastAddedControlBottom;
				_lastAddedControlBottom = _details.Bottom;

			}


			_button.Top = _lastAddedControlBottom + CONTROL_SPACING;

			if (checkBox != null) {
				// Aligns the check box's bottom with the button's bottom, on the left edge set
				// when it was created.
				checkBox.Top = _button.Bottom - checkBox.Height;
			}
			


			int formHeight = _button.Bottom + CONTROL_SPACING;

			// Resizing may cause another paint; that pass computes the same sizes.
			form.ClientSize = new Size(formWidth, formHeight);

			// Right-aligns the button inside the margin.
			_button.Left = (formWidth - _button.Width) - MARGIN;
		}


		#region UI

		private void InitForm (Form f, string caption) {

			///////////////////////////////////
			// Initialize the form

			f.AutoScaleDimensions = new SizeF(6F, 13F);
			f.AutoScaleMode = AutoScaleMode.Font;
			f.BackColor = SystemColors.ControlLightLight;
			f.ClientSize = new Size(DEFAULT_FORM_WIDTH, 100);
			f.FormBorderStyle = FormBorderStyle.FixedToolWindow;
			f.Name = "_form";
			f.StartPosition = FormStartPosition.CenterParent;
			f.Text = caption;


		}

		/// <summary>
		/// Add a styled read-only details text box.
		/// </summary>
		public TextBox AddDetailsBox (Form form, string text) {

			var t = new TextBox();

			// 
			// _tbxDetails
			// 
			t.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			t.BackColor = SystemColors.Info;
			t.BorderStyle = BorderStyle.FixedSingle;
			// Paint replaces the left edge, width and top; only the 127-pixel height persists.
			t.Location = new Point(26, 153);
			t.Multiline = true;
			t.Name = "tbxDetails";
			t.ReadOnly = true;
			t.ScrollBars = ScrollBars.Vertical;
			t.Size = new Size(457, 127);
			t.TabIndex = 0;
			t.Text = text;

			form.Controls.Add(t);

			return t;

		}

		/// <summary>
		/// Add a label for the message
		/// </summary>
		private Label AddMessageLabel (Form form, string message) {

			Label l = new Label();
			l.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			l.AutoSize = true;
			l.BackColor = SystemColors.ControlLightLight;
			l.Name = "_lblMessage";
			l.Size = new Size(41, 13);
			l.TabIndex = 1;
			l.Text = message;

			form.Controls.Add(l);

			return l;


		}

		private Button AddButton (Form form) {

			Button b = new Button();
			b.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			b.Name = "_button";
			b.Location = new Point(278, 286);
			b.Size = new Size(95, 32);
			b.TabIndex = 2;
			b.Text = "OK";
			b.UseVisualStyleBackColor = true;
			// Sets OK as the result; ShowDialog then returns it.
			b.Click += (s, e) => {
				form.DialogResult = DialogResult.OK;
				form.Close();
			};

			form.Controls.Add(b);

			// Gives the OK button focus so the keyboard acts on it first.
			form.ActiveControl = b;

			return b;
		}

		private CheckBox AddCheckbox (Form form, string checkBoxText) {
			CheckBox _checkBox = new CheckBox();
			// 
			// _checkBox
			// 
			_checkBox.AutoSize = true;
			_checkBox.CheckAlign = ContentAlignment.MiddleLeft;
			_checkBox.TextAlign = ContentAlignment.BottomLeft;
			_checkBox.Left = 26;
			_checkBox.Text = checkBoxText;
			// Mirrors the check state into the shared result, which is read after Show returns.
			_checkBox.CheckedChanged += (s, e) => {
				_result.Checked = _checkBox.Checked;
			};

			form.Controls.Add(_checkBox);

			return _checkBox;
		}
		#endregion
	}
}

using System;
using System.Drawing;
using System.Windows.Forms;
using Console.Model;

namespace Console.Common.DashUI {

	/// <summary>
	/// The answer is the checked button's CaptureValue, exposed through Text.
	/// </summary>
	public class RBtnGroupBox : UserControl, IRBtnGroupBox, IFocusField, Console.Common.Common.IControl, Console.Common.Common.IBase, ICaptureField {
		private IRadioButtonPlus[] m_rbtns;
		private System.ComponentModel.IContainer components;

		public IRadioButtonPlus[] RBtns {
			get {
				return m_rbtns;
			}
		}

		/// <summary>
		/// when we move between radio buttons
		/// this is important because
		/// the group box also has a "Focused" property
		/// but it is technically different it redflects
		/// if ANY button has focus - not necessarily
		/// the ones in this group
		/// </summary>
		public int FocusIndex {
			get;
			set;
		}

		/// <summary>
		/// check this based on the field info
		/// if we find a minimum length then we don't want to 
		/// pre-check any of the radio buttons (unless any of them
		/// specifically have checked=yes in the getrbtnvalues)
		/// </summary>
		public int MinLength {
			get;
			set;
		}

		public bool IsFocused {
			get {
				return Focused;
			}
		}

		public int SelectedIndex {
			set {
				// Checks only the button at this index; an index outside RBtns throws.
				RBtns[value].Checked = true;
			}
		}

		public RBtnGroupBox() {
			InitializeComponent();
		}

		public void FieldFocus() {
			Focus();
		}

		public void SetRadioButtons(System.Collections.Generic.List<IRadioButtonPlus> rBtns) {

			foreach (var rb in rBtns) {
				CntlHelp.Add(this, rb);
			}

			// Buttons are parented before being stored, and the other members need this array, so
			// call this first.
			m_rbtns = rBtns.ToArray();
		}

		/// <summary>
		/// rbtnValues holds label/value pairs, label first: three buttons need six entries, and
		/// button 1 takes label [2] and value [3].
		/// </summary>
		public void SetRadioButtons(string[] rbtnValues, FieldInfo f, EventHandler e) {

			//note all radio button values are stored here
			//in pairs of 2
			var j = 0;

			for (var i = 0; i < RBtns.Length; i++) {
				// Capture values are assigned only when CaptureOrder is nonzero; otherwise they
				// stay as they were.
				if (f.CaptureOrder != 0) {
					if (i == 0 && f.MinLength == 0) {
						Text = rbtnValues[j + 1];
					}
					RBtns[i].CaptureValue = rbtnValues[j + 1];
				}
				RBtns[i].Text = rbtnValues[j];
				j += 2;
				// With no minimum length, the first button starts checked so an answer already
				// exists.
				if (i == 0 && f.MinLength == 0) {
					RBtns[i].Checked = true;
				}
				//hook up to the caller's got focus event
				RBtns[i].GotFocus += e;
			}
			// The caller's handler is attached to the group as well as to each button.
			GotFocus += e;
		}

		public bool NeedData() {
			foreach (var rb in m_rbtns) {
				// Needs the concrete RadioButtonPlus type; any other IRadioButtonPlus throws here.
				var rbp = (RadioButtonPlus)rb;
				if (rbp.Checked) {
					return false;
				}
			}
			// An empty group also reports that data is still needed.
			return true;
		}

		public bool Unlocked() {
			return true;
		}

		public bool Reset() {
			// Only a positive minimum length asks for a reset.
			if (MinLength > 0) {
				return true;
			}
			return false;
		}

		public override string Text {
			get {
				foreach (RadioButtonPlus rb in m_rbtns) {
					if (rb.Checked) {
						return rb.CaptureValue;
					}
				}
				// An empty string means nothing is checked.
				return "";
			}
			set {
				// Every button whose CaptureValue matches gets checked; with no match, nothing
				// changes.
				foreach (RadioButtonPlus rb in m_rbtns) {
					if (rb.CaptureValue == value) {
						rb.Checked = true;
					}
				}
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			components = new System.ComponentModel.Container();
			//any use in setting this to None - nope...- but makes no difference
			AutoScaleMode = AutoScaleMode.None;
		}
		#endregion

		#region CntlHelp.Add methods

		/// <summary>
		/// These explicit members pass straight through to the inherited Control members.
		/// </summary>
		bool Console.Common.Common.IControl.Enabled {
			get {
				return Enabled;
			}
			set {
				Enabled = value;
			}
		}

		int Console.Common.Common.IControl.Height {
			get {
				return Height;
			}
			set {
				Height = value;
			}
		}

		int Console.Common.Common.IControl.Width {
			get {
				return Width;
			}
			set {
				Width = value;
			}
		}

		Point Console.Common.Common.IControl.Location {
			get {
				return Location;
			}
			set {
				Location = value;
			}
		}

		Size Console.Common.Common.IControl.Size {
			get {
				return Size;
			}
			set {
				Size = value;
			}
		}

		int Console.Common.Common.IControl.TabIndex {
			get {
				return TabIndex;
			}
			set {
				TabIndex = value;
			}
		}

		bool Console.Common.Common.IControl.TabStop {
			get {
				return TabStop;
			}
			set {
				TabStop = value;
			}
		}

		bool Console.Common.Common.IControl.Visible {
			get {
				return Visible;
			}
			set {
				Visible = value;
			}
		}

		event EventHandler Console.Common.Common.IControl.Click {
			add {
				Click += value;
			}
			remove {
				Click -= value;
			}
		}

		event EventHandler Console.Common.Common.IControl.DoubleClick {
			add {
				DoubleClick += value;
			}
			remove {
				DoubleClick -= value;
			}
		}

		event EventHandler Console.Common.Common.IControl.GotFocus {
			add {
				GotFocus += value;
			}
			remove {
				GotFocus -= value;
			}
		}

		event EventHandler Console.Common.Common.IControl.LostFocus {
			add {
				LostFocus += value;
			}
			remove {
				LostFocus -= value;
			}
		}

		event KeyPressEventHandler Console.Common.Common.IControl.KeyPress {
			add {
				KeyPress += value;
			}
			remove {
				KeyPress -= value;
			}
		}

		event KeyEventHandler Console.Common.Common.IControl.KeyUp {
			add {
				KeyUp += value;
			}
			remove {
				KeyUp -= value;
			}
		}

		event MouseEventHandler Console.Common.Common.IControl.MouseMove {
			add {
				MouseMove += value;
			}
			remove {
				MouseMove -= value;
			}
		}

		event MouseEventHandler Console.Common.Common.IControl.MouseUp {
			add {
				MouseUp += value;
			}
			remove {
				MouseUp -= value;
			}
		}

		IAsyncResult Console.Common.Common.IControl.BeginInvoke(Delegate method) {
			return BeginInvoke(method);
		}

		void Console.Common.Common.IControl.BringToFront() {
			BringToFront();
		}

		bool Console.Common.Common.IControl.Focus() {
			return Focus();
		}

		void Console.Common.Common.IControl.Hide() {
			Hide();
		}

		void Console.Common.Common.IControl.SendToBack() {
			SendToBack();
		}

		void Console.Common.Common.IControl.Show() {
			Show();
		}

		object Console.Common.Common.IBase.Tag {
			get {
				return Tag;
			}
			set {
				Tag = value;
			}
		}
		#endregion
	}
}

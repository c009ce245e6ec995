/*
 * Extends the standard label only to expose its Focused state as IsFocused.
 */
namespace Console.Common.DashUI
{
	using System;
	using System.Windows.Forms;

	public class LabelEx : Label, ILabelEx
	{
		#region Properties

		public bool IsFocused { get { return Focused; } }

		#endregion
	}
}

/*
 * Extends the standard panel only with a read-only IsFocused property mirroring Focused.
 */
namespace Console.Common.DashUI
{
	using System;
	using System.Windows.Forms;
	using Console.Common.Common;

	public class PanelEx : Panel, IPanelEx
	{
		#region Properties

		public bool IsFocused {  get { return Focused;  } }

		#endregion
	}
}

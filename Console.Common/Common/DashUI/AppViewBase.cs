/*
 * Supplies an IAppView user control whose virtual members do nothing by default, so derived views
 * override only what they need; PageCount reports zero pages.
 */
namespace Console.Common.DashUI
{
	using System;
	using System.Windows.Forms;
	using Console.Common;
	using Console.Model;
	using Console.Common.Common;

	public abstract class AppViewBase : UserControl, IAppView
	{
		#region Methods

		public virtual void CreateNewControls(AppInfo info)
		{
		}

		public virtual void EnablePages(bool enable)
		{
		}

		public virtual void MoveTo(object o)
		{
		}

		public virtual int PageCount()
		{
			return 0;
		}

		public virtual void SetState(int state)
		{
		}

		#endregion

		#region Properties

		/// <summary>
		/// Read-only mirror of the control's inherited Focused state.
		/// </summary>
		public bool IsFocused { get { return Focused; } }

		#endregion
	}
}

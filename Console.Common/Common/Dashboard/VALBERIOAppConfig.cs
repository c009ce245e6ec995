/*
 * Offers a hook for painting an app tile's background; the base version draws nothing, so derived
 * classes supply any painting.
 */
using Console.Common.DashUI;
using Console.Model;
using System.Drawing;

namespace Console.Common.Dashboard
{
	#region VALBERIOAppConfig Class

	public class VALBERIOAppConfig
	{
		#region Methods

		//Override this to handle "fancy coloring"
		public virtual void PaintAppTileBackground(Graphics g, Size  tileSize, AppInfo btnInfo)
		{
		}

		#endregion
	}

	#endregion
}

/*
 * Draws the standard system icon for a MessageBoxIcon value at a given point and returns the
 * rectangle it covered. PaintHelper uses that rectangle to place the message beside and below the
 * icon.
 */
using System.Windows.Forms;
using System.Drawing;

namespace Console.MessageForm
{
	class SystemIconHandler
	{
		public static RectangleF DrawIcon (Graphics g, MessageBoxIcon icon, float x, float y) {
			Icon i;

			switch (icon) {
				case MessageBoxIcon.Error: // Same as Hand
					i = SystemIcons.Error;
					break;
				case MessageBoxIcon.Question:
					i = SystemIcons.Question;
					break;
				case MessageBoxIcon.Warning: // Same as Exclamation
					i = SystemIcons.Warning;
					break;
				// Values not listed, such as None, fall through to the information icon.
				default:
				case MessageBoxIcon.Information:
					i = SystemIcons.Information;
					break;
			}

			return DrawIcon(g, i, x, y);
		}

		public static RectangleF DrawIcon (Graphics g, Icon icon, float x, float y) {

			// Converts the icon to a bitmap so its pixel size can be read and drawn.
			Bitmap bitmap = Bitmap.FromHicon(icon.Handle);

			GraphicsUnit points = GraphicsUnit.Point;

			// Takes the bitmap's size, then replaces its origin with the requested position.
			RectangleF bounds = bitmap.GetBounds(ref points);

			bounds.X = x;
			bounds.Y = y;

			g.DrawImage(bitmap, bounds);

			return bounds;

		}
	}
}

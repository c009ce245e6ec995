using System.Windows.Forms;
using Console.Core.Sync.Tools;

namespace Console.Core.Sync.SubControls
{
    /// <summary>
    /// A panel that slides up from the top of the palette to show a property panel (IP and port,
    /// USB options) and slides back down when it is done. One per main window.
    /// </summary>
    internal class CntrlAnimatedContainer : Panel
    {
        public static CntrlAnimatedContainer Instance { get; private set; }
        private int _bottom;

        /// <param name="bottom">The y of the container's bottom edge.</param>
        public CntrlAnimatedContainer(int x, int bottom, int width)
        {
            _bottom = bottom;
            Bounds = new System.Drawing.Rectangle(x, bottom, width, 0);
            BackColor = System.Drawing.Color.Gainsboro;
            Visible = false;
            Instance = this;
        }

        public void ResetLocation(int bottom, int width)
        {
            _bottom = bottom;
            Width = width;
            Top = bottom - Height;
        }

        public void Expand(Control content)
        {
            Controls.Clear();
            content.Location = new System.Drawing.Point((Width - content.Width) / 2, 0);
            Controls.Add(content);
            Visible = true;
            BringToFront();
            GHelp.Animate(this, AnimateType.ExpandTop, content.Height, 40, 0, 10, null);
        }

        public void Collapse()
        {
            GHelp.Animate(this, AnimateType.CollapseTop, 0, 40, 0, 10, () =>
            {
                Controls.Clear();
                Visible = false;
                Top = _bottom;
            });
        }
    }
}

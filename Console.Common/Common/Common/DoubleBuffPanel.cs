using System.Windows.Forms;

namespace Console.Common
{
    /// <summary>
    /// Panel that paints double-buffered, so moving its children does not flicker.
    /// </summary>
    public class DoubleBuffPanel : Panel
    {
        public DoubleBuffPanel()
        {
            this.DoubleBuffered = true;
        }
    }
}

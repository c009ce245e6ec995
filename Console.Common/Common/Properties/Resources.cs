using System.Drawing;

namespace Console.Common.Properties
{
    /// <summary>
    /// Blank placeholders for the lock images, in the 42x30 size PictureBoxPlus is given.
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap wide_lock { get { return new Bitmap(42, 30); } }
        internal static Bitmap wide_unlock { get { return new Bitmap(42, 30); } }
    }
}

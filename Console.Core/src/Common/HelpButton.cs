/*
 * Picture box that stretches the help image resource across a fixed 16 by 16 pixel area.
 */
using System;
using System.Windows.Forms;

namespace Console.Core.Common
{
  public class HelpButton : PictureBox
  {
    public HelpButton()
    {
      BackgroundImage = Console.Core.Properties.Resources.help;
      BackgroundImageLayout = ImageLayout.Stretch;
      Size = new System.Drawing.Size(16, 16);
    }
  }
}

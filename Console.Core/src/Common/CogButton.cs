/*
 * Flat 35 by 31 pixel button with a white border, showing the small gear resource centered instead
 * of the visual-style background.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Console.Core.Common
{
  public class CogButton : Button
  {
    public CogButton()
    {
      BackgroundImage = Console.Core.Properties.Resources.gear_small;
      BackgroundImageLayout = ImageLayout.Center;
      FlatAppearance.BorderColor = Color.White;
      FlatStyle = FlatStyle.Flat;
      Size = new Size(35, 31);
      UseVisualStyleBackColor = false;
    }
  }
}

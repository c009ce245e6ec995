/*
 * Maps each TwoStateBtn key to a pair of up and down images plus text, so that a button can swap
 * between its two pictures. The static dictionary must be filled before any lookup. Lookups index
 * it directly, so an absent key raises KeyNotFoundException. The opposite-image methods compare
 * images by reference and throw when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Console.Core.Apps
{
  public struct ButtonTwoState
  {
    public Image Up;
    public Image Down;
    public string Text;

    public ButtonTwoState(string text, Image up, Image down)
    {
      Text = text;
      Up = up;
      Down = down;
    }
  }

  static class ButtonImages
  {
    public static Dictionary<TwoStateBtn, ButtonTwoState> TwoStateImages;

    public static ButtonTwoState GetButtonTwoState(TwoStateBtn type)
    {
      return TwoStateImages[type];
    }
    public static Image GetButtonUpImage(TwoStateBtn type)
    {
      if (type == TwoStateBtn.UNKNOWN)
      {
        throw new Exception("");
      }
      return TwoStateImages[type].Up;
    }
    /// <summary>
    /// Used when the button type is not known: scans the entries in dictionary order and returns
    /// the partner of the first pair that holds this exact image instance.
    /// </summary>
    public static Image SearchForOppositeImage(Image image)
    {
      foreach (var n in TwoStateImages)
      {
        if (image == n.Value.Up)
        {
          return n.Value.Down;
        }
        else if (image == n.Value.Down)
        {
          return n.Value.Up;
        }
      }
      throw new Exception("");
    }

    public static Image GetOppositeImage(TwoStateBtn type, Image image)
    {
      if (type == TwoStateBtn.UNKNOWN)
      {
        throw new Exception("");
      }
      var n = TwoStateImages[type];
      if (image == n.Up)
      {
        return n.Down;
      }
      else if (image == n.Down)
      {
        return n.Up;
      }
      throw new Exception("");
    }
  }
}

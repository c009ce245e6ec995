using System.Windows;
using System.Windows.Controls;

namespace Console.Controls
{
  /// <summary>
  /// A list column the user cannot resize: Width stays at the first value set.
  /// </summary>
  public class FixedWidthColumn : GridViewColumn
  {
    private double _fixedWidth = double.NaN;

    static FixedWidthColumn()
    {
      WidthProperty.OverrideMetadata(typeof(FixedWidthColumn), new FrameworkPropertyMetadata(double.NaN, null, (d, value) =>
      {
        var column = (FixedWidthColumn)d;
        if (double.IsNaN(column._fixedWidth))
        {
          column._fixedWidth = (double)value;
        }
        return column._fixedWidth;
      }));
    }
  }
}

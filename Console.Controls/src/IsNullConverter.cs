/*
 * WPF converter mapping a bound value to true when it is null and false otherwise; ConvertBack
 * always throws, so bindings using it must be OneWay.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Console.Controls
{
  public class IsNullConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return value == null;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new InvalidOperationException("IsNullConverter can only be used OneWay.");
    }
  }
}

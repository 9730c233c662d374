/*
 * Hides an element when the bound value is a null or empty string and shows it otherwise; setting
 * Invert swaps the two results.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Fiberizer.Common;

namespace FiberizerWeb.Converters {
  public class StrEmptyOrNullToVisibilityConverter : IValueConverter {
    public bool Invert { get; set; }

    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
      // A non-string value becomes null through as, so it counts as empty and collapses.
      var visibility = (value as string).IsNullOrEmpty() ? Visibility.Collapsed : Visibility.Visible;

      if (Invert == false) {
        return visibility;
      }

      return visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
      throw new NotImplementedException();
    }
  }
}

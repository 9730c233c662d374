/*
 * Turns a fill colour into a readable foreground colour. The fill's resource key is mapped to the
 * matching cell-foreground key, and that key's colour becomes a WPF Color. A null input, or a fill
 * with no resource key, gives black.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;
using FiberizerWeb.Utils;
using InventoryProj.Common.PCL.Models.Portable;
using InventoryProj.Common.PCL.Utils;

namespace FiberizerWeb.Converters {
  public class FillPortableColorToForegroundColorConverter : IValueConverter {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
      // A non-null value that is not a PortableColor makes this cast throw.
      var foregroundColor = (PortableColor?) value;
      if (foregroundColor == null) {
        return Colors.Black;
      }

      var key = foregroundColor.Value.PortableColorToResourceKey();
      if (string.IsNullOrEmpty(key)) {
        return Colors.Black;
      }

      return ((PortableColor?) key.ResourceKeyToCellForegroundResourceKey().ResourceKeyToPortableColor()).ToColor();
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
      throw new NotImplementedException();
    }
  }
}

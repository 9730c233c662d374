/*
 * Maps a file view model to the icon shown for its file type, returning an image reference built
 * by ImageUriHelper.FiberizerWeb from a path under the application's images. The checks run in
 * order and the first match wins, so a view model deriving from two listed types gets the icon of
 * the earlier check.
 */
using System;
using System.Windows;
using System.Windows.Data;
using FiberizerWeb.ViewModels.Files;
using Fiberizer.Common;

namespace FiberizerWeb.Converters {
  public class FileTypeImageConverter : IValueConverter {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
      if (value is SorFileViewModel) {
        return ImageUriHelper.FiberizerWeb("Images/FileTypes/sor.png");
      }

      if (value is PdfFileViewModel) {
        return ImageUriHelper.FiberizerWeb("Images/FileTypes/pdf.png");
      }

      if (value is LinkMapFileViewModel) {
        return ImageUriHelper.FiberizerWeb("Images/FileTypes/vscout.png");
      }

      if (value is ExcelFileViewModel) {
        return ImageUriHelper.FiberizerWeb("Images/FileTypes/excel.png");
      }

      if (value is FiberscopeFileViewModel) {
        return ImageUriHelper.FiberizerWeb("Images/FileTypes/fscope.png");
      }

      if (value is OpticalTesterFileViewModel) {
        return ImageUriHelper.FiberizerWeb("Images/FileTypes/olts.png");
      }

      // Cable instances choose between two menu icons by IsCable: true gives the cable icon, false
      // the module icon.
      if (value is CableInstanceFileViewModel) {
        if (((CableInstanceFileViewModel) value).IsCable) {
          return ImageUriHelper.FiberizerWeb("Images/Menu/protocable.png");
        }

        return ImageUriHelper.FiberizerWeb("Images/Menu/protomodule.png");
      }

      if (value is CompareManyFileViewModel) {
        return ImageUriHelper.FiberizerWeb("Images/FileTypes/compareMany.png");
      }

      if (value is BidirFileViewModel) {
        return ImageUriHelper.FiberizerWeb("Images/FileTypes/bidir.png");
      }

      if (value is OxSchemeFileViewModel) {
        return ImageUriHelper.FiberizerWeb("Images/FileTypes/scheme.png");
      }



      // Any other value, null included, yields UnsetValue, so the binding uses its FallbackValue
      // or the target's default rather than a null image.
      return DependencyProperty.UnsetValue;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
      throw new NotImplementedException();
    }
  }
}

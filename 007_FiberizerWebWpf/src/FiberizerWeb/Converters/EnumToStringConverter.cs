/*
 * Converts enum values, or sequences made only of enums, into display-name strings through the
 * GetDisplayNameValue extension, and converts a string back into the target enum type; any other
 * input yields null.
 */
using System;
using System.Linq;
using System.Windows.Data;
using Fiberizer.Common;

namespace FiberizerWeb.Converters {
  public class EnumToStringConverter: IValueConverter {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
      if (value is Enum) {
        return ((Enum) value).GetDisplayNameValue();
      }

      // A string is excluded because it is itself a sequence of chars; an empty sequence passes
      // All and gives an empty list.
      if (value is System.Collections.IEnumerable && !(value is string) && ((System.Collections.IEnumerable) value).Cast<object>().All(x => x is Enum)) {
        return ((System.Collections.IEnumerable) value).Cast<Enum>().Select(x => x.GetDisplayNameValue()).ToList();
      }

      return null;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
      // This holds for enum types but not for nullable enums, whose base type is ValueType, so
      // those get null.
      if (targetType.BaseType == typeof(Enum)) {
        return ((string) value).GetEnumHavingDisplayName(targetType);
      }

      return null;
    }
  }
}

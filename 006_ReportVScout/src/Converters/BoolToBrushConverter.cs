/*
 * Picks one of two brushes for a boolean binding value, for one-way WPF bindings; converting back
 * is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace SchemeEditor.Converters
{
    public class BoolToBrushConverter : IValueConverter
    {
        public Brush BrushForTrue { get; set; }
        public Brush BrushForFalse { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unboxing cast throws if the bound value is null or is not a bool.
            return !(bool)value ? BrushForFalse : BrushForTrue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

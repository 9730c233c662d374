/*
 * Turns a bound Color value into a new SolidColorBrush. A null value gives null, and any other
 * type throws an InvalidOperationException that names the type.
 */
namespace AbstractUi.Wpf.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using System.Windows.Media;

    public class ColorToSolidColorBrushValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;

            if (value is Color)
                return new SolidColorBrush((Color)value);

            var type = value.GetType();
            throw new InvalidOperationException("Unsupported type [" + type.Name + "]");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converting back is unsupported, so a binding that writes back through this converter
            // throws.
            throw new NotSupportedException();
        }
    }
}

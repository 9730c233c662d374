/*
 * Shows one zero-based "a-b" span as one-based text and reverses that on edit. Convert turns "0-3"
 * into "1-4", and ConvertBack turns "1-4" back into "0-3".
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace FiberizerWeb.Converters
{
    public class LinkMapSpanIndexConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var span = ((string)value).Split('-');
            return string.Format("{0}-{1}", int.Parse(span[0]) + 1, int.Parse(span[1]) + 1);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                // A null edit passes through unchanged instead of being split.
                return value;
            }

            var span = ((string)value).Split('-');
            return string.Format("{0}-{1}", int.Parse(span[0]) - 1, int.Parse(span[1]) - 1);
        }
    }
}

/*
 * Turns a list of zero-based "a-b" span strings into one-based display text, so "0-3" becomes
 * "1-4".
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace FiberizerWeb.Converters
{
    public class LinkMapSpanIndexCollectionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var spans = (List<string>)value;

            // A null list passes through as null.
            if (spans == null)
            {
                return null;
            }

            // Each entry must split into two integers at the hyphen. A leading minus sign yields
            // an empty first part and int.Parse throws, and parts after the second are ignored.
            var result = spans
                .Select(x => x.Split('-'))
                .Select(x => string.Format("{0}-{1}", int.Parse(x[0]) + 1, int.Parse(x[1]) + 1))
                .ToList();

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

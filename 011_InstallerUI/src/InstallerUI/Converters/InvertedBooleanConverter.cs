/*
 * WPF converter that negates a boolean. A null source gives false, not true, and a non-boolean
 * value throws on the unboxing cast. Converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace InstallerUI.Converters
{
    public class InvertedBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return false;
            }
            return ! (bool) value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

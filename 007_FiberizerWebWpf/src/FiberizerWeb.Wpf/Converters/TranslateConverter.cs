using System;
using System.Globalization;
using System.Windows.Data;
using FiberizerWeb.Shared.Infrastructure;

namespace FiberizerWeb.Converters
{
    // Shows a string id (e.g. the roots' names "IDS_My_collections") as its text; any other text as it is.
    public class TranslateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as string).Translate();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

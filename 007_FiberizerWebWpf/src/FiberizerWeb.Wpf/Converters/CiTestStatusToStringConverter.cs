/*
 * Maps a CiTestStatus value to one of three strings set as properties, for example in XAML.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using FiberizerWeb.ViewModels.RightPanel.CableInstance;

namespace FiberizerWeb.Converters
{
    public class CiTestStatusToStringConverter : IValueConverter
    {
        public string NotTested { get; set; }

        public string Fail { get; set; }

        public string Ok { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxing requires value to be a CiTestStatus.
            var enumValue = (CiTestStatus)value;

            switch (enumValue)
            {
                case CiTestStatus.Fail:
                    return Fail;
                case CiTestStatus.Ok:
                    return Ok;
            }

            // Only Fail and Ok have their own case, so every other status value returns NotTested.
            return NotTested;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

/*
 * Converts distances held in kilometres into display text in a chosen unit and back for WPF
 * multi-bindings, and turns a unit into its label text. DistanceUnitConverter reads the distance
 * and the unit from the binding's two values, multiplies by the factor DistanceUnitSettings gives
 * for that unit and mode, and formats with the digit count it gives. ConvertBack divides by the
 * same factor, using the unit kept from the last Convert.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Brasazo.SorExaminer.DomainModel.Sor;

namespace FiberizerWeb.Shared.MarkupExt
{
    public class DistanceUnitConverter : IMultiValueConverter
    {
        private readonly DistanceUnitSettings.DistanceUnitMode _mode;
        /// <summary>
        /// Unit seen by the last Convert with a double value; ConvertBack gets no unit of its own
        /// and reuses this one.
        /// </summary>
        private UnitOfDistance _distanceUnit;

        public DistanceUnitConverter(DistanceUnitSettings.DistanceUnitMode mode)
        {
            _mode = mode;
        }

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A binding that has not resolved yet yields null instead of text.
            if (values[0] == DependencyProperty.UnsetValue)
                return null;
            if (values[0] is double)
            {
                var distanceInKm = (double)values[0];
                _distanceUnit = (UnitOfDistance)values[1];
                // Example: 2.5 km with a factor of 1000 and an accuracy of 1 formats as "F1" to
                // 2500.0.
                return (distanceInKm *
                        DistanceUnitSettings.GetFromKmCoeff(_distanceUnit, _mode))
                            .ToString($"F{DistanceUnitSettings.GetAccuracy(_distanceUnit, _mode)}");
            }
            // Values that are not double pass through unchanged.
            return values[0];
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            double distance;
            // Unparsable text returns UnsetValue for the distance, so the source keeps its value.
            // Parsed text is divided by the factor, so 2500 with factor 1000 goes back as 2.5 km.
            if (!Double.TryParse((string)value, out distance))
                return new object[] {DependencyProperty.UnsetValue, _distanceUnit};
            return new object[] { distance / DistanceUnitSettings.GetFromKmCoeff(_distanceUnit, _mode), _distanceUnit };
        }
    }

    public class DistanceUnitTextConverter : IValueConverter
    {
        private DistanceUnitSettings.DistanceUnitMode _mode;

        public DistanceUnitTextConverter(DistanceUnitSettings.DistanceUnitMode mode)
        {
            _mode = mode;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The bound value is cast to UnitOfDistance, so a value of any other type throws
            // InvalidCastException.
            return DistanceUnitSettings.GetText((UnitOfDistance)value, _mode);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

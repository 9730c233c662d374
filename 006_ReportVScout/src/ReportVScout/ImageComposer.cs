/*
 * Formats distances for display in the unit held in ImageComposer.DistanceUnit. The converter
 * scales a kilometre value and formats it with that unit's number of decimals, and the markup
 * extension supplies the matching unit label. Both read the static unit when they are evaluated,
 * so the unit must be set before bindings or XAML load.
 */
using FiberizerWeb.Shared.MarkupExt;
using Brasazo.SorExaminer.DomainModel.Sor;
using System;
using System.Globalization;
using System.Windows.Data;

namespace FiberizerReport.VScout.Converters
{
    public class SelectedDistanceUnitConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var unit = ImageComposer.DistanceUnit;
            // The mode is always the enum's default value.
            var mode = default(DistanceUnitSettings.DistanceUnitMode);
            var fromKmCoeff = DistanceUnitSettings.GetFromKmCoeff(unit, mode);
            var decimalDigits = DistanceUnitSettings.GetAccuracy(unit, mode);
            // Doubled braces escape literal braces, so 3 decimal digits give the format "{0:n3}".
            var format = string.Format("{{0:n{0}}}", decimalDigits);
            // The cast throws if the value is null or not a boxed double. The text uses the
            // current thread culture, not the culture argument.
            return string.Format(format, (double)value * fromKmCoeff);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class SelectedDistanceUnitText : System.Windows.Markup.MarkupExtension
    {
        public override object ProvideValue(IServiceProvider serviceProvider) =>
            DistanceUnitSettings.GetText(ImageComposer.DistanceUnit, default(DistanceUnitSettings.DistanceUnitMode));
    }
}

/*
 * Markup extensions for XAML bindings that show distances in the selected unit. The two distance
 * extensions pass their settings to SelectedDistanceBindingEx, which builds a binding, and return
 * that binding's own ProvideValue result. PropBindingExtension only collects binding settings and
 * returns itself, so whatever receives the markup value reads its properties.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;

namespace FiberizerWeb.Shared.MarkupExt
{
    public class SelectedDistanceUnitExtension : MarkupExtension
    {
        public Binding ValueBinding { get; set; }
        public DistanceUnitSettings.DistanceUnitMode Mode { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return SelectedDistanceBindingEx.CreateValueBinding(ValueBinding, Mode).ProvideValue(serviceProvider);
        }
    }

    public class SelectedDistanceUnitTextExtension : MarkupExtension
    {
        public DistanceUnitSettings.DistanceUnitMode Mode { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return SelectedDistanceBindingEx.CreateTextBinding(Mode).ProvideValue(serviceProvider);
        }
    }

    public class PropBindingExtension : MarkupExtension
    {
        public enum TreatAsTypes { Number, String }

        public string Path { get; set; }
        public string StringFormat { get; set; }
        public string TargetNullValue { get; set; }
        public BindingMode Mode { get; set; }
        public TreatAsTypes TreatAs { get; set; }
        public bool IsNullable { get; set; }
        public bool ValidateOnParent { get; set; }
        public IValueConverter Converter { get; set; }
        public bool RespectSelectedDistance { get; set; }
        public DistanceUnitSettings.DistanceUnitMode RespectSelectedDistanceMode { get; set; }
        public double? Min { get; set; }
        public double? Max { get; set; }

        /// <summary>
        /// The binding mode is OneWay unless XAML sets another.
        /// </summary>
        public PropBindingExtension()
        {
            Mode = BindingMode.OneWay;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // RespectSelectedDistance and StringFormat cannot be combined. ProvideValue runs when
            // the XAML loads, so markup that sets both fails at load time.
            if (RespectSelectedDistance && StringFormat != null)
                throw new InvalidOperationException("no StringFormat allowed in this mode");
            return this;
        }
    }
}

// Stands in for Xceed.Wpf.Toolkit.TimePicker: a plain control with the Value property and the ValueChanged event
// (raised on every change of Value) that 007's Caliburn convention names; it draws nothing of its own.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit
{
    public class TimePicker : Control
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(DateTime?), typeof(TimePicker),
            new PropertyMetadata(null, (d, e) => ((TimePicker)d).ValueChanged?.Invoke(d, new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue))));

        public DateTime? Value
        {
            get { return (DateTime?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<object> ValueChanged;
    }
}

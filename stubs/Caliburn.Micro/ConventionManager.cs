// Stands in for Caliburn.Micro's ConventionManager and ElementConvention: the element conventions (Caliburn's defaults
// for the elements the views name, plus those the bootstrapper adds: the property a view-model property binds to, the
// property a message parameter reads, the event a view-model method runs on) and the validation hook applied to each
// binding made by convention (View.cs makes them).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;

namespace Caliburn.Micro
{
    public class ElementConvention
    {
        public Type ElementType { get; set; }

        public DependencyProperty BindableProperty { get; set; }

        public string ParameterProperty { get; set; }

        public string EventName { get; set; }
    }

    public static class ConventionManager
    {
        private static readonly Dictionary<Type, ElementConvention> ElementConventions = new Dictionary<Type, ElementConvention>();
        private static bool _hasDefaults;

        // Applied to a binding made by convention: the binding, the view model type and the bound property.
        public static Action<Binding, Type, PropertyInfo> ApplyValidation = (binding, viewModelType, property) => { };

        public static ElementConvention AddElementConvention<T>(DependencyProperty bindableProperty, string parameterProperty, string eventName)
        {
            return ElementConventions[typeof(T)] = new ElementConvention
            {
                ElementType = typeof(T),
                BindableProperty = bindableProperty,
                ParameterProperty = parameterProperty,
                EventName = eventName
            };
        }

        // The convention of the element type or of its nearest base type that has one (null when none has).
        internal static ElementConvention GetElementConvention(Type elementType)
        {
            if (!_hasDefaults)
                AddDefaultConventions();
            for (var type = elementType; type != null; type = type.BaseType)
                if (ElementConventions.TryGetValue(type, out var convention))
                    return convention;
            return null;
        }

        // Caliburn's defaults, under those the bootstrapper added; on first use, so that Configure runs where WPF doesn't (Mono).
        private static void AddDefaultConventions()
        {
            _hasDefaults = true;
            var configured = ElementConventions.Values.ToList();
            // The stub gives FrameworkElement no bound property, while Caliburn's default
            // convention binds its Visibility.
            AddElementConvention<FrameworkElement>(null, "DataContext", "Loaded");
            AddElementConvention<ContentControl>(ContentControl.ContentProperty, "DataContext", "Loaded");
            AddElementConvention<ButtonBase>(ContentControl.ContentProperty, "DataContext", "Click");
            AddElementConvention<ToggleButton>(ToggleButton.IsCheckedProperty, "IsChecked", "Click");
            AddElementConvention<ItemsControl>(ItemsControl.ItemsSourceProperty, "DataContext", "Loaded");
            AddElementConvention<Selector>(ItemsControl.ItemsSourceProperty, "SelectedItem", "SelectionChanged");
            AddElementConvention<MenuItem>(ItemsControl.ItemsSourceProperty, "DataContext", "Click");
            AddElementConvention<TextBox>(TextBox.TextProperty, "Text", "TextChanged");
            AddElementConvention<TextBlock>(TextBlock.TextProperty, "Text", "DataContextChanged");
            AddElementConvention<Hyperlink>(null, "DataContext", "Click");
            foreach (var convention in configured)
                ElementConventions[convention.ElementType] = convention;
        }
    }
}

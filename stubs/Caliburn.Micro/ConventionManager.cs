// Stands in for Caliburn.Micro's ConventionManager and ElementConvention: holds the element conventions and the
// validation hook the bootstrapper configures (the stand-in makes no bindings by convention, so nothing reads them).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Data;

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
    }
}

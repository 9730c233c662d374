/*
 * Builds WPF bindings in code from a PropBindingExtension. SetBinding either applies a plain value
 * binding or, when the distance unit is respected, wraps it in a MultiBinding. The second source
 * of that MultiBinding is the DistanceUnit property of settings taken from Caliburn's IoC, so the
 * converter runs again whenever the unit changes. CreateTextBinding binds to the unit alone and
 * converts it through DistanceUnitTextConverter.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using Caliburn.Micro;
using FiberizerWeb.Infrastructure;

namespace FiberizerWeb.Shared.MarkupExt
{
    /// <summary>
    /// Create mutibinding including distance unit setting.
    /// </summary>
    public static class SelectedDistanceBindingEx
    {
        /// <summary>
        /// A minimal service provider that answers only IProvideValueTarget requests, returning the
        /// stored target object and property; any other service type gets null.
        /// </summary>
        private struct Target : IServiceProvider, IProvideValueTarget
        {
            private readonly DependencyObject _targetObject;
            private readonly DependencyProperty _targetProperty;

            #region Constructors

            public Target(DependencyObject targetObject, DependencyProperty targetProperty)
            {
                _targetObject = targetObject;
                _targetProperty = targetProperty;
            }

            #endregion

            #region IServiceProvider Members

            public object GetService(Type serviceType)
            {
                return serviceType == typeof (IProvideValueTarget) ? this : null;
            }

            #endregion

            #region IProvideValueTarget Members

            object IProvideValueTarget.TargetObject
            {
                get { return _targetObject; }
            }

            object IProvideValueTarget.TargetProperty
            {
                get { return _targetProperty; }
            }

            #endregion
        }

        public static MultiBinding CreateValueBinding(Binding valueBinding, DistanceUnitSettings.DistanceUnitMode mode)
        {
            // The value binding comes first, so the converter gets the value at index 0 and the
            // unit at index 1; changing the order would swap them.
            return new MultiBinding()
            {
                Bindings = { valueBinding, CreateDistanceUnitBinding() },
                Converter = new DistanceUnitConverter(mode),
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
        }

        public static Binding CreateTextBinding(DistanceUnitSettings.DistanceUnitMode mode)
        {
            var binding = CreateDistanceUnitBinding();
            binding.Converter = new DistanceUnitTextConverter(mode);
            return binding;
        }

        private static Binding CreateDistanceUnitBinding()
        {
            // The settings are resolved on every call, so the container must already hold
            // LorvarelSettings whenever a binding is created.
            var lorvarelSettings = IoC.Get<LorvarelSettings>();
            return new Binding()
            {
                Source = lorvarelSettings,
                Path = new PropertyPath("DistanceUnit")
            };
        }

        public static void SetBinding(DependencyObject dObj, DependencyProperty dProp, PropBindingExtension bindSettings)
        {
            var targetObject = dObj;
            var targetProperty = dProp;
            var propPath = bindSettings.Path;
            var mode = bindSettings.Mode;
            var stringFormat = bindSettings.StringFormat;
            var respectSMD = bindSettings.RespectSelectedDistance;
            var targetNullValue = bindSettings.TargetNullValue;
            var valConverter = bindSettings.Converter;
            // With ValidatesOnExceptions set, an exception thrown while updating the source shows
            // as a validation error and does not propagate.
            var valueBinding = new Binding(propPath)
            {
                Mode = mode,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                ValidatesOnExceptions = true,
                StringFormat = stringFormat,
                TargetNullValue = targetNullValue,
                Converter = valConverter,
            };

            // Without the flag the distance unit is ignored, and the plain binding is set
            // directly.
            if (!respectSMD)
            {
                BindingOperations.SetBinding(targetObject, targetProperty, valueBinding);
                return;
            }
            var multiBinding = CreateValueBinding(valueBinding, bindSettings.RespectSelectedDistanceMode);
            BindingOperations.SetBinding(targetObject, targetProperty, multiBinding);
        }
    }
}

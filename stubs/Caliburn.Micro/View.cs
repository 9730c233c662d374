// Stands in for Caliburn.Micro's View and Message attached properties (xmlns http://www.caliburnproject.org) and its
// ViewModelBinder: View.Model shows a view model's view (located by name as the window manager does, bound to it) as a
// ContentControl's content; Message.Attach calls a view-model method on an element's event ("Method",
// "Method($dataContext)", "[Event Name] = [Action Method(...)]", several separated by ';'), on the nearest DataContext
// up the tree that has it; a bound view's named elements are bound by convention (ConventionManager): a method of that
// name runs on the element's event (IsEnabled follows a Can<Method> property), else a property of that name (A_B: A.B)
// is bound to the element's convention property.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Expression = System.Linq.Expressions.Expression;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Media3D;

[assembly: System.Windows.Markup.XmlnsDefinition("http://www.caliburnproject.org", "Caliburn.Micro")]

namespace Caliburn.Micro
{
    public static class View
    {
        public static readonly DependencyProperty ModelProperty = DependencyProperty.RegisterAttached(
            "Model", typeof(object), typeof(View), new PropertyMetadata(null, (d, e) => ViewBinder.OnModelChanged(d, e.NewValue)));

        public static object GetModel(DependencyObject d) => d.GetValue(ModelProperty);

        public static void SetModel(DependencyObject d, object value) => d.SetValue(ModelProperty, value);
    }

    public static class Message
    {
        public static readonly DependencyProperty AttachProperty = DependencyProperty.RegisterAttached(
            "Attach", typeof(string), typeof(Message), new PropertyMetadata(null, (d, e) => ViewBinder.OnAttachChanged(d, (string)e.NewValue)));

        public static string GetAttach(DependencyObject d) => (string)d.GetValue(AttachProperty);

        public static void SetAttach(DependencyObject d, string value) => d.SetValue(AttachProperty, value);
    }

    // The binding work of the attached properties and of the window manager.
    internal static class ViewBinder
    {
        private static readonly Regex MessagePattern = new Regex(
            @"^\s*(?:\[\s*Event\s+(?<event>\w+)\s*\]\s*=\s*\[\s*Action\s+(?<method>\w+)\s*(?:\((?<params>[^)]*)\))?\s*\]|(?<method>\w+)\s*(?:\((?<params>[^)]*)\))?)\s*$");

        private static readonly string[] SpecialValues = { "$datacontext", "$source", "$eventargs" };

        internal static void OnModelChanged(DependencyObject target, object model)
        {
            // A host that is not a ContentControl is left as it is in this stub. Caliburn.Micro
            // instead sets the content property named by the element's ContentProperty attribute.
            if (!(target is ContentControl host))
                return;
            var view = model as UIElement;
            if (view == null && model != null)
            {
                var located = WindowManager.LocateView(model);
                located.DataContext = model;
                Bind(located, model);
                (model as Screen)?.AttachView(located, null);
                view = located;
            }
            host.Content = view;
        }

        internal static void OnAttachChanged(DependencyObject element, string text)
        {
            foreach (var message in (text ?? string.Empty).Split(';').Where(x => !string.IsNullOrWhiteSpace(x)))
            {
                var match = MessagePattern.Match(message);
                if (!match.Success)
                    throw new FormatException("Cannot parse the message '" + message + "'.");
                var eventName = match.Groups["event"].Success ? match.Groups["event"].Value : ConventionManager.GetElementConvention(element.GetType())?.EventName;
                var parameters = match.Groups["params"].Value.Split(',').Select(x => x.Trim()).Where(x => x.Length > 0).ToArray();
                new ActionMessage(element, match.Groups["method"].Value, parameters, null).Attach(eventName);
            }
        }

        // Binds the view's named elements (not those inside a nested view with a model of its own) to the view
        // model: a method of that name to the element's event, otherwise a property of that name to its property.
        internal static void Bind(FrameworkElement view, object viewModel)
        {
            var elements = new List<FrameworkElement>();
            CollectNamedElements(view, view, elements);
            foreach (var element in elements)
            {
                var method = viewModel.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)
                    .Where(x => x.Name == element.Name).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
                if (method == null)
                    BindProperty(element, viewModel.GetType());
                else if (Message.GetAttach(element) == null)
                {
                    var parameters = method.GetParameters()
                        .Select(x => SpecialValues.Contains("$" + x.Name.ToLowerInvariant()) ? "$" + x.Name : x.Name).ToArray();
                    new ActionMessage(element, method.Name, parameters, viewModel).Attach(ConventionManager.GetElementConvention(element.GetType()).EventName);
                }
            }
        }

        private static void CollectNamedElements(FrameworkElement view, DependencyObject current, List<FrameworkElement> found)
        {
            if (current != view && current is FrameworkElement element)
            {
                if (!string.IsNullOrEmpty(element.Name))
                    found.Add(element);
                if (element.ReadLocalValue(View.ModelProperty) != DependencyProperty.UnsetValue
                    || element is UserControl && element.ReadLocalValue(FrameworkElement.DataContextProperty) != DependencyProperty.UnsetValue)
                    return;
            }
            foreach (var child in LogicalTreeHelper.GetChildren(current).OfType<DependencyObject>())
                CollectNamedElements(view, child, found);
        }

        private static void BindProperty(FrameworkElement element, Type viewModelType)
        {
            var convention = ConventionManager.GetElementConvention(element.GetType());
            if (convention?.BindableProperty == null)
                return;
            var owner = viewModelType;
            PropertyInfo property = null;
            var path = new List<string>();
            foreach (var part in element.Name.Split(new[] { '_' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (property != null)
                    owner = property.PropertyType;
                property = FindProperty(owner, part);
                if (property == null)
                    return;
                path.Add(property.Name);
            }
            if (property == null)
                return;

            // A ContentControl shows a view model's view (View.Model); text, numbers and content given in the view stay plain.
            var targetProperty = convention.BindableProperty;
            if (convention.ElementType == typeof(ContentControl))
            {
                var contentControl = (ContentControl)element;
                if (contentControl.Content is DependencyObject)
                    return;
                // In Caliburn.Micro a ContentControl with no ContentTemplate always gets
                // View.Model. This stub binds a string or value-type property to the plain content
                // instead.
                if (contentControl.ContentTemplate == null && property.PropertyType != typeof(string) && !property.PropertyType.IsValueType)
                    targetProperty = View.ModelProperty;
            }
            if (BindingOperations.IsDataBound(element, convention.BindableProperty) || BindingOperations.IsDataBound(element, targetProperty))
                return;

            var binding = new Binding(string.Join(".", path)) { Mode = property.GetSetMethod() != null ? BindingMode.TwoWay : BindingMode.OneWay };
            if (element is TextBox)
                binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            ConventionManager.ApplyValidation(binding, owner, property);
            element.SetBinding(targetProperty, binding);

            if (!(element is Selector) || BindingOperations.IsDataBound(element, Selector.SelectedItemProperty))
                return;
            var singular = property.Name.EndsWith("ies") ? property.Name.Substring(0, property.Name.Length - 3) + "y" : property.Name.TrimEnd('s');
            var selection = new[] { "Active", "Selected", "Current" }.Select(x => FindProperty(owner, x + singular)).FirstOrDefault(x => x != null);
            if (selection == null)
                return;
            path[path.Count - 1] = selection.Name;
            element.SetBinding(Selector.SelectedItemProperty,
                new Binding(string.Join(".", path)) { Mode = selection.GetSetMethod() != null ? BindingMode.TwoWay : BindingMode.OneWay });
        }

        private static PropertyInfo FindProperty(Type type, string name)
        {
            return type.GetProperties().FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        // A view-model method called on an element's event: on the given target (a convention's view model) or on the
        // nearest DataContext up the element's tree that has the method; the element is disabled while Can<Method> is false.
        private sealed class ActionMessage
        {
            private readonly DependencyObject _element;
            private readonly string _methodName;
            private readonly string[] _parameters;
            private readonly object _target;

            public ActionMessage(DependencyObject element, string methodName, string[] parameters, object target)
            {
                _element = element;
                _methodName = methodName;
                _parameters = parameters;
                _target = target;
            }

            public void Attach(string eventName)
            {
                var eventInfo = eventName == null ? null : _element.GetType().GetEvent(eventName);
                if (eventInfo == null)
                    throw new InvalidOperationException("No event '" + eventName + "' on " + _element.GetType() + " for the message " + _methodName + ".");
                var arguments = eventInfo.EventHandlerType.GetMethod("Invoke").GetParameters().Select(x => Expression.Parameter(x.ParameterType)).ToArray();
                var call = Expression.Call(Expression.Constant(this), typeof(ActionMessage).GetMethod(nameof(Invoke)), Expression.Convert(arguments[1], typeof(object)));
                eventInfo.AddEventHandler(_element, Expression.Lambda(eventInfo.EventHandlerType, call, arguments).Compile());

                if (_target != null)
                    UpdateGuard();
                else if (_element is FrameworkElement element)
                {
                    element.Loaded += (sender, e) => UpdateGuard();
                    element.DataContextChanged += (sender, e) => UpdateGuard();
                }
                else if (_element is FrameworkContentElement contentElement)
                {
                    contentElement.Loaded += (sender, e) => UpdateGuard();
                    contentElement.DataContextChanged += (sender, e) => UpdateGuard();
                }
            }

            public void Invoke(object eventArgs)
            {
                var target = FindTarget() ?? throw new InvalidOperationException("No target found for method " + _methodName + ".");
                var method = FindMethod(target.GetType());
                var arguments = method.GetParameters().Select((x, i) => Coerce(Evaluate(_parameters[i], eventArgs), x.ParameterType)).ToArray();
                try
                {
                    // A returned IResult or IEnumerable<IResult> is not executed in this stub,
                    // unlike Caliburn.Micro, which runs it as a coroutine.
                    method.Invoke(target, arguments); // an async method's task is left running
                }
                catch (TargetInvocationException e)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }

            // IsEnabled bound to the target's Can<Method> property (an IsEnabled binding of the view's own stays).
            private void UpdateGuard()
            {
                // Only a Can<Method> property guards the element in this stub. Caliburn.Micro also
                // accepts a Can<Method> method that takes the action's parameters.
                var guardName = "Can" + _methodName;
                var current = BindingOperations.GetBinding(_element, UIElement.IsEnabledProperty);
                if (current != null && (current.Source == null || current.Path?.Path != guardName))
                    return;
                var target = FindTarget();
                if (target == null || FindProperty(target.GetType(), guardName) == null)
                    BindingOperations.ClearBinding(_element, UIElement.IsEnabledProperty);
                else if (current?.Source != target)
                    BindingOperations.SetBinding(_element, UIElement.IsEnabledProperty, new Binding(guardName) { Source = target, Mode = BindingMode.OneWay });
            }

            private object FindTarget()
            {
                if (_target != null)
                    return _target;
                for (var node = _element; node != null; node = Parent(node))
                {
                    var context = node.GetValue(FrameworkElement.DataContextProperty);
                    if (context != null && FindMethod(context.GetType()) != null)
                        return context;
                }
                return null;
            }

            private static DependencyObject Parent(DependencyObject node)
            {
                if (node is ContextMenu menu)
                    return menu.PlacementTarget;
                return LogicalTreeHelper.GetParent(node) ?? (node is Visual || node is Visual3D ? VisualTreeHelper.GetParent(node) : null);
            }

            private MethodInfo FindMethod(Type type)
            {
                return type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static).FirstOrDefault(x => x.Name == _methodName && x.GetParameters().Length == _parameters.Length);
            }

            // $dataContext, $source, $eventArgs; 'text'; an element's name (its convention's parameter property) or
            // name.Property; anything else is a literal.
            private object Evaluate(string parameter, object eventArgs)
            {
                // Only these three special values are known to this stub. Caliburn.Micro also
                // takes $executionContext and $view, which here fall through to the element-name
                // lookup and come back as the literal text.
                switch (parameter.ToLowerInvariant())
                {
                    case "$datacontext":
                        return _element.GetValue(FrameworkElement.DataContextProperty);
                    case "$source":
                        return _element;
                    case "$eventargs":
                        return eventArgs;
                }
                if (parameter.Length > 1 && parameter[0] == '\'' && parameter[parameter.Length - 1] == '\'')
                    return parameter.Substring(1, parameter.Length - 2);
                var dot = parameter.IndexOf('.');
                var name = dot < 0 ? parameter : parameter.Substring(0, dot);
                var scope = _element as FrameworkElement;
                var element = name.Length == 0 ? null : (scope?.FindName(name) ?? scope?.FindName(char.ToUpperInvariant(name[0]) + name.Substring(1))) as DependencyObject;
                if (element == null)
                    return parameter;
                var propertyName = dot < 0 ? ConventionManager.GetElementConvention(element.GetType())?.ParameterProperty ?? "DataContext" : parameter.Substring(dot + 1);
                return element.GetType().GetProperty(propertyName)?.GetValue(element, null);
            }

            private static object Coerce(object value, Type type)
            {
                var defaultValue = type.IsValueType ? Activator.CreateInstance(type) : null;
                if (value == null)
                    return defaultValue;
                if (type.IsInstanceOfType(value))
                    return value;
                try
                {
                    var converter = TypeDescriptor.GetConverter(type);
                    return converter.CanConvertFrom(value.GetType()) ? converter.ConvertFrom(value) : Convert.ChangeType(value, type);
                }
                catch (Exception)
                {
                    return defaultValue;
                }
            }
        }
    }
}

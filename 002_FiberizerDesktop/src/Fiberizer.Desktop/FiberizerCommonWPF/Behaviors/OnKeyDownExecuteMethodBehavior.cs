/*
 * When the chosen key reaches the element's KeyDown, runs a parameterless public method that
 * reflection finds by name on the element's data context.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace Fiberizer.Common
{
    /// <summary>
    /// Calls the data context's method named <see cref="ExecuteMethod"/> when <see cref="Key"/> is pressed
    /// </summary>
    public class OnKeyDownExecuteMethodBehavior : Behavior<FrameworkElement>
    {
        public Key Key { get; set; }

        public string ExecuteMethod { get; set; }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.KeyDown += OnKeyDown;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.KeyDown -= OnKeyDown;
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key)
                return;
            var dataContext = AssociatedObject.DataContext;
            // The method is looked up again on every matching press. A null data context does
            // nothing, and a missing method is skipped silently. The event is not marked handled.
            var methodInfo = dataContext?.GetType().GetMethod(ExecuteMethod);
            methodInfo?.Invoke(dataContext, null);
        }
    }
}

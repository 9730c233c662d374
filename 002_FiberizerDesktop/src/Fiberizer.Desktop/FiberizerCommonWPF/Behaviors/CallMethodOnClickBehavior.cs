/*
 * On each click of the attached Hyperlink, finds by reflection the public parameterless method
 * named by CallMethod on the hyperlink's DataContext and invokes it; if no such method exists, the
 * click does nothing. The handler is added on attach and removed on detach.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Interactivity;

namespace Fiberizer.Common.Behaviors
{
    public class CallMethodOnClickBehavior: Behavior<Hyperlink>
    {
        public string CallMethod { get; set; }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.Click += OnClick;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.Click -= OnClick;
        }

        private void OnClick(object sender, RoutedEventArgs e)
        {
            var dataContext = AssociatedObject.DataContext;
            var methodInfo = dataContext.GetType().GetMethod(CallMethod);
            methodInfo?.Invoke(dataContext, null);
        }
    }
}

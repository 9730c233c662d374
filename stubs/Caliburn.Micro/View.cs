// Stands in for Caliburn.Micro's View and Message attached properties (xmlns http://www.caliburnproject.org):
// View.Model shows a view model's view (located by name, bound by convention) as an element's content;
// Message.Attach calls a view-model method on an element's event ("Method", "Method($dataContext)",
// "[Event Name] = [Action Method(...)]").
using System.Windows;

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

    // The binding work of the attached properties (issue 15 fills it in).
    internal static class ViewBinder
    {
        internal static void OnModelChanged(DependencyObject target, object model)
        {
        }

        internal static void OnAttachChanged(DependencyObject element, string text)
        {
        }
    }
}

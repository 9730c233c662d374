// Stands in for Caliburn.Micro's IWindowManager and WindowManager (with ViewLocator's naming rule): finds the view of
// a view model by name (…ViewModels.XViewModel[2] -> …Views.XView[2], or XView beside it, or where a namespace
// mapping puts it; View.Model uses the same rule), binds it to the view model by convention (View.cs), puts it into a
// window and shows it.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Caliburn.Micro
{
    public interface IWindowManager
    {
        Task<bool?> ShowDialogAsync(object rootModel, object context = null, IDictionary<string, object> settings = null);
    }

    public class WindowManager : IWindowManager
    {
        // Shows the dialog modally; the task completes when it has closed.
        public Task<bool?> ShowDialogAsync(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            return Task.FromResult(CreateWindow(rootModel, true, context, settings).ShowDialog());
        }

        // The view's window (a Window view is used as is, any other view is put into a new Window) bound to the
        // view model, with the settings applied by property name; a Screen is activated with the view, closes
        // the window when it deactivates itself with close = true and is closed when the window closes.
        internal static Window CreateWindow(object rootModel, bool isDialog, object context, IDictionary<string, object> settings)
        {
            var view = LocateView(rootModel);
            var window = view as Window ?? new Window { Content = view, SizeToContent = SizeToContent.WidthAndHeight };
            view.DataContext = rootModel;
            ViewBinder.Bind(view, rootModel);
            window.DataContext = rootModel;
            if (rootModel is Screen && BindingOperations.GetBindingBase(window, Window.TitleProperty) == null)
                window.SetBinding(Window.TitleProperty, new Binding(nameof(Screen.DisplayName)) { Mode = BindingMode.TwoWay });

            var owner = isDialog ? InferOwner(window) : null;
            if (owner != null)
            {
                window.Owner = owner;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            if (settings != null)
                foreach (var setting in settings)
                    window.GetType().GetProperty(setting.Key)?.SetValue(window, setting.Value, null);

            if (rootModel is Screen screen)
            {
                var closed = false;
                screen.Deactivated += close =>
                {
                    if (close && !closed)
                        window.Close();
                };
                window.Closed += (sender, e) =>
                {
                    closed = true;
                    ((IDeactivate)screen).Deactivate(true);
                };
                screen.AttachViewAndActivate(view, context);
            }
            return window;
        }

        private static Window InferOwner(Window window)
        {
            var application = Application.Current;
            if (application == null)
                return null;
            var owner = application.Windows.OfType<Window>().FirstOrDefault(x => x.IsActive)
                        ?? (application.MainWindow != null && application.MainWindow.IsVisible ? application.MainWindow : null);
            return owner == window ? null : owner;
        }

        internal static FrameworkElement LocateView(object model)
        {
            // …XViewModel -> …XView; a numbered one (…XViewModel2) -> …XView2.
            var match = Regex.Match(model.GetType().FullName, @"^(.*View)Model(\d*)$");
            if (match.Success)
            {
                var name = match.Groups[1].Value + match.Groups[2].Value;
                var names = new[] { name.Replace(".ViewModels.", ".Views."), name }.Concat(ViewLocator.MappedNames(name));
                var assemblies = new[] { model.GetType().Assembly }.Concat(AssemblySource.Instance).Distinct();
                var viewType = names.SelectMany(x => assemblies.Select(a => a.GetType(x))).FirstOrDefault(x => x != null);
                if (viewType != null)
                    return (FrameworkElement)System.Activator.CreateInstance(viewType);
            }
            return new TextBlock { Text = "Cannot find view for " + model.GetType() + "." };
        }
    }

    // The assemblies searched for views: the bootstrapper's SelectAssemblies.
    internal static class AssemblySource
    {
        public static readonly List<Assembly> Instance = new List<Assembly>();
    }

    // Caliburn's ViewLocator: the namespace mappings that the bootstrapper adds (a view model's namespace -> where its
    // view stands), tried after the naming rule's own places.
    public static class ViewLocator
    {
        private static readonly List<KeyValuePair<string, string>> NamespaceMappings = new List<KeyValuePair<string, string>>();

        public static void AddNamespaceMapping(string nsSource, string nsTarget)
        {
            NamespaceMappings.Add(new KeyValuePair<string, string>(nsSource + ".", nsTarget + "."));
        }

        internal static IEnumerable<string> MappedNames(string viewName)
        {
            return NamespaceMappings.Where(x => viewName.StartsWith(x.Key)).Select(x => x.Value + viewName.Substring(x.Key.Length));
        }
    }
}

// Stands in for Caliburn.Micro's Execute: design-mode check and UI-thread marshalling through the
// Application's Dispatcher; without WPF (Mono) or without an Application, actions run inline.
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;

namespace Caliburn.Micro
{
    public static class Execute
    {
        // WPF's Application with its Current (the tests' empty shells of WPF types under Mono don't count).
        private static readonly bool HasWpf = Type.GetType(
            "System.Windows.Application, PresentationFramework, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35")?.GetProperty("Current") != null;

        public static bool InDesignMode => HasWpf && Wpf.InDesignMode();

        internal static void OnUIThread(Action action)
        {
            if (HasWpf)
                Wpf.OnUIThread(action);
            else
                action();
        }

        internal static void BeginOnUIThread(Action action)
        {
            if (HasWpf)
                Wpf.BeginOnUIThread(action);
            else
                action();
        }

        internal static Task OnUIThreadAsync(Func<Task> action)
        {
            return HasWpf ? Wpf.OnUIThreadAsync(action) : action();
        }

        // Touches WPF types only when PresentationFramework is there.
        private static class Wpf
        {
            public static bool InDesignMode() => DesignerProperties.GetIsInDesignMode(new DependencyObject());

            public static void OnUIThread(Action action)
            {
                var dispatcher = Application.Current?.Dispatcher;
                if (dispatcher == null || dispatcher.CheckAccess())
                    action();
                else
                    dispatcher.Invoke(action);
            }

            public static void BeginOnUIThread(Action action)
            {
                var dispatcher = Application.Current?.Dispatcher;
                // With no Application this stub runs the action at once, before returning, while
                // Caliburn always queues it through the dispatcher's BeginInvoke.
                if (dispatcher == null)
                    action();
                else
                    dispatcher.BeginInvoke(action);
            }

            public static Task OnUIThreadAsync(Func<Task> action)
            {
                var dispatcher = Application.Current?.Dispatcher;
                if (dispatcher == null || dispatcher.CheckAccess())
                    return action();
                return dispatcher.InvokeAsync(action).Task.Unwrap();
            }
        }
    }
}

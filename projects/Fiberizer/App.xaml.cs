using System;
using System.Collections.Specialized;
using System.Windows;

namespace FiberizerWeb
{
    public partial class App : Application
    {
        // The start parameters "name=value" of the command line (SelectedCollectionId, SelectedFileId); null when absent.
        public static StringDictionary InitParams { get; } = new StringDictionary();

        protected override void OnStartup(StartupEventArgs e)
        {
            foreach (var arg in e.Args)
            {
                var separator = arg.IndexOf('=');
                if (separator > 0)
                    InitParams[arg.Substring(0, separator).TrimStart('/', '-')] = arg.Substring(separator + 1);
            }
            base.OnStartup(e);
        }
    }

    public static class ApplicationExtensions
    {
        // Runs the action on the application's UI thread, later.
        public static void DispatcherBeginInvoke(this Application application, Action action)
        {
            application.Dispatcher.BeginInvoke(action);
        }
    }
}

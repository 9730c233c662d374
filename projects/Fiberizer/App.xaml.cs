using System;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using Caliburn.Micro;
using FiberizerWeb.Infrastructure;
using FiberizerWeb.Infrastructure.CommandLine;

namespace FiberizerWeb
{
    public partial class App : Application
    {
        // One program per user: a second start hands its files to the first one (IpcClient -> IpcServer) and ends.
        private static Mutex _singleInstance;

        // The start parameters "name=value" of the command line (SelectedCollectionId, SelectedFileId); null when absent.
        public static StringDictionary InitParams { get; } = new StringDictionary();

        // The bootstrapper (App.xaml's resources) has configured the container by now; base.OnStartup raises Startup,
        // on which it shows the shell, whose Init waits for StartPreparations (the database checked, EF warmed up).
        protected override void OnStartup(StartupEventArgs e)
        {
            var files = e.Args.Where(File.Exists).ToList();
            _singleInstance = new Mutex(true, "Brasazo.FiberizerWeb.Wpf", out var first);
            if (!first)
            {
                IoC.Get<IpcClient>().SendFiles(files.ToArray());
                Shutdown();
                return;
            }

            foreach (var arg in e.Args)
            {
                var separator = arg.IndexOf('=');
                if (separator > 0)
                    InitParams[arg.Substring(0, separator).TrimStart('/', '-')] = arg.Substring(separator + 1);
            }

            // The language chosen in the settings (applied on the next start).
            Thread.CurrentThread.CurrentUICulture = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo(IoC.Get<LorvarelSettings>().Locale);

            StartPreparations.Run();
            base.OnStartup(e);

            IoC.Get<IpcServer>().StartOnBackgroundThread();
            // The uploader's disk watcher reads DataDirectory once, which StartPreparations writes on a first run.
            if (files.Count > 0)
                StartPreparations.Task.ContinueWith(_ => this.DispatcherBeginInvoke(() => IoC.Get<CommandLineFilesUploader>().UploadNewFiles(files)));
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

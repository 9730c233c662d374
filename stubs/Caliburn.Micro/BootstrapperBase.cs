// Stands in for Caliburn.Micro's BootstrapperBase: Initialize wires IoC to the overridable service location,
// remembers the assemblies for views and runs OnStartup on Application.Startup; DisplayRootViewFor shows the
// main window.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;

namespace Caliburn.Micro
{
    public class BootstrapperBase
    {
        private readonly bool _useApplication;
        private bool _isInitialized;

        protected BootstrapperBase(bool useApplication = true)
        {
            _useApplication = useApplication;
        }

        public void Initialize()
        {
            if (_isInitialized)
                return;
            _isInitialized = true;
            if (_useApplication)
                HookStartup();
            foreach (var assembly in SelectAssemblies())
                if (!AssemblySource.Instance.Contains(assembly))
                    AssemblySource.Instance.Add(assembly);
            Configure();
            IoC.GetInstance = GetInstance;
            IoC.GetAllInstances = GetAllInstances;
            IoC.BuildUp = BuildUp;
        }

        // Apart, so that a bootstrapper without the Application (useApplication false) runs where WPF doesn't (Mono).
        private void HookStartup()
        {
            Application.Current.Startup += OnStartup;
        }

        protected virtual void Configure()
        {
        }

        protected virtual IEnumerable<Assembly> SelectAssemblies()
        {
            return new[] { GetType().Assembly };
        }

        protected virtual object GetInstance(Type service, string key)
        {
            return Activator.CreateInstance(service);
        }

        protected virtual IEnumerable<object> GetAllInstances(Type service)
        {
            return new[] { Activator.CreateInstance(service) };
        }

        protected virtual void BuildUp(object instance)
        {
        }

        protected virtual void OnStartup(object sender, StartupEventArgs e)
        {
        }

        // Gets the view model from IoC and shows its view as the application's main window.
        protected void DisplayRootViewFor<TViewModel>()
        {
            // This stub creates the window through WindowManager directly, while Caliburn gets the
            // IWindowManager from IoC to show the root view.
            var window = WindowManager.CreateWindow(IoC.GetInstance(typeof(TViewModel), null), false, null, null);
            if (Application.Current != null)
                Application.Current.MainWindow = window;
            window.Show();
        }
    }
}

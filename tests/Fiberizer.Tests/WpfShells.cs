using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace System.Runtime.CompilerServices
{
    // Not in .NET Framework 4.8; the compiler needs only the name.
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace Fiberizer.Tests
{
    // Mono has no WPF: the shells in wpf/ (stubs/PresentationCore, stubs/PresentationFramework) answer for it from the start
    // of the run. Mono remembers a reference it failed to load once, and SQLite's SQLiteFunction reads every type of
    // Fiberizer.dll (WPF controls among them) when the first connection opens, whichever test comes first.
    internal static class WpfShells
    {
        /// <summary>
        /// Runs when the module loads, before any test, so no WPF reference fails and gets
        /// remembered first.
        /// </summary>
        [ModuleInitializer]
        internal static void Register()
        {
            AppDomain.CurrentDomain.AssemblyResolve += (_, e) =>
            {
                // AssemblyName drops version, culture and key from the requested name, leaving
                // just the file name.
                var shell = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "wpf", new AssemblyName(e.Name).Name + ".dll");
                // Returning null lets a load with no shell fail as usual.
                return File.Exists(shell) ? Assembly.LoadFrom(shell) : null;
            };
        }
    }
}

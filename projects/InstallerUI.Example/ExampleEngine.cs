// Example engine: a plain stand-in for WiX Burn, the Windows host program that runs a bundle's managed bootstrapper
// application (here InstallerUI). It does the engine's part and no more. Like Burn's mbahost it makes a domain whose
// configuration is BootstrapperCore.config and has BootstrapperCore's BootstrapperApplicationFactory make the
// application (the one named by that config and by the assembly's BootstrapperApplication attribute), then starts it
// (IBootstrapperApplication.OnStartup, which runs CustomBootstrapperApplication.Run) and answers its calls on
// IBootstrapperEngine: Detect, Plan and Apply raise the detect, plan and apply events with the package states it was
// given, on the engine's own thread, as Burn does; Quit ends it with the exit code. Nothing is installed: a package
// planned Present becomes Present, one planned Absent becomes Absent. Mono has no WPF: in its place the engine gives
// the application the shells in wpf/ (stubs/PresentationFramework, stubs/PresentationCore), so that MEF can load all
// of InstallerUI.dll; the WPF path itself (Full, Passive) runs on Windows only.
//
//   mono InstallerUI.Example.exe [None|Passive|Full] [Install|Uninstall|Modify|Repair] [PackageId=Present|Absent ...]
//
// The bundle is the one in BootstrapperApplicationData.xml beside it; a plan file in %TEMP%
// (BrasaTor.InstallationPlan.txt) drives the silent installation.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace InstallerUI.Example
{
    public class ExampleEngine : MarshalByRefObject, IBootstrapperEngine
    {
        private const int E_NOTFOUND = unchecked((int)0x80070490);
        private const int E_MOREDATA = unchecked((int)0x800700EA);

        private readonly BlockingCollection<Action> _messages = new BlockingCollection<Action>();
        private readonly Dictionary<string, string> _variables = new Dictionary<string, string>
        {
            { "WixBundleVersion", "2.0.0.0" },
            { "WixBundleOriginalSource", "setup.exe" },
            { "WixBundleLog", "setup.log" },
        };
        private readonly Dictionary<string, RequestState> _requested = new Dictionary<string, RequestState>();
        private IBootstrapperApplication _application;
        private int _exitCode;

        public Dictionary<string, PackageState> Packages { get; private set; }

        public static int Main(string[] args)
        {
            var display = args.Length > 0 ? (Display)Enum.Parse(typeof(Display), args[0], true) : Display.None;
            var action = args.Length > 1 ? (LaunchAction)Enum.Parse(typeof(LaunchAction), args[1], true) : LaunchAction.Install;
            var packages = args.Skip(2).Select(a => a.Split('=')).ToDictionary(a => a[0], a => (PackageState)Enum.Parse(typeof(PackageState), a[1], true));
            var exitCode = Run(AppDomain.CurrentDomain.BaseDirectory, display, action, packages);
            Console.WriteLine($"Exit code {exitCode}; packages: {string.Join(", ", packages.Select(kv => $"{kv.Key}={kv.Value}"))}");
            return exitCode;
        }

        // Runs the bootstrapper application found in folder; packages holds the states before and after.
        public static int Run(string folder, Display display, LaunchAction action, Dictionary<string, PackageState> packages)
        {
            var domain = AppDomain.CreateDomain("BootstrapperApplication", null,
                new AppDomainSetup { ApplicationBase = folder, ConfigurationFile = Path.Combine(folder, "BootstrapperCore.config") });
            try
            {
                var engine = (ExampleEngine)domain.CreateInstanceAndUnwrap(typeof(ExampleEngine).Assembly.FullName, typeof(ExampleEngine).FullName);
                var exitCode = engine.Start(display, action, packages);
                foreach (var kv in engine.Packages)
                    packages[kv.Key] = kv.Value;
                return exitCode;
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        public int Start(Display display, LaunchAction action, Dictionary<string, PackageState> packages)
        {
            Packages = packages;
            AppDomain.CurrentDomain.AssemblyResolve += (_, e) =>
            {
                var shell = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "wpf", new AssemblyName(e.Name).Name + ".dll");
                return File.Exists(shell) ? Assembly.LoadFrom(shell) : null;
            };
            // Burn hands its BOOTSTRAPPER_COMMAND over as a native struct: action and display lead it.
            var size = Marshal.SizeOf(typeof(Command));
            var native = Marshal.AllocHGlobal(size);
            Marshal.Copy(new byte[size], 0, native, size);
            Marshal.WriteInt32(native, 0, (int)action);
            Marshal.WriteInt32(native, 4, (int)display);
            var command = (Command)Marshal.PtrToStructure(native, typeof(Command));
            Marshal.FreeHGlobal(native);

            _application = new BootstrapperApplicationFactory().Create(this, ref command);
            _application.OnStartup();
            foreach (var message in _messages.GetConsumingEnumerable())
                message();
            _application.OnShutdown();
            return _exitCode;
        }

        public void Detect(IntPtr hwndParent)
        {
            _messages.Add(() =>
            {
                _application.OnDetectBegin(Packages.Values.Contains(PackageState.Present), Packages.Count);
                foreach (var kv in Packages)
                {
                    _application.OnDetectPackageBegin(kv.Key);
                    _application.OnDetectPackageComplete(kv.Key, 0, kv.Value);
                }
                _application.OnDetectComplete(0);
            });
        }

        public void Plan(LaunchAction action)
        {
            _messages.Add(() =>
            {
                _application.OnPlanBegin(Packages.Count);
                foreach (var id in Packages.Keys)
                {
                    var state = action == LaunchAction.Uninstall ? RequestState.Absent : RequestState.Present;
                    _application.OnPlanPackageBegin(id, ref state);
                    _requested[id] = state;
                }
                _application.OnPlanComplete(0);
            });
        }

        public void Apply(IntPtr hwndParent)
        {
            _messages.Add(() =>
            {
                _application.OnApplyBegin();
                foreach (var kv in _requested.Where(kv => kv.Value != RequestState.None))
                {
                    _application.OnExecutePackageBegin(kv.Key, true);
                    Packages[kv.Key] = kv.Value == RequestState.Present || kv.Value == RequestState.Repair ? PackageState.Present : PackageState.Absent;
                    _application.OnExecutePackageComplete(kv.Key, 0, ApplyRestart.None, 0);
                }
                _application.OnApplyComplete(0, ApplyRestart.None);
            });
        }

        public void Quit(int dwExitCode)
        {
            _messages.Add(() =>
            {
                _exitCode = dwExitCode;
                _messages.CompleteAdding();
            });
        }

        public void Log(LogLevel level, string wzMessage) => Console.WriteLine($"[{level}] {wzMessage}");

        public void CloseSplashScreen()
        {
        }

        public void EvaluateCondition(string wzCondition, out bool pf) => pf = wzCondition == "VersionNT64" && Environment.Is64BitOperatingSystem;

        public int GetVariableString(string wzVariable, IntPtr wzValue, ref int pcchValue)
        {
            if (!_variables.TryGetValue(wzVariable, out var value))
                return E_NOTFOUND;
            if (pcchValue <= value.Length)
            {
                pcchValue = value.Length + 1;
                return E_MOREDATA;
            }
            var chars = (value + "\0").ToCharArray();
            Marshal.Copy(chars, 0, wzValue, chars.Length);
            pcchValue = value.Length;
            return 0;
        }

        public void SetVariableString(string wzVariable, IntPtr wzValue) => _variables[wzVariable] = Marshal.PtrToStringUni(wzValue);

        public void SetLocalSource(string wzPackageOrContainerId, string wzPayloadId, string wzPath)
        {
        }

        // The rest of Burn's engine interface: the bootstrapper application does not call it.
        public void GetPackageCount(out int pcPackages) => throw new NotSupportedException();
        public int GetVariableNumeric(string wzVariable, out long pllValue) => throw new NotSupportedException();
        public int GetVariableVersion(string wzVariable, out long pqwValue) => throw new NotSupportedException();
        public int FormatString(string wzIn, StringBuilder wzOut, ref int pcchOut) => throw new NotSupportedException();
        public int EscapeString(string wzIn, StringBuilder wzOut, ref int pcchOut) => throw new NotSupportedException();
        public void SendEmbeddedError(int dwErrorCode, string wzMessage, int dwUIHint, out int pnResult) => throw new NotSupportedException();
        public void SendEmbeddedProgress(int dwProgressPercentage, int dwOverallProgressPercentage, out int pnResult) => throw new NotSupportedException();
        public void SetUpdate(string wzLocalSource, string wzDownloadSource, long qwValue, UpdateHashType hashType, byte[] rgbHash, int cbHash) => throw new NotSupportedException();
        public void SetDownloadSource(string wzPackageOrContainerId, string wzPayloadId, string wzUrl, string wzUser, string wzPassword) => throw new NotSupportedException();
        public void SetVariableNumeric(string wzVariable, long llValue) => throw new NotSupportedException();
        public void SetVariableVersion(string wzVariable, long qwValue) => throw new NotSupportedException();
        public int Elevate(IntPtr hwndParent) => throw new NotSupportedException();
        public void LaunchApprovedExe(IntPtr hwndParent, string wzApprovedExeForElevationId, string wzArguments, int dwWaitForInputIdleTimeout) => throw new NotSupportedException();
    }
}

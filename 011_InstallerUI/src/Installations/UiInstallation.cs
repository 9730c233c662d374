/*
 * Drives the bundle's interactive install in two calls. InitDetectedState turns the detected
 * package states into grouped view models. ResolveConflictAndPlan then computes the proposed
 * states on a worker thread, runs each conflicting bundle's setup silently, and hands the
 * resulting launch action to the engine on the UI scheduler. Both state dictionaries are keyed by
 * package id without regard to case, and the plan step reads PackagesGrouped, so InitDetectedState
 * must run first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using InstallerUI.Infrastructure;
using InstallerUI.Infrastructure.Abstract;
using InstallerUI.Infrastructure.Helpers;
using InstallerUI.ViewModels;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace InstallerUI.Installations
{
    // The installation the user chooses in the window: the options of each package from what is installed, then the
    // plan across bundles: other bundles that share packages are uninstalled or modified first (each by its cached
    // setup.exe, run silently with a plan file), then this bundle is planned.
    [Export]
    public class UiInstallation
    {
        private readonly Engine _engine;
        private readonly Bundle _bundle;
        private readonly ILogger _logger;
        private readonly IProcessRunner _processRunner;
        private readonly IUiInteractionService _interactionService;
        private readonly DetectedStateCalculator _detectedStateCalculator;
        private readonly PlannedStateCalculator _plannedStateCalculator;
        private readonly PlannedLaunchActionCalculator _plannedLaunchActionCalculator;

        /// <summary>
        /// Passed to the detected-state calculator, then read by package id for each view model's
        /// InitialState; keys ignore case.
        /// </summary>
        public Dictionary<string, PackageState> DetectedPackageStates { get; } = new Dictionary<string, PackageState>(StringComparer.InvariantCultureIgnoreCase);
        public PackageViewModel[][] PackagesGrouped { get; private set; }
        public Dictionary<string, RequestState> ProposedPackageStates { get; private set; } = new Dictionary<string, RequestState>(StringComparer.InvariantCultureIgnoreCase);
        public LaunchAction LaunchAction { get; private set; }

        [ImportingConstructor]
        public UiInstallation(Engine engine, Bundle bundle, ILogger logger, IProcessRunner processRunner, IUiInteractionService interactionService,
            DetectedStateCalculator detectedStateCalculator, PlannedStateCalculator plannedStateCalculator, PlannedLaunchActionCalculator plannedLaunchActionCalculator)
        {
            _engine = engine;
            _bundle = bundle;
            _logger = logger;
            _processRunner = processRunner;
            _interactionService = interactionService;
            _detectedStateCalculator = detectedStateCalculator;
            _plannedStateCalculator = plannedStateCalculator;
            _plannedLaunchActionCalculator = plannedLaunchActionCalculator;
        }

        public void InitDetectedState()
        {
            var detected = _detectedStateCalculator.Calculate(DetectedPackageStates);
            // Only packages the calculator returned are shown, grouped by GroupIndex in ascending
            // order. A shown package without a group index makes .Value throw
            // InvalidOperationException, and a package missing from DetectedPackageStates starts
            // as Unknown.
            PackagesGrouped = _bundle.Packages.Values.Where(p => detected.ContainsKey(p.Id))
                                     .GroupBy(p => p.GroupIndex.Value)
                                     .OrderBy(g => g.Key)
                                     .Select(g => g.Select(p => new PackageViewModel
                                     {
                                         Package = p,
                                         InitialState = DetectedPackageStates.TryGetValue(p.Id, out var state) ? state : PackageState.Unknown,
                                         VersionInstalled = detected[p.Id].InstalledVersion,
                                         InstallOptions = detected[p.Id].InstallOptions,
                                         SelectedInstallOption = detected[p.Id].SelectedInstallOption,
                                     }).ToArray())
                                     .ToArray();
        }

        public void ResolveConflictAndPlan(Action<string> showInfo, TaskScheduler uiScheduler)
        {
            // Planning and the silent runs happen off the UI thread; the continuation returns to
            // uiScheduler, where the engine and UI calls are made.
            Task.Run(() =>
            {
                _plannedStateCalculator.Calculate(PackagesGrouped);
                ProposedPackageStates = _plannedStateCalculator.ProposedPackageStates;
                // Bundles to uninstall run before bundles to modify, one at a time, and all of
                // them run before the launch action is computed from the proposed states.
                foreach (var kv in _plannedStateCalculator.BundlesToUninstall.Concat(_plannedStateCalculator.BundlesToModify))
                    RunSilently(kv.Key, kv.Value, showInfo);
                LaunchAction = _plannedLaunchActionCalculator.Calculate(ProposedPackageStates);
            }).ContinueWith(t =>
            {
                // Any exception in the worker, including one from a silent run, is logged and
                // shown, and the install ends with exit code 1603 before the UI closes.
                if (t.IsFaulted)
                {
                    _logger.Log(t.Exception);
                    _interactionService.ShowErrorMessageBoxSync();
                    _engine.Quit(1603);
                    _interactionService.CloseUiAndExit();
                    return;
                }
                _logger.Log($"We are planning {LaunchAction}");
                if (LaunchAction == LaunchAction.Unknown) // the other bundles did all there was to do
                {
                    _engine.Quit(0);
                    _interactionService.CloseUiAndExit();
                    return;
                }
                _engine.Plan(LaunchAction);
            }, uiScheduler);
        }

        private void RunSilently(string bundleType, SilentInstallation.SilentInstallationSettings settings, Action<string> showInfo)
        {
            // The message says Modifying for any plan other than Uninstall, and the command line
            // then uses /repair.
            showInfo($"{(settings.Plan == LaunchAction.Uninstall ? "Uninstalling" : "Modifying")} {bundleType}...");
            _logger.LogState($"Silent {settings.Plan} of {bundleType}", settings);
            // The settings file at ArtifactPath is written before the child setup starts and
            // deleted after Run returns; an exception from Run skips the delete and faults the
            // worker task.
            GrantAllUsersAccess.WriteAllText(SilentInstallation.ArtifactPath, settings.ToJson());
            // Each other bundle's setup.exe is taken from a per-bundle-type folder under
            // Bundle.SecretInstallersFolder.
            _processRunner.FileName = Path.Combine(Bundle.SecretInstallersFolder, bundleType, "setup.exe");
            _processRunner.Arguments = settings.Plan == LaunchAction.Uninstall ? "/uninstall /quiet" : "/repair /quiet";
            _processRunner.Run();
            File.Delete(SilentInstallation.ArtifactPath);
        }
    }
}

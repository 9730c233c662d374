/*
 * Drives the setup window for a bootstrapper-based installer. It exposes bindable state (caption,
 * status text, two progress values, install folder, grouped packages) plus Apply and Cancel
 * commands, and reacts to engine callbacks. Initialize must run once to subscribe to the engine's
 * detect, plan, execute and apply events. Detection fills package states, and DetectComplete
 * publishes the groups and folder and enables Apply. Apply may install a runtime prerequisite and
 * check disk space, then hands planning to UiInstallation; PlanPackageBegin feeds proposed states
 * and PlanComplete starts the apply. ApplyComplete saves or removes on-disk artifacts, then quits
 * the engine and closes the UI.
 */
using System;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using InstallerUI.Infrastructure;
using InstallerUI.Infrastructure.Abstract;
using InstallerUI.Infrastructure.Helpers;
using InstallerUI.Installations;
using Languages;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Action = System.Action;

namespace InstallerUI.ViewModels
{
    [Export]
    public class MainViewModel : NotifyPropertyChangedBase
    {
        private readonly Engine _engine;
        private readonly Bundle _bundle;
        private readonly ILogger _logger;
        private readonly IProcessRunner _processRunner;
        private readonly IUiInteractionService _interactionService;
        private readonly DiskSpaceChecker _diskSpaceChecker;
        private readonly UiInstallation _uiInstallation;
        private readonly InstallationDirectoryCalculator _installationDirectoryCalculator;
        private readonly InstallationArtifactsOnDisk _installationArtifactsOnDisk;
        private readonly MessageFormater _messageFormater;
        private readonly FilesInUseResolver _filesInUseResolver;
        /// <summary>
        /// Becomes true only in DetectComplete; until then the Apply command cannot execute.
        /// </summary>
        private bool _isInitialized;
        /// <summary>
        /// Set at the start of Apply so the command stays disabled for the rest of the session,
        /// even when Apply returns early.
        /// </summary>
        private bool _isApplyClicked;
        /// <summary>
        /// Set by Cancel while the engine is running; ExecuteProgress reads it and answers Cancel
        /// on the next progress callback.
        /// </summary>
        private bool _cancelIsRequested;

        private string[] _caption;

        public string[] Caption
        {
            get { return _caption; }
            set
            {
                // Reference comparison, so assigning a new array with the same contents still
                // raises the change notification.
                if (_caption == value)
                    return;
                _caption = value;
                OnPropertyChanged("Caption");
            }
        }

        private string _info;

        public string Info
        {
            get { return _info; }
            set
            {
                if (value == _info)
                    return;
                _info = value;
                OnPropertyChanged("Info");
            }
        }


        private int _localProgress;

        public int LocalProgress
        {
            get { return _localProgress; }
            set
            {
                if (value == _localProgress)
                    return;
                _localProgress = value;
                OnPropertyChanged("LocalProgress");
            }
        }


        private int _globalProgress;

        public int GlobalProgress
        {
            get { return _globalProgress; }
            set
            {
                if (value == _globalProgress)
                    return;
                _globalProgress = value;
                OnPropertyChanged("GlobalProgress");
            }
        }


        private bool _showProgress;

        public bool ShowProgress
        {
            get { return _showProgress; }
            set
            {
                if (value == _showProgress)
                    return;
                _showProgress = value;
                OnPropertyChanged("ShowProgress");
                // Visibility of progress is part of the session state the commands are
                // re-evaluated against.
                UpdateCommands();
            }
        }


        private string _installationDirectory;

        public string InstallationDirectory
        {
            get { return _installationDirectory; }
            set
            {
                if (value == _installationDirectory)
                    return;
                _installationDirectory = value;
                // Each change is written to the engine string variable with trailing slashes and
                // backslashes removed, so the packages see the folder the user picked, e.g.
                // C:\Apps\ is stored as C:\Apps.
                _engine.StringVariables["BrasaTorInstallationDirectory"] = _installationDirectory.TrimEnd(new[] { '\\', '/' });
                OnPropertyChanged("InstallationDirectory");
                // Apply requires a non-empty directory, so its availability must be recomputed
                // here.
                UpdateCommands();
            }
        }

        private bool _installationDirectoryIsReadOnly;

        public bool InstallationDirectoryIsReadOnly
        {
            get { return _installationDirectoryIsReadOnly; }
            set
            {
                if (value == _installationDirectoryIsReadOnly)
                    return;
                _installationDirectoryIsReadOnly = value;
                OnPropertyChanged("InstallationDirectoryIsReadOnly");
            }
        }


        private PackageViewModel[][] _packagesGrouped;

        public PackageViewModel[][] PackagesGrouped
        {
            get { return _packagesGrouped; }
            set
            {
                if (_packagesGrouped == value)
                    return;
                _packagesGrouped = value;
                OnPropertyChanged("PackagesGrouped");
            }
        }

        public DelegateCommand CancelCommand { get; set; }

        public DelegateCommand ApplyCommand { get; set; }

        /// <summary>
        /// Holds both commands so UpdateCommands can refresh them in one pass.
        /// </summary>
        private DelegateCommand[] Commands { get; }


        /// <summary>
        /// Re-evaluates CanExecute on the UI thread, because callers include engine callbacks on
        /// other threads; nothing happens when the interaction service or the command array is
        /// null.
        /// </summary>
        private void UpdateCommands()
        {
            _interactionService?.RunOnUiThread(() =>
            {
                var commnds = Commands;
                if (commnds == null)
                    return;
                foreach (var c in commnds)
                    c?.RaiseCanExecuteChanged();
            });
        }

        private void ApplyCommandExecute(object d)
        {
            // Marked first so Apply is disabled whichever branch below ends the method.
            _isApplyClicked = true;
            _interactionService.DisableWindowCloseButton();
            // If every package in every group is set to Skip there is nothing to do, so setup
            // exits without planning.
            if (PackagesGrouped.SelectMany(array => array).All(p => p.SelectedInstallOption == InstallOption.Skip))
            {
                _interactionService.CloseUiAndExit();
                return;
            }
            // Without elevation the runtime prerequisite cannot be installed, so that case aborts
            // with a message; otherwise the user decides whether to continue without admin rights.
            if (!IsAdministrator())
            {
                if (ShouldInstallCppRuntime())
                {
                    ShowProgress = true;
                    LogToUiAndFile("Not enough rights to install 'Microsoft Visual Studio 2008 Service Pack 1 MFC Security Update'");
                    _interactionService.ShowMessageBoxSync("Please run this setup as Administrator.", null);
                    _interactionService.CloseUiAndExit();
                    return;
                }
                var shouldContinue = _interactionService.ShowAdminConfirmationSync();
                if (!shouldContinue)
                {
                    _interactionService.CloseUiAndExit();
                    return;
                }
            }
            // Runs synchronously before planning; InstallCppRuntime logs and swallows its own
            // failures, so planning still follows.
            if (ShouldInstallCppRuntime())
            {
                ShowProgress = true;
                LogToUiAndFile("Installing 'Microsoft Visual Studio 2008 Service Pack 1 MFC Security Update'");
                InstallCppRuntime();
            }
            // Checks the drive root of the chosen folder, e.g. D:\Tools\App is checked as D:\.
            _diskSpaceChecker.Run(Path.GetPathRoot(_installationDirectory));
            // From here CanClose is true, which disables Apply and turns Cancel into a
            // cancellation request instead of an immediate exit.
            CanClose = ShowProgress = true;
            // Planning status messages are pushed into Info on the UI thread; the scheduler passed
            // is the one of the calling thread's synchronization context.
            _uiInstallation.ResolveConflictAndPlan(message => _interactionService.RunOnUiThread(() =>
            {
                Info = message;
            }),
            TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Before planning starts, Cancel just closes the UI. After that it only raises the flag
        /// and disables itself, leaving the engine to stop at the next progress callback.
        /// </summary>
        private void CancelCommandExecute(object d)
        {
            if (CanClose)
            {
                _cancelIsRequested = true;
                UpdateCommands();
            }
            else
                _interactionService.CloseUiAndExit();
        }

        /// <summary>
        /// Turned on in ApplyCommandExecute; both commands read it.
        /// </summary>
        public bool CanClose { get; set; }
        
        /// <summary>
        /// Only stores dependencies and builds the commands; no engine events are handled until
        /// Initialize is called.
        /// </summary>
        [ImportingConstructor]
        public MainViewModel(
            Engine engine,
            Bundle bundle,
            ILogger logger,
            IProcessRunner processRunner,
            IUiInteractionService uiInteractionService,
            ObsoleteBundlesInstalledChecker obsoleteBundlesInstalledChecker,
            DiskSpaceChecker diskSpaceChecker,
            UiInstallation uiInstallation,
            InstallationDirectoryCalculator installationDirectoryCalculator,
            InstallationArtifactsOnDisk installationArtifactsOnDisk,
            MessageFormater messageFormater,
            FilesInUseResolver filesInUseResolver
            )
        {
            _engine = engine;
            _bundle = bundle;
            _logger = logger;
            _processRunner = processRunner;
            _interactionService = uiInteractionService;
            _diskSpaceChecker = diskSpaceChecker;
            _uiInstallation = uiInstallation;
            _installationDirectoryCalculator = installationDirectoryCalculator;
            _installationArtifactsOnDisk = installationArtifactsOnDisk;
            _messageFormater = messageFormater;
            _filesInUseResolver = filesInUseResolver;
            // Expert bundles get a two-part caption; every other bundle shows just its name.
            Caption = bundle.BundleType == BundleType.Expert ? new[] { "Fiberizer", "fiber optic software bundle" } : new[] { bundle.Name };
            // Apply is enabled only after detection, before planning, before any earlier click,
            // and with a folder set. For example, a directory already filled in before
            // DetectComplete still leaves Apply disabled.
            ApplyCommand = new DelegateCommand(ApplyCommandExecute, _ => _isInitialized && !CanClose && !_isApplyClicked && !string.IsNullOrEmpty(InstallationDirectory));
            // Cancel stays available until a cancellation has been requested once.
            CancelCommand = new DelegateCommand(CancelCommandExecute, _ => !_cancelIsRequested);
            Commands = new[] { ApplyCommand, CancelCommand };
        }

        /// <summary>
        /// Subscribes the handlers in this class to the bootstrapper application and returns this
        /// for chaining. Callbacks raised before these subscriptions would not reach this class.
        /// </summary>
        public MainViewModel Initialize(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.BootstrapperApplication bootstrapperApplication)
        {
            // A saved locale becomes both the process culture and the engine's SETUP_LOCALE
            // variable; without one the engine gets en and the culture is left unchanged.
            var uiSettings = UISettings.Load();
            if (!string.IsNullOrEmpty(uiSettings.Locale))
            {
                SetDefaultCulture(new CultureInfo(uiSettings.Locale));
                _engine.StringVariables["SETUP_LOCALE"] = uiSettings.Locale;
            }
            else
            {
                _engine.StringVariables["SETUP_LOCALE"] = "en";
            }
            bootstrapperApplication.DetectRelatedBundle += DetectRelatedBundle;
            bootstrapperApplication.DetectPackageComplete += DetectPackageComplete;
            bootstrapperApplication.DetectComplete += DetectComplete;
            bootstrapperApplication.PlanPackageBegin += PlanPackageBegin;
            bootstrapperApplication.PlanComplete += PlanComplete;
            bootstrapperApplication.ExecuteMsiMessage += ExecuteMsiMessage;
            bootstrapperApplication.ExecuteProgress += ExecuteProgress;
            bootstrapperApplication.ExecuteFilesInUse += ExecuteFilesInUse;
            bootstrapperApplication.ExecutePackageBegin += ExecutePackageBegin;
            bootstrapperApplication.ExecutePackageComplete += ExecutePackageComplete;
            bootstrapperApplication.ApplyComplete += ApplyComplete;
            bootstrapperApplication.Error += Error;
            bootstrapperApplication.ResolveSource += ResolveSource;
            return this;
        }

        /// <summary>
        /// Related bundles are logged and always accepted with Ok.
        /// </summary>
        private void DetectRelatedBundle(object sender, DetectRelatedBundleEventArgs e)
        {
            _logger.LogEvent("DetectRelatedBundle", e);
            e.Result = Result.Ok;
        }

        private void DetectPackageComplete(object sender, DetectPackageCompleteEventArgs e)
        {
            // Keyed by package id; a repeated id overwrites the earlier state.
            _uiInstallation.DetectedPackageStates[e.PackageId] = e.State;
        }

        /// <summary>
        /// Runs once detection has finished. It turns the collected states into package groups,
        /// then computes the folder and whether it may be edited, and only then enables Apply.
        /// </summary>
        private void DetectComplete(object sender, DetectCompleteEventArgs e)
        {
            _logger.LogEvent("DetectComplete", e);
            _uiInstallation.InitDetectedState();
            PackagesGrouped = _uiInstallation.PackagesGrouped;
            var directoryInfo = _installationDirectoryCalculator.GetInstallationDirectoryInfo();
            InstallationDirectory = directoryInfo.InstallationDirectory;
            InstallationDirectoryIsReadOnly = directoryInfo.IsReadOnly;
            _isInitialized = true;
            UpdateCommands();
        }

        /// <summary>
        /// Overrides the engine's requested state only for packages with a proposed state; all
        /// others keep the state the engine chose.
        /// </summary>
        private void PlanPackageBegin(object sender, PlanPackageBeginEventArgs e)
        {
            RequestState state;
            if (_uiInstallation.ProposedPackageStates.TryGetValue(e.PackageId, out state))
                e.State = state;
        }

        private void PlanComplete(object sender, PlanCompleteEventArgs e)
        {
            _logger.Log("We calculated the following states:");
            _logger.Log(_uiInstallation.ProposedPackageStates.Select(kv => new
            {
                kv.Key,
                kv.Value,
            }));
            // A non-negative status means planning succeeded, so apply starts with the main window
            // as owner. Otherwise an error is shown, the engine quits with 1603 and the UI closes.
            if (e.Status >= 0)
                _engine.Apply(_interactionService.GetMainWindowHandle());
            else
            {
                _interactionService.ShowErrorMessageBoxSync();
                _engine.Quit(1603);
                _interactionService.CloseUiAndExit();
            }
        }

        /// <summary>
        /// Only non-empty formatted messages replace Info, so an empty result keeps the previous
        /// status text.
        /// </summary>
        private void ExecuteMsiMessage(object sender, ExecuteMsiMessageEventArgs e)
        {
            var info = _messageFormater.FormatProgressMessage(e);
            if (!string.IsNullOrEmpty(info))
                _interactionService.RunOnUiThread(() =>
                {
                    Info = info;
                });

        }

        /// <summary>
        /// Progress values are marshalled to the UI. Once a cancel is flagged, this and every later
        /// progress callback answers Cancel.
        /// </summary>
        private void ExecuteProgress(object sender, ExecuteProgressEventArgs e)
        {
            _interactionService.RunOnUiThread(() =>
            {
                LocalProgress = e.ProgressPercentage;
                GlobalProgress = e.OverallPercentage;
            });
            if (_cancelIsRequested)
            {
                _logger.Log("Cancellation was requested");
                e.Result = Result.Cancel;
            }
        }

        /// <summary>
        /// Logs the event and returns whatever result the files-in-use resolver decides.
        /// </summary>
        private void ExecuteFilesInUse(object sender, ExecuteFilesInUseEventArgs e)
        {
            _logger.LogEvent("ExecuteFilesInUse", e);
            e.Result = _filesInUseResolver.ExecuteFilesInUse(e);
        }
        
        /// <summary>
        /// Empty formatted messages are ignored, matching ExecuteMsiMessage.
        /// </summary>
        private void ExecutePackageBegin(object sender, ExecutePackageBeginEventArgs e)
        {
            var info = _messageFormater.ExecutePackageBegin(e);
            if (!string.IsNullOrEmpty(info))
                _interactionService.RunOnUiThread(() =>
                {
                    Info = info;
                });
        }

        /// <summary>
        /// Clears the status text after each package so stale messages are not shown during the
        /// next one.
        /// </summary>
        private void ExecutePackageComplete(object sender, ExecutePackageCompleteEventArgs e)
        {
            _interactionService.RunOnUiThread(() =>
            {
                Info = string.Empty;
            });
        }

        /// <summary>
        /// On a non-negative status both bars jump to 100. Uninstall shows success and then removes
        /// the on-disk artifacts. Other actions first save the folder and the planned states, then
        /// show success. A negative status shows the error box instead.
        /// </summary>
        private void ApplyComplete(object sender, ApplyCompleteEventArgs e)
        {
            _logger.LogEvent("ApplyComplete", e);
            try
            {
                if (e.Status >= 0)
                {
                    _interactionService.RunOnUiThread(() =>
                    {
                        LocalProgress = GlobalProgress = 100;
                    });
                    if (_uiInstallation.LaunchAction == LaunchAction.Uninstall)
                    {
                        _interactionService.ShowMessageBoxSync(Strings.IDS_Operation_completed_successfully, Strings.IDS_Setup);
                        _installationArtifactsOnDisk.Remove();
                    }
                    else
                    {
                        _installationArtifactsOnDisk.SaveOrUpdate(_installationDirectory, _uiInstallation.ProposedPackageStates); 
                        _interactionService.ShowMessageBoxSync(Strings.IDS_Operation_completed_successfully, Strings.IDS_Setup);
                    }
                    // The return still runs the finally block, so the engine is quit and the UI
                    // closed on success too.
                    return;
                }
                _interactionService.ShowErrorMessageBoxSync();
            }
            finally
            {
                // Exit code 0 on success and 1603 otherwise. This block runs on every path,
                // including exceptions from saving or removing artifacts.
                _engine.Quit(e.Status >= 0 ? 0 : 1603);
                _interactionService.CloseUiAndExit();
            }
        }

        /// <summary>
        /// Shows the engine's message with its type and code, titled with the package id when one
        /// is given, and answers Error.
        /// </summary>
        private void Error(object sender, Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ErrorEventArgs e)
        {
            _logger.LogEvent("Error", e);
            _interactionService.ShowErrorMessageBoxSync(
                $"{e.ErrorMessage}\n\nError Type: {e.ErrorType}\nError Code: {e.ErrorCode}",
                string.IsNullOrEmpty(e.PackageId) ? "Error" : $"Error happened installing the package {e.PackageId}"
                );
            e.Result = Result.Error;
        }

        /// <summary>
        /// Tries the bundle's original source first. If that file no longer exists, the user picks
        /// a file in a dialog opened at the nearest existing parent folder, or at Documents.
        /// Cancelling or picking a missing file answers Error; a valid file is set as the payload's
        /// local source and the engine is told to retry.
        /// </summary>
        private void ResolveSource(object sender, ResolveSourceEventArgs e)
        {
            _logger.LogEvent("ResolveSource", e);
            var originalSource = _engine.StringVariables["WixBundleOriginalSource"];
            if (File.Exists(originalSource))
            {
                _engine.SetLocalSource(e.PackageOrContainerId, e.PayloadId, originalSource);
                e.Result = Result.Retry;
                return;
            }
            var directory = GetValidParentDirectory(originalSource, Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));
            var selectedPath = _interactionService.ShowOpenFileDialogSync(directory);
            if (string.IsNullOrEmpty(selectedPath) || !File.Exists(selectedPath))
            {
                e.Result = Result.Error;
                return;
            }
            _engine.SetLocalSource(e.PackageOrContainerId, e.PayloadId, selectedPath);
            e.Result = Result.Retry;
        }

        /// <summary>
        /// Only Fd and Scope bundles can need the runtime. The result is true when a package whose
        /// display name matches one of the two listed names, ignoring case, is set to Install,
        /// Update or Downgrade, and the runtime is not already installed. Every other bundle type
        /// returns false.
        /// </summary>
        private bool ShouldInstallCppRuntime()
        {
            switch (_bundle.BundleType)
            {
                case BundleType.Fd:
                case BundleType.Scope:
                    var options = new [] { InstallOption.Install, InstallOption.Update, InstallOption.Downgrade };
                    var packagesDepending = new[] { "Fiberizer Desktop", "Fiberizer Scope" };
                    return PackagesGrouped.SelectMany(g => g).Where(p => options.Contains(p.SelectedInstallOption)).Select(p => p.Package.DisplayName)
                        .Any(dn => packagesDepending.Contains(dn, StringComparer.InvariantCultureIgnoreCase)) 
                        && !Utils.IsCppRuntimeInstalled();
            }
            return false;
        }

        /// <summary>
        /// Writes the message to the log file and mirrors it into Info on the UI thread.
        /// </summary>
        private void LogToUiAndFile(string message)
        {
            _logger.Log(message);
            _interactionService.RunOnUiThread(() =>
            {
                Info = message;
            });
        }

        /// <summary>
        /// Extracts the zip that sits next to the running assembly into a new temp folder, runs
        /// install.exe there with /q, waits briefly, then deletes the folder. Any exception is
        /// logged and not rethrown, so Apply carries on either way.
        /// </summary>
        private void InstallCppRuntime()
        {
            try
            {
                LogToUiAndFile("Unzipping 'msVs2008Sp1MfcSecurityUpdate.zip'");
                var tempFolder = Utils.CreateTempDirectory();
                Utils.ExtractZipFile(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "msVs2008Sp1MfcSecurityUpdate.zip"), tempFolder);
                LogToUiAndFile("Running installer");
                _processRunner.FileName = Path.Combine(tempFolder, "install.exe");
                _processRunner.Arguments = "/q";
                _processRunner.Run();
                Thread.Sleep(TimeSpan.FromSeconds(0.1));
                _logger.Log("Removing the temp folder");
                Directory.Delete(tempFolder, true);
                LogToUiAndFile("Successfully installed 'Microsoft Visual Studio 2008 Service Pack 1 MFC Security Update'");
            }
            catch (Exception e)
            {
                _logger.Log(e);
            }
        }

        /// <summary>
        /// Repeats Utils.GetParentDirectory from the original source until the result is an
        /// existing folder or becomes empty. An empty or missing result falls back to defaultPath.
        /// </summary>
        private static string GetValidParentDirectory(string originalSource, string defaultPath)
        {
            var directory = Utils.GetParentDirectory(originalSource);
            while (!string.IsNullOrEmpty(directory))
            {
                if (Directory.Exists(directory))
                    break;
                directory = Utils.GetParentDirectory(directory);
            }
            if (string.IsNullOrEmpty(directory) || !Directory.Exists(directory))
                return defaultPath;
            return directory;
        }

        /// <summary>
        /// Sets private static default-culture fields on CultureInfo by reflection. The two try
        /// blocks target two different field-name sets; whichever set exists on the running runtime
        /// takes effect. A failure in the first block does not stop the second, and a culture that
        /// cannot be applied is silently ignored.
        /// </summary>
        private static void SetDefaultCulture(CultureInfo culture)
        {
            var type = typeof(CultureInfo);
            try
            {
                type.InvokeMember(
                    "s_userDefaultCulture",
                    BindingFlags.SetField | BindingFlags.NonPublic | BindingFlags.Static,
                    null,
                    culture,
                    new object[] { culture }
                    );
                type.InvokeMember(
                    "s_userDefaultUICulture",
                    BindingFlags.SetField | BindingFlags.NonPublic | BindingFlags.Static,
                    null,
                    culture,
                    new object[] { culture }
                    );
            }
            catch
            {
                // ignored
            }
            try
            {
                type.InvokeMember(
                    "m_userDefaultCulture",
                    BindingFlags.SetField | BindingFlags.NonPublic | BindingFlags.Static,
                    null,
                    culture,
                    new object[] { culture }
                    );
                type.InvokeMember(
                    "m_userDefaultUICulture",
                    BindingFlags.SetField | BindingFlags.NonPublic | BindingFlags.Static,
                    null,
                    culture,
                    new object[] { culture }
                    );
            }
            catch
            {
                // ignored
            }
        }
        /// <summary>
        /// True when the current Windows identity is in the built-in Administrators role. Apply
        /// uses it to decide whether the runtime install is possible and whether to ask for
        /// confirmation.
        /// </summary>
        private static bool IsAdministrator()
        {
            return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
        }

    }
}

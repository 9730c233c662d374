/*
 * Sets up Caliburn.Micro for the WPF application. The constructor calls Initialize, which runs
 * Configure to install binding conventions and fill a SimpleContainer; OnStartup later shows the
 * shell. Registrations come in a few kinds: singletons, built once on first request and then
 * shared; per-request types, built anew on each resolve; one factory handler; and one preloaded
 * settings instance. Caliburn.Micro's IoC and view-model lookups go through the GetInstance,
 * GetAllInstances and BuildUp overrides, so every lookup in the app ends in the same container.
 * Configure must finish before any resolve, because _container is null until then.
 */
using Caliburn.Micro;
using Fiberizer.Common;
using Fiberizer.Dal;
using FiberizerShared.Abstract;
using FiberizerWeb.Abstract;
using FiberizerWeb.AbstractUi.Document;
using FiberizerWeb.DocumentManagement.Documents;
using FiberizerWeb.FiberizerWebDataOperationsService;
using FiberizerWeb.Infrastructure;
using FiberizerWeb.Infrastructure.CommandLine;
using FiberizerWeb.Models.Signalr;
using FiberizerWeb.ServiceClients.WebApi;
using FiberizerWeb.Shared.Abstract;
using FiberizerWeb.Shared.Tasks;
using FiberizerWeb.Shared.ViewModels.Settings;
using FiberizerWeb.Tasks;
using FiberizerWeb.Utils;
using FiberizerWeb.ViewModels;
using FiberizerWeb.ViewModels.Dialogs;
using FiberizerWeb.ViewModels.Filter;
using FiberizerWeb.ViewModels.RightPanel;
using FiberizerWeb.ViewModels.UIOps;
using FiberizerWeb.Views;
using Brasazo.SharedCommons.Mvvm;
using Brasazo.SorExaminer;
using Brasazo.SorExaminer.DomainModel.Sor;
using Brasazo.SorExaminer.EventsTable;
using SchemeEditor.ViewModels;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using Xceed.Wpf.Toolkit;

namespace FiberizerWeb
{
    /// <summary>
    /// Composition root for the application; creating it is enough to trigger the whole
    /// configuration.
    /// </summary>
    public class AppBootstrapper : BootstrapperBase
    {
        /// <summary>
        /// The one container that holds all registrations; it is assigned in Configure and read by
        /// every resolve override below.
        /// </summary>
        SimpleContainer _container;

        /// <summary>
        /// Passing true to the base constructor ties the bootstrapper to the running WPF
        /// Application, so its startup event reaches OnStartup.
        /// </summary>
        public AppBootstrapper()
            : base(true)
        {
            Serilog.Log.Information("Bootstrapping");
            // Initialize runs Configure before it returns, so the container is filled by the time
            // the constructor finishes.
            Initialize();
        }

        protected override void Configure()
        {
            // Form input controls do not update their model when Value is changed event occurs, need to fire manually
            ConventionManager.AddElementConvention<TimePicker>(TimePicker.ValueProperty, "Value", "ValueChanged");

            // Every binding that Caliburn.Micro creates by convention gets ValidatesOnExceptions.
            // An exception thrown by a view-model property setter then shows as a validation error
            // on the control instead of propagating.
            ConventionManager.ApplyValidation = (binding, vmType, prop) => binding.ValidatesOnExceptions = true;
            // Adds a lookup rule so that a view model from the Documents namespace finds its view
            // in FiberizerWeb.Views.
            ViewLocator.AddNamespaceMapping("FiberizerWeb.DocumentManagement.Documents", "FiberizerWeb.Views");

            _container = new SimpleContainer();

            // Both helpers write into the same container. Singletons are only constructed when
            // first resolved, so nothing is built while registering.
            ConfigureActivelyUsed();
            ConfigureRarelyUsed();
        }

        void ConfigureActivelyUsed()
        {
            // Interface-keyed singletons. A request for the interface returns one shared instance
            // of the concrete class, created on first resolve with its constructor arguments taken
            // from this container.
            _container.Singleton<IBuildDatetimeGetter, BuildDatetimeGetter>();
            _container.Singleton<IBusyIndicator, BusyIndicatorViewModel>();
            _container.Singleton<IDefaultArchiveNameProvider, DefaultArchiveNameProvider>();
            _container.Singleton<IEventAggregator, EventAggregator>();
            _container.Singleton<Fiberizer.Common.IMessageBoxService, MessageBoxService>();
            _container.Singleton<IOxFileSystemWatcher, OxFileSystemWatcher>();
            _container.Singleton<IShell, ShellViewModel>();
            _container.Singleton<INotifyOtdrThresholdChecker, NotifyOtdrThresholdChecker>();
            _container.Singleton<INotifyOltsThresholdChecker, NotifyOltsThresholdChecker>();
            _container.Singleton<IFullSizeManager, FullSizeViewModel>();
            _container.Singleton<IWindowManager, WindowManager>();
            _container.Singleton<IApplicationLogger, WpfApplicationLogger>();
            _container.Singleton<IReportRepository, ReportRepository>();
            _container.Singleton<IFilesRepository, FilesRepository>();
            _container.Singleton<IExtraRepository, ExtraRepository>();
            _container.Singleton<ICollectionsRepository, CollectionRepository>();
            _container.Singleton<IProjectsRepository, ProjectsRepository>();
            _container.Singleton<IOperationRepository, OperationRepository>();
            _container.Singleton<INativeFeatures, NativeFeaturesOutOfProc>();
            _container.Singleton<Notifications.Wpf.INotificationManager, Notifications.Wpf.NotificationManager>();

            // Requests for ISchemeEditorPart are answered by the FilesPanelViewModel singleton
            // registered below, so both keys share one object. The handler runs on each request
            // but only returns the cached instance.
            _container.RegisterHandler(typeof(ISchemeEditorPart), null, x => x.GetInstance<FilesPanelViewModel>());

            // Concrete-type singletons, resolved by their own class rather than through an
            // interface.
            _container.Singleton<CloudDataStore>();
            _container.Singleton<WebApiClient>();
            _container.Singleton<FiberizerCloudSettingsViewModel>();
            _container.Singleton<LocalDataStore>();
            _container.Singleton<DapperContext>();
            _container.Singleton<CollectionOperations>();
            _container.Singleton<CollectionsPanelViewModel>();
            _container.Singleton<DataStore>();
            _container.Singleton<FilesPanelViewModel>();
            _container.Singleton<FilterPanelViewModel>();
            _container.Singleton<InfrastructureProvider>();
            _container.Singleton<LoadingManager>();
            _container.Singleton<OtdrRtuOperations>();
            _container.Singleton<ProjectToolbarViewModel>();
            _container.Singleton<ProtoCablesPanelViewModel>();
            _container.Singleton<RightPanelManagerViewModel>();
            _container.Singleton<RouteOperations>();
            _container.Singleton<SettingsViewModel>();
            _container.Singleton<ShellViewModel>();
            _container.Singleton<SynchronizationBus>();
            _container.Singleton<UserCloudSettings>();
            _container.Singleton<WebApiClientCredentials>();
            _container.Singleton<WebApiHubs>();
            _container.Singleton<FiberizerCloudServerProvider>();
            _container.Singleton<IpcServer>();
            _container.Singleton<OxFileSynch>();
            _container.Singleton<CommandLineFilesUploader>();
            _container.Singleton<CloudCredentialsCache>();

            // LorvarelSettings.Load runs now, during Configure, and its result is the single
            // instance every consumer receives.
            _container.Instance(LorvarelSettings.Load());

            // Per-request registrations: each resolve builds a fresh object, so these tasks,
            // dialogs and clients carry no state between uses.
            _container.RegisterPerRequest(typeof(IDownloadFilesTask), null, typeof(DownloadFilesTask));
            _container.RegisterPerRequest(typeof(IExceptionHandler), null, typeof(ExceptionHandler));
            _container.RegisterPerRequest(typeof(ISaveFileTask), null, typeof(SaveFileTask));
            _container.RegisterPerRequest(typeof(IZipFilesTask), null, typeof(ZipFilesTask));
            _container.RegisterPerRequest(typeof(BackupSettingsViewModel), null, typeof(BackupSettingsViewModel));
            _container.RegisterPerRequest(typeof(GenerateSorPrerequisitesCheckTask), null, typeof(GenerateSorPrerequisitesCheckTask));
            _container.RegisterPerRequest(typeof(CopyToDialogViewModel), null, typeof(CopyToDialogViewModel));
            _container.RegisterPerRequest(typeof(IpcClient), null, typeof(IpcClient));
            _container.RegisterPerRequest(typeof(ChangedOltsFileHandler), null, typeof(ChangedOltsFileHandler));
        }

        void ConfigureRarelyUsed()
        {
            // Same split as above for less-used features: shared singletons first, then types
            // built fresh on each resolve.
            _container.Singleton<IBreakOdfConnectionsTask, BreakOdfConnectionsTask>();
            _container.Singleton<IChangeOdfTypeTask, ChangeOdfTypeTask>();
            _container.Singleton<IOdfConnectionBreaker, OdfConnectionBreaker>();
            _container.Singleton<IRemoveObsoleteCableRoutesTask, RemoveObsoleteCableRoutesTask>();
            _container.Singleton<ConfigureMeasurementParametersTask>();
            _container.Singleton<GenerateTraceFullTask>();
            _container.Singleton<RtuHubWrapper>();
            _container.Singleton<RtuStatusReceiver>();
            _container.Singleton<SelectProtoCableDialogViewModel>();
            _container.Singleton<SelectProtoModuleDialogViewModel>();
            _container.Singleton<Tl1ServiceHubWrapper>();
            _container.Singleton<WcfServicesFactory>();

            _container.RegisterPerRequest(typeof(AddProtoCableTask), null, typeof(AddProtoCableTask));
            _container.RegisterPerRequest(typeof(AddProtoFiberTask), null, typeof(AddProtoFiberTask));
            _container.RegisterPerRequest(typeof(AddProtoModuleTask), null, typeof(AddProtoModuleTask));
            _container.RegisterPerRequest(typeof(AddProtoModuleViewModel), null, typeof(AddProtoModuleViewModel));
            _container.RegisterPerRequest(typeof(CableInstanceViewModel), null, typeof(CableInstanceViewModel));
            _container.RegisterPerRequest(typeof(EditProtoFiberListTask), null, typeof(EditProtoFiberListTask));
            _container.RegisterPerRequest(typeof(FiberInProtoModuleViewModel), null, typeof(FiberInProtoModuleViewModel));
            _container.RegisterPerRequest(typeof(GenerateTraceFastTask), null, typeof(GenerateTraceFastTask));
            _container.RegisterPerRequest(typeof(ProtoFiberListDialogViewModel), null, typeof(ProtoFiberListDialogViewModel));
            _container.RegisterPerRequest(typeof(DragAndDropCopy), null, typeof(DragAndDropCopy));
            _container.RegisterPerRequest(typeof(HiddenControlViewModel), null, typeof(HiddenControlViewModel));
            _container.RegisterPerRequest(typeof(SmallFileListUploader), null, typeof(SmallFileListUploader));

            // Interface-keyed per-request types: every resolve of the interface yields a new
            // instance of the listed class.
            _container.RegisterPerRequest(typeof(IBreakClosureConnectionsTask), null, typeof(BreakClosureConnectionsTask));
            _container.RegisterPerRequest(typeof(IChangeCableTypeTask), null, typeof(ChangeCableTypeTask));
            _container.RegisterPerRequest(typeof(IOdfFiberToFiberConnectionHelper), null, typeof(OdfFiberToFiberConnectionHelper));
            _container.RegisterPerRequest(typeof(IOdfFiberToFiberConnectionList), null, typeof(OdfFiberToFiberConnectionListViewModel));
            _container.RegisterPerRequest(typeof(IOdfFiberToPortConnectionList), null, typeof(OdfFiberToPortConnectionListViewModel));
        }

        protected override void OnStartup(object sender, StartupEventArgs e)
        {
            Serilog.Log.Information("AppBootstrapper.OnStartup()");

            // Installs a static callback before the shell appears. It resolves INativeFeatures
            // through IoC on each call, so the registered implementation performs the calculation
            // on the data's byte form.
            SorDataSyncronizer.GetSorCalculateFunc = data => IoC.Get<INativeFeatures>().SorCalculate(data.ToBytes());

            // Resolves ShellViewModel from the container and opens its view as the main window.
            DisplayRootViewFor<ShellViewModel>();
            base.OnStartup(sender, e);
        }

        /// <summary>
        /// The debugger steps over this method, since nearly every resolve in the app passes
        /// through it.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough]
        protected override object GetInstance(Type serviceType, string key)
        {
            // Caliburn.Micro routes IoC.Get and view-model lookups here.
            object instance = _container.GetInstance(serviceType, key);

            if (instance != null)
                return instance;

            // A null result becomes an exception naming the contract. For example, type X with key
            // "main" gives "Could not locate any instances of contract X,main.", while a null or
            // empty key leaves out the comma part.
            var str = String.IsNullOrEmpty(key) ? string.Format("{0}", serviceType) : string.Format("{0},{1}", serviceType, key);
            throw new Exception("Could not locate any instances of contract " + str + ".");
        }

        protected override IEnumerable<object> GetAllInstances(Type serviceType)
        {
            // Returns every registration for the type; Caliburn.Micro uses this for IoC.GetAll.
            return _container.GetAllInstances(serviceType);
        }

        protected override void BuildUp(object instance)
        {
            // Injects container values into the properties of an object that was created outside
            // the container.
            _container.BuildUp(instance);
        }

        /// <summary>
        /// Caliburn.Micro searches these three assemblies when matching views to view models by
        /// name: this one, the one containing SchemeViewModel, and the one containing
        /// IMessageBoxService.
        /// </summary>
        protected override IEnumerable<System.Reflection.Assembly> SelectAssemblies()
        {
            yield return Assembly.GetExecutingAssembly();
            yield return typeof(SchemeViewModel).Assembly;
            yield return typeof(Fiberizer.Common.IMessageBoxService).Assembly;
        }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Windows.Threading;
using Brasazo.SorExaminer;
using Brasazo.SorExaminer.DomainModel.Sor;
using Caliburn.Micro;
using Fiberizer.Tests.Dal;
using Fiberizer.Dal.Utils;
using FiberizerShared;
using FiberizerShared.Abstract;
using FiberizerWeb;
using FiberizerWeb.FiberizerWebDataOperationsService;
using FiberizerWeb.Infrastructure;
using FiberizerWeb.Shared.Abstract;
using FiberizerWeb.Shared.ViewModels.Settings;
using FiberizerWeb.ViewModels;
using FiberizerWeb.ViewModels.Api;
using Xunit;
using Xunit.Abstractions;

namespace Fiberizer.Tests.App
{
    // The program's start without WPF. AppBootstrapper as App.xaml makes it, less the hook on Application.Startup (all its
    // constructor's base(true) adds; Mono has no Application), set up by Initialize as the constructor does: the views'
    // assemblies, Configure (the container's registrations), IoC on the container. The local project is loaded as the
    // shell's Init does it (LocalOperations.ProjectLoad, CollectionsPanelViewModel.LoadProject), less the disk watcher's
    // subscription on the dispatcher; then every registration is resolved.
    // Mono's WindowsBase leaves the WPF dispatcher's synchronization context unimplemented, which Rx's SubscribeOnDispatcher
    // builds: SettingsViewModel subscribes so in its constructor, and so can't be made here, nor what takes it (the shell).
    [Collection(LocalDatabaseCollection.Name)]
    public class AppStartTests
    {
        /// <summary>
        /// The types whose resolution fails on Mono. The test requires exactly this set to fail,
        /// each through SubscribeOn in SettingsViewModel's constructor. A new failure, or one that
        /// stops failing, breaks the test.
        /// </summary>
        private static readonly Type[] NeedTheDispatchersContext =
            { typeof(SettingsViewModel), typeof(ShellViewModel), typeof(IShell), typeof(FiberizerWeb.Models.Signalr.WebApiHubs) };

        private readonly ITestOutputHelper _output;

        public AppStartTests(ITestOutputHelper output)
        {
            _output = output;
        }

        [Fact]
        public void The_container_resolves_the_bootstrappers_registrations_and_the_sor_calculation_is_the_native_one()
        {
            // IoC is static and shared with the cloud tests in this collection. Initialize
            // replaces these three delegates, so they are kept here and put back in the finally.
            var ioc = (IoC.GetInstance, IoC.GetAllInstances, IoC.BuildUp);
            // Kept and put back in the finally, since this test nulls it and OnStartup sets it.
            var sorCalculate = SorDataSyncronizer.GetSorCalculateFunc;
            var dispatcher = Dispatcher.CurrentDispatcher; // the UI thread's
            using (new LocalDatabase())
            {
                // No constructor and no field initializer runs here. Initialize must do the set-up
                // the constructor would.
                var bootstrapper = (AppBootstrapper)FormatterServices.GetUninitializedObject(typeof(AppBootstrapper));
                try
                {
                    bootstrapper.Initialize();
                    var registrations = Registrations(bootstrapper);
                    // These counts pin Configure's registrations. Adding, removing or changing a
                    // registration's lifetime changes them, as Kind tells them apart.
                    Assert.Equal(60, registrations.Count(r => r.Kind == "singleton"));
                    Assert.Equal(26, registrations.Count(r => r.Kind == "per request"));
                    Assert.Equal(2, registrations.Count(r => r.Kind == "other")); // LorvarelSettings, ISchemeEditorPart

                    // Loaded before any resolving, so every registration is made with the local
                    // store current and its project selected.
                    LoadLocalProject();

                    // Each registration resolved once. Null means it gave an instance of its
                    // service. Singletons made here stay in the container for the rest of the
                    // test.
                    var failures = registrations.Select(r => (r.Service, Error: Resolve(r.Service, r.Key))).Where(x => x.Error != null).ToList();
                    failures.ForEach(f => _output.WriteLine(f.Service + ": " + f.Error));
                    // Compared as sets ordered by full name. The output lines above hold each
                    // failure's error.
                    Assert.Equal(NeedTheDispatchersContext.OrderBy(t => t.FullName), failures.Select(f => f.Service).OrderBy(t => t.FullName));
                    // The base exception's text carries its stack trace. Resolve unwraps it so
                    // these frames are present.
                    Assert.All(failures, f => Assert.Contains("at System.Reactive.Linq.DispatcherObservable.SubscribeOn", f.Error));
                    Assert.All(failures, f => Assert.Contains("at " + typeof(SettingsViewModel).FullName + "..ctor", f.Error));
                    Assert.IsType<NativeFeaturesOutOfProc>(IoC.Get<INativeFeatures>());
                    // One instance: ISchemeEditorPart's handler gives the files panel itself.
                    Assert.Same(IoC.Get<FilesPanelViewModel>(), IoC.Get<FiberizerWeb.AbstractUi.Document.ISchemeEditorPart>());

                    // The shell's 17 constructor arguments: the container's, but the settings page Mono can't make.
                    var constructor = typeof(ShellViewModel).GetConstructors().Single();
                    // An uninitialized settings page skips the subscription its constructor makes.
                    // Every other argument is the container's, with no key.
                    var arguments = constructor.GetParameters()
                        .Select(p => p.ParameterType == typeof(SettingsViewModel)
                            ? FormatterServices.GetUninitializedObject(typeof(SettingsViewModel))
                            : IoC.GetInstance(p.ParameterType, null))
                        .ToArray();
                    Assert.Equal(17, arguments.Length);
                    Assert.All(arguments, Assert.NotNull);
                    var shell = (ShellViewModel)constructor.Invoke(arguments);
                    Assert.Equal("Fiberizer Desktop Plus", shell.DisplayName);
                    Assert.Same(IoC.Get<CollectionsPanelViewModel>(), shell.CollectionsPanel);
                    // The local store is current because LoadLocalProject set it.
                    Assert.Same(IoC.Get<DataStore>().Local, shell.DataStore.Current);

                    // OnStartup sets the SOR calculation, then shows the shell's window (which Mono can't: no
                    // Application). A trace's ORL then comes from SafeNativeService.Host through the container's native client.
                    var blocks = SimulatedSor.Blocks();
                    blocks.KeyEvents.OpticalReturnLoss = 37.5;
                    // Nulled so the assertion below can only pass if OnStartup set the
                    // calculation.
                    SorDataSyncronizer.GetSorCalculateFunc = null;
                    var sor = SorPersist.Load(SimulatedSor.ToBytes(blocks));
                    var onStartup = typeof(AppBootstrapper).GetMethod("OnStartup", BindingFlags.Instance | BindingFlags.NonPublic);
                    // Null sender and arguments. OnStartup fails at the window, after setting the
                    // calculation. GetBaseException unwraps the reflection call's wrapper.
                    var noWindow = Record.Exception(() => onStartup.Invoke(bootstrapper, new object[] { null, null }))?.GetBaseException();
                    Assert.IsType<MissingMethodException>(noWindow);
                    Assert.Contains("System.Windows.Application", noWindow.Message);
                    var calculated = SorDataSyncronizer.GetSorCalculateFunc(sor);
                    // The ORL set in the blocks, 37.5, to nine decimals, as the native host gives
                    // it back.
                    Assert.Equal(37.5, calculated.Orl, 9);

                    // A SOR uploaded into the local project; its body as stored and analysed anew by the native host. (Its file
                    // view model, like every file's, takes the shell from IoC: not here.)
                    var local = IoC.Get<DataStore>().Local;
                    // The unzipped bytes, kept to compare with the stored body.
                    var sorBytes = SimulatedSor.ToBytes(blocks);
                    var uploaded = local.UploadFiles(null, new List<UploadFileModel>
                        { new UploadFileModel { Name = "Span A", Extension = ".sor", ZippedData = ZipUtility.Zip(sorBytes) } }, true).Result;
                    Assert.Empty(uploaded.SkippedFiles);
                    // The uploaded files come back as a JSON array; the one file's "id" is its
                    // Guid.
                    var fileId = Guid.Parse((string)Newtonsoft.Json.Linq.JArray.Parse(uploaded.UploadedApiFilesJson).Single()["id"]);
                    // The body is stored as it was before zipping.
                    Assert.Equal(sorBytes, local.GetSorFileBody(fileId, false).Result);
                    // The analysed body loads again as a SOR with two key events.
                    Assert.Equal(2, SorPersist.Load(local.GetAnalyzedFileBody(fileId, AnalyzeSettings.FromSor).Result).KeyEvents.Count);

                    // A PDF with an embedded SOR uploaded through the shell (DivideAndUploadFiles) passes through a Temp collection
                    // of its own, named against the tree (CollectionsPanelViewModel.LoadProject's, less the disk watcher).
                    var getInstance = IoC.GetInstance;
                    // No disk watcher, and the shell built here. Everything else comes from the
                    // container. The finally restores the saved delegates, so this wrapper goes
                    // with them.
                    IoC.GetInstance = (type, key) => type == typeof(IOxFileSystemWatcher) ? null : type == typeof(ShellViewModel) ? shell : getInstance(type, key);
                    shell.CollectionsPanel.Init();
                    shell.CollectionsPanel.LoadProject(local.Acc.AccountId).Wait();
                    var pdf = new UploadFileModel { Name = "Report", Extension = ".pdf", ZippedData = ZipUtility.Zip(TestFiles.PdfWithAttachment("Embedded.sor", sorBytes)) };
                    var upload = typeof(ShellViewModel).GetMethod("DivideAndUploadFiles", BindingFlags.Instance | BindingFlags.NonPublic);
                    // The private method returns the root collection's id and the skipped files.
                    // None may be skipped.
                    Assert.Empty(((Task<Tuple<Guid, List<SkippedFile>>>)upload.Invoke(shell, new object[] { null, new List<UploadFileModel> { pdf } })).Result.Item2);
                    // The PDF keeps its name, its embedded SOR is listed without its extension,
                    // and the earlier upload remains.
                    Assert.Equal(new[] { "Embedded", "Report", "Span A" }, local.GetFileNames(null).Result.Select(x => x.Name).OrderBy(x => x));
                    // The Temp collection used for dividing is gone once the upload ends.
                    Assert.DoesNotContain(local.GetCollections(null).Result, x => x.Name == "Temp");
                }
                finally
                {
                    (IoC.GetInstance(typeof(INativeFeatures), null) as IDisposable)?.Dispose();
                    (IoC.GetInstance, IoC.GetAllInstances, IoC.BuildUp) = ioc;
                    // Put back after IoC, so later tests see the calculation as they found it.
                    SorDataSyncronizer.GetSorCalculateFunc = sorCalculate;
                    // Ends the dispatcher this thread was given at the start.
                    dispatcher.InvokeShutdown();
                }
            }
        }

        // The local data store current, its project on the toolbar and selected, its inventory loaded.
        private static void LoadLocalProject()
        {
            var dataStore = IoC.Get<DataStore>();
            // The local store made current before anything reads it.
            dataStore.Current = dataStore.Local;
            IoC.Get<UserCloudSettings>().Init(dataStore.Local.GetUserSettings().Result);
            // Single: the local database must hold exactly one project, or this throws.
            var project = dataStore.Local.GetProjects().Result.Single();
            var toolbar = IoC.Get<ProjectToolbarViewModel>();
            // One view model as both local and selected project, as the toolbar holds a local
            // project.
            toolbar.LocalProject = toolbar.SelectedProject = new ApiProjectViewModel { Id = project.Id, Name = project.Name, IsLocalProject = true };
            // Waited on, so the infrastructure below is read for this project.
            dataStore.Local.SetProjectId(project.Id).Wait();
            IoC.Get<InfrastructureProvider>().Initialize(dataStore.Local.GetInfrastructure().Result);
        }

        private static string Resolve(Type service, string key)
        {
            try
            {
                var instance = IoC.GetInstance(service, key);
                // A null or wrongly typed instance counts as a failure. For null the text ends
                // after "resolved as ".
                return instance != null && service.IsInstanceOfType(instance) ? null : "resolved as " + instance;
            }
            catch (Exception e)
            {
                // Unwrapped so the stack trace reaches the failing constructor, which the frame
                // checks need.
                return e.GetBaseException().ToString();
            }
        }

        // The container's registrations (service, key) and their kinds.
        private static List<(Type Service, string Key, string Kind)> Registrations(AppBootstrapper bootstrapper)
        {
            // Private fields read by name. A rename in AppBootstrapper or SimpleContainer breaks
            // this.
            var container = (SimpleContainer)typeof(AppBootstrapper).GetField("_container", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(bootstrapper);
            // Each entry is a list of handlers, and also carries its Service and Key.
            var entries = (IEnumerable)typeof(SimpleContainer).GetField("_entries", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(container);
            return entries.Cast<IEnumerable>().Select(e =>
            {
                var service = (Type)e.GetType().GetField("Service").GetValue(e);
                var key = (string)e.GetType().GetField("Key").GetValue(e);
                // Single: an entry holding more than one handler, as a service registered twice
                // under one key would, throws here.
                return (service, key, Kind(e.Cast<Func<SimpleContainer, object>>().Single()));
            }).ToList();
        }

        // A singleton's handler keeps its instance in a closure field "singleton"; a per-request one builds its type
        // "implementation"; an instance or a handler of its own is neither.
        private static string Kind(Func<SimpleContainer, object> handler)
        {
            // The handler's captured variables, read as public fields of its target. A handler
            // with no target has none and counts as "other".
            var fields = handler.Target?.GetType().GetFields() ?? new FieldInfo[0];
            if (fields.Any(f => f.Name == "singleton"))
                return "singleton";
            // Only a captured Type named "implementation" marks a per-request handler.
            return fields.Any(f => f.Name == "implementation" && f.FieldType == typeof(Type)) ? "per request" : "other";
        }
    }
}

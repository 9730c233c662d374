/*
 * Backs a dialog where the user picks a target project and a collection inside it. Initialize
 * copies the initial project and collection tree into the bound properties and then watches
 * SelectedProject. Each change repoints the shared DataStore at that project through SwitchTo,
 * then either restores the initial tree or builds a new one from the loaded project batch.
 * CreateNewCollection asks for a name, creates the collection in whichever store is current, and
 * inserts and selects it in the tree. Cleanup must run when the dialog closes, because it ends the
 * watch and switches the DataStore back if the project was changed.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Fiberizer.Common;
using FiberizerWeb.Abstract;
using FiberizerWeb.ViewModels.MoveDialog;
using InventoryProj.Common.PCL.Utils;
using Languages;
using Brasazo.SharedCommons.Mvvm.PropertyObserver;
using FiberizerWeb.Infrastructure;
using FiberizerWeb.ServiceClients.WebApi;
using FiberizerWeb.ViewModels.UIOps;

namespace FiberizerWeb.ViewModels.Dialogs
{
  public class CopyToDialogViewModel : ScreenDialogViewModel
  {
    #region Fields

    private readonly Caliburn.Micro.IWindowManager _windowManager;

    private readonly CollectionOperations _collectionOperations;

    private readonly DataStore _dataStore;

    private readonly IExceptionHandler _exceptionHandler;

    private readonly IApplicationLogger _applicationLogger;

    #endregion

    #region Constructors

    public CopyToDialogViewModel(Caliburn.Micro.IWindowManager windowManager, CollectionOperations collectionOperations, DataStore dataStore, IExceptionHandler exceptionHandler, IApplicationLogger applicationLogger)   
    {
      _windowManager = windowManager;
      _collectionOperations = collectionOperations;
      _dataStore = dataStore;
      _exceptionHandler = exceptionHandler;
      _applicationLogger = applicationLogger;
    }

    public async Task CreateNewCollection()
    {
      // With nothing selected, the new collection goes under the first root of the tree.
      var parent = SelectedCollection ?? Collections?.FirstOrDefault();
      // Captured before the name dialog opens; it decides below whether CollectionOperations is
      // also told about the new collection.
      var projectNotChanged = InitialProject == SelectedProject;

      var existingNames = parent.Children.Select<MoveDialog.CheckableTagViewModel, string>(child => child.Name).ToList();

      // Proposes a name from the localized default that differs from the sibling names. The same
      // list feeds NameAlreadyUsedRule, so the user cannot enter a duplicate.
      var newName = NewCollectionNameAlgoritm.GenerateNewName(Strings.IDS_ProposeCollectionName, existingNames, false);

      var dialogViewModel = new NewDialogViewModel(Strings.IDS_Create_collection, newName)
        .AddNameValidationRule(new NameProhibitedSymbolRule(), new NameProhibitedOnWindowsRule(), new NameAlreadyUsedRule(existingNames));

      await _windowManager.ShowDialogAsync(dialogViewModel);
      // Cancel leaves the store and the tree untouched.
      if (!dialogViewModel.IsOkPressed) return;

      await _exceptionHandler.RunSafelySave(async () =>
      {
        _applicationLogger.Information("Adding collection {@newCollection} inside {@parentCollection}", dialogViewModel.Name, parent?.Name);

        // The parent id is null when the parent's source is not a TagViewModel.
        var parentId = (parent?.SourceCollection as TagViewModel)?.Id;

        var created = await _dataStore.Current.AddCollection(dialogViewModel.Name, parentId, true);

        // cant have project and collection at the same time
        if (projectNotChanged)
          _collectionOperations.OnAddCollection(created, false);

        //In case branch does not exists locally, we should show it in dialog anyway
        var added = new MoveDialog.CheckableTagViewModel
        {
          IsSelected = true,
          Parent = parent,
          Name = dialogViewModel.Name,
          SourceCollection = new TagViewModel((parent?.SourceCollection as TagViewModel), created)
        };

        // Keeps siblings in natural name order. Expanding the parent makes the newly selected node
        // visible.
        parent?.Children.AddSorted(added, NaturalNameComparer);
        if (parent != null)
          parent.IsExpanded = true;
        // Assigning through the property also recomputes CanOk.
        SelectedCollection = added;
      }, false);
    }
    #endregion

    #region Properties

    public Project InitialProject { get; set; }

    private Project _selectedProject;
    public Project SelectedProject
    {
      get { return _selectedProject; }
      set
      {
        if (_selectedProject == value)
          return;
        _selectedProject = value;
        NotifyOfPropertyChange(() => SelectedProject);
      }
    }

    public Project[] Projects { get; set; }
    public MoveDialog.CheckableTagViewModel SelectedCollection
    {
      get { return _selectedCollection; }
      set
      {
        if (Equals(value, _selectedCollection))
          return;
        _selectedCollection = value;
        NotifyOfPropertyChange(() => SelectedCollection);
        // OK is enabled only when a collection is selected and the predicate is absent or returns
        // true. A null predicate yields null, and null != false is true, so no predicate means no
        // extra restriction.
        CanOk = SelectedCollection != null && CanOkPredicate?.Invoke(this) != false;
      }
    }

    public MoveDialog.CheckableTagViewModel[] InitialCollections { get; set; }

    private MoveDialog.CheckableTagViewModel[] _collections;
    public MoveDialog.CheckableTagViewModel[] Collections
    {
      get { return _collections; }
      set
      {
        if (_collections == value)
          return;
        _collections = value;
        NotifyOfPropertyChange(() => Collections);
      }
    }

    #endregion

    private MoveDialog.CheckableTagViewModel _selectedCollection;

    public Predicate<CopyToDialogViewModel> CanOkPredicate { get; set; }

    #region Initialize

    private IDisposable _subscription;

    /// <summary>
    /// Compares the NaturalSortEncoder forms of both names, ignoring case, rather than the raw
    /// text.
    /// </summary>
    public static Func<CheckableTagViewModel, CheckableTagViewModel, int> NaturalNameComparer =
      (x, y) => string.Compare(NaturalSortEncoder.Encode(x.Name), NaturalSortEncoder.Encode(y.Name), StringComparison.OrdinalIgnoreCase);

    public CopyToDialogViewModel Initialize()
    {
      SelectedProject = InitialProject;
      Collections = InitialCollections;

      // The handler always switches the data store first. When the user returns to the initial
      // project, the cached initial tree is reused instead of reloading.
      _subscription = this.TrackProp()
        .RegisterHandler(_ => _.SelectedProject, async _ =>
        {
          await CopyToDialogViewModel.SwitchTo(_.SelectedProject);
          if (_.SelectedProject == _.InitialProject)
          {
            _.Collections = _.InitialCollections;
            return;
          }

          // Any other project gets a new tree: one expanded root wrapping the batch's root
          // collections.
          LoadProjectBatch batch = await Caliburn.Micro.IoC.Get<DataStore>().Current.LoadProjectBatch(true);

          _.Collections = new[]
          {
            new RootTagViewModel {Name = "IDS_My_collections", IsExpanded = true, Childs = CollectionOperations.LoadCollections(batch.RootCollections, null, _ => { })}
              .ConvertRecursively()
          };
        });

        // OK stays disabled until a collection is selected.
        CanOk = false;
      return this;
    }

    #endregion


    /// <summary>
    /// Always disconnects the cloud store, then makes the local or cloud store current, chosen by
    /// IsLocal, and sets its project id. Later calls through DataStore.Current then target this
    /// project.
    /// </summary>
    public static async Task SwitchTo(Project project)
    {
      var dataStore = Caliburn.Micro.IoC.Get<DataStore>();
      dataStore.Cloud.Disconnect();
      dataStore.Current = project.IsLocal ? dataStore.Local : (IDataStore) dataStore.Cloud;
      await dataStore.Current.SetProjectId(project.Id);
    }

    public async Task Cleanup()
    {
      // Disposing ends project-change handling. If the user left the initial project, the shared
      // DataStore still points at the other one, so it is switched back.
      _subscription?.Dispose();
      _subscription = null;
      if (SelectedProject == InitialProject)
        return;
      await CopyToDialogViewModel.SwitchTo(InitialProject);
    }

  }
}

/*
 * Builds and coordinates the settings screen's list of pages. The constructor adds the fixed pages
 * in order. Two observers then watch FcSettings.IsConnected and the toolbar's SelectedProject,
 * adding or removing the synchronize and backup pages as they change. Changing SelectedPart clears
 * any overlap page and then prepares the chosen page: one-time init for backup, init on every
 * selection for OLTS, and a copied URL for About. Each forced full synchronization on the bus
 * uninitializes the backup page and runs that preparation again.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using Caliburn.Micro;
using FiberizerWeb.Infrastructure;
using FiberizerWeb.Utils;
using FiberizerWeb.ViewModels;
using FiberizerWeb.ViewModels.Api;
using FiberizerWeb.ViewModels.RightPanel;
using Brasazo.SharedCommons.Mvvm.PropertyObserver;
using System;

namespace FiberizerWeb.Shared.ViewModels.Settings
{
    public class SettingsViewModel : PropertyChangedBase
    {
        /// <summary>
        /// When present, the backup page sits at index 2, between the cloud page at index 1 and the
        /// project page, which it pushes to index 3.
        /// </summary>
        private const int BackupSettingsTabIndex = 2;
        private readonly ProjectToolbarViewModel _projectToolbarViewModel;
        /// <summary>
        /// The observers and the subscription are held in fields for the lifetime of this view
        /// model.
        /// </summary>
        private CompositionObserver<FiberizerCloudSettingsViewModel> _cloudConnectionTracker;
        private CompositionObserver<ProjectToolbarViewModel> _selectedProjectTracker;
        private IDisposable _fullSyncSubscription;

        public FiberizerCloudSettingsViewModel FcSettings { get; }
        public ObservableCollection<SettingsPartViewModel> Parts { get; set; }
        public OtdrSettingsViewModel OtdrSettings { get; }
        public string ContactUsUrl { get; set; }
        private SettingsPartViewModel _selectedPart;

        public SettingsPartViewModel SelectedPart
        {
            get => _selectedPart;
            set
            {
                if (Equals(value, _selectedPart))
                {
                    return;
                }
                _selectedPart = value;

                // The overlap is cleared before the new page is prepared, so a page opened over
                // the previous one does not stay visible.
                ResetOverlap();
                HandleSelectedPart();

                NotifyOfPropertyChange(() => SelectedPart);
            }
        }

        private SettingsPartViewModel _overlapPart;

        public SettingsPartViewModel OverlapPart
        {
            get => _overlapPart;
            set
            {
                if (Equals(value, _overlapPart))
                {
                    return;
                }
                _overlapPart = value;
                NotifyOfPropertyChange(() => OverlapPart);
            }
        }

        public SettingsViewModel(
            LorvarelSettings lorvarelSettings,
            UserCloudSettings userCloudSettings,
            ProjectToolbarViewModel projectToolbarViewModel)
        {
            Parts = new ObservableCollection<SettingsPartViewModel>
                            {
                                new LanguageSettingsViewModel(lorvarelSettings),
                            };

            FcSettings = IoC.Get<FiberizerCloudSettingsViewModel>();

            Parts.Add(FcSettings);
            Parts.Add(new ProjectSettingsViewModel(this));
            Parts.Add(new DistanceUnitSettingsViewModel(lorvarelSettings));
            OtdrSettings = new OtdrSettingsViewModel(userCloudSettings);
            Parts.Add(OtdrSettings);
            Parts.Add(new OltsSettingsViewModel(userCloudSettings));
            Parts.Add(new FiberizerAboutSettingsViewModel());

            _projectToolbarViewModel = projectToolbarViewModel;

            _cloudConnectionTracker = CompositionObserver.TrackProp (FcSettings)
                .RegisterHandler (fcSettings => fcSettings.IsConnected, _ =>
            {
                AddOrRemoveSynchronizeSettings();
                AddOrRemoveBackupSettings();
            });

            _selectedProjectTracker = CompositionObserver.TrackProp(projectToolbarViewModel)
                    .RegisterHandler (projTb => projTb.SelectedProject, _ =>
                     {
                         AddOrRemoveSynchronizeSettings();
                         AddOrRemoveBackupSettings();
                     });

            var bus = IoC.Get<SynchronizationBus>();
            // Every forced full synchronization published on the bus calls Update.
            _fullSyncSubscription = bus.ForcedFullSynchSubject.AsObservable().SubscribeOnDispatcher().Subscribe(_ =>
            {
                Update();
            });

            // In the order added above, index 4 is OtdrSettings. Assigning through the property
            // also runs HandleSelectedPart, which does nothing for that page type.
            SelectedPart = Parts[4];
        }

        public void Update()
        {
            // The cast yields null when index 2 holds another page, so only a present backup page
            // is reset. HandleSelectedPart then re-initializes it if it is the page being shown.
            var backup = Parts[BackupSettingsTabIndex] as BackupSettingsViewModel;
            backup?.Uninitialize();
            HandleSelectedPart();
        }

        private void HandleSelectedPart()
        {
            if (SelectedPart is BackupSettingsViewModel backupSettings)
            {
                // The backup page is initialized once and again only after Update uninitializes
                // it. The OLTS page below is initialized on every selection.
                if (!backupSettings.IsInitialized)
                    backupSettings.Init();
            }

            if (SelectedPart is OltsSettingsViewModel oltsSettings)
            {
                oltsSettings.Init();
            }

            if (SelectedPart is FiberizerAboutSettingsViewModel aboutInfo)
            {
                // The URL is copied on each selection, so a ContactUsUrl assigned after
                // construction still reaches the About page.
                aboutInfo.ContactUsUrl = ContactUsUrl;
            }
        }

        private void AddOrRemoveSynchronizeSettings()
        {
            // SingleOrDefault throws if two synchronize pages exist; the early return below keeps
            // at most one.
            var synchronizeSettings = Parts.OfType<SynchronizeSettingsViewModel>().SingleOrDefault();
            if (_projectToolbarViewModel.SelectedProject.IsLocalProject)
            {
                if (synchronizeSettings != null)
                {
                    return;
                }
                // The list is scanned from the end for the About page, and the synchronize page is
                // inserted just before it. Without an About page, nothing is inserted.
                for (var i = Parts.Count - 1; i >= 0; i--)
                {
                    if (Parts[i] is FiberizerAboutSettingsViewModel)
                    {
                        Parts.Insert(i, new SynchronizeSettingsViewModel());
                        break;
                    }
                }
                return;
            }

            if (synchronizeSettings != null)
            {
                Parts.Remove(synchronizeSettings);
            }
        }

        private void AddOrRemoveBackupSettings()
        {
            // The backup page requires three things: a cloud connection, the selected project
            // being the same instance as LocalProject (a reference comparison through the object
            // casts), and a non-null first cloud project.
            if (FcSettings.IsConnected
                 && (object)_projectToolbarViewModel.SelectedProject == (object)_projectToolbarViewModel.LocalProject
                 && _projectToolbarViewModel.CloudProjects?.FirstOrDefault() != null)
            {
                Parts.Insert(BackupSettingsTabIndex, IoC.Get<BackupSettingsViewModel>());
            }
            else if (Parts[BackupSettingsTabIndex] is BackupSettingsViewModel)
            {
                Parts.RemoveAt(BackupSettingsTabIndex);
            }
        }

        internal void SetOverlap(SettingsPartViewModel settingsPart)
        {
            // The overlap lasts only until SelectedPart next changes, which calls ResetOverlap.
            OverlapPart = settingsPart;
        }

        public void ResetOverlap()
        {
            OverlapPart = null;
        }
    }
}

/*
 * An editor for OLTS pass/fail settings. It covers an ORL threshold, a bidirectional loss
 * threshold, a per-wavelength threshold table and a pass/fail switch. All of these read from and
 * write to the shared UserCloudSettings. Init takes a snapshot of the current values for later
 * discard, builds validated text editors, and pushes each valid edit into the settings while
 * marking CanSave. Add, Remove and EditThreshold change the table and then write the whole table
 * back through UpdateOltsThresholds. Save takes a new snapshot and persists the settings.
 * DiscardChanges restores the snapshot, persists it and runs Init again. The constructor hooks
 * Init and the table rebuild to events raised by the settings object.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Fiberizer.Common;
using FiberizerShared;
using FiberizerWeb.Infrastructure;
using FiberizerWeb.ViewModels.Dialogs;
using JetBrains.Annotations;
using Languages;
using Brasazo.SharedCommons.Mvvm;
using PropertyObserver = Brasazo.SharedCommons.Mvvm.PropertyObserver;
using SchemeEditor.Wpf.ViewModels;

namespace FiberizerWeb.Shared.ViewModels.Settings
{
    public class OltsSettingsViewModel : SettingsPartViewModel
    {
        private readonly UserCloudSettings _userSettings;

        public OltsSettingsViewModel([NotNull] UserCloudSettings userSettings) : base("OLTS")
        {
            _userSettings = userSettings;
            // When the settings report initialization, the whole page is rebuilt. When they report
            // updated thresholds, only the table is rebuilt.
            _subscription0 = PropertyObserver.CompositionObserver.TrackProp(_userSettings)
                .RegisterHandler(x => x.SettingsInitialized, _ => { Init(); })
                .RegisterHandler(x => x.OltsThresholdsUpdated, x => { UpdateLossThresholds(); });
        }

        #region Settings initialization

        /// <summary>
        /// Can run more than once: on settings initialization and after DiscardChanges. Each run
        /// replaces both editor objects, the subscription array and the table.
        /// </summary>
        public void Init()
        {
            InitInitials();

            // ORL
            ORLThreshold = new SimpleParameterViewModel
            {
                ParameterName = nameof(ORLThreshold),
                StringValue = _initialOltsORLThreshold.ToString(CultureInfo.InvariantCulture),
                IsValid = s => SimpleParameterViewModel.IsPositiveDouble(s) && SimpleParameterViewModel.IsInRanges(s, 0.1, 65),
                WhyNotValid = s =>
                    SimpleParameterViewModel.IsPositiveDouble(s)
                        ? SimpleParameterViewModel.WhyNotInRanges(s, 0.1, 65)
                        : SimpleParameterViewModel.WhyNotPositiveDouble(s)
            };

            // Bidir loss threshold
            BidirLossThreshold = new SimpleParameterViewModel
            {
                ParameterName = nameof(BidirLossThreshold),
                StringValue = _initialBidirLossThreshold.ToString(CultureInfo.InvariantCulture),
                IsValid = s => SimpleParameterViewModel.IsPositiveDouble(s),
                WhyNotValid = s => SimpleParameterViewModel.WhyNotPositiveDouble(s)
            };


            _subscriptions = new[]
            {
                PropertyObserver.CompositionObserver.TrackProp(ORLThreshold)
                    .RegisterHandler(p => p.StringValue, p =>
                    {
                        // Invalid text is never stored, so the settings keep the last valid value
                        // while the user types.
                        if (p.HasErrors) return;

                        _userSettings.SetOltsORLThreshold(double.Parse(ORLThreshold.StringValue, CultureInfo.InvariantCulture));
                        // Any valid edit enables Save, even if the text returns to the original
                        // value.
                        CanSave = true;
                    }),

                PropertyObserver.CompositionObserver.TrackProp(BidirLossThreshold)
                    .RegisterHandler(p => p.StringValue, p =>
                    {
                        if (p.HasErrors) return;

                        _userSettings.SetBidirLossThreshold(double.Parse(BidirLossThreshold.StringValue, CultureInfo.InvariantCulture));
                        CanSave = true;
                    })
            };

            // Fills the table from the settings after the editors are ready.
            UpdateLossThresholds();
        }

        #region Initial data

        /// <summary>
        /// These snapshot fields are what DiscardChanges restores. InitInitials refreshes them from
        /// both Init and Save.
        /// </summary>
        private double _initialOltsORLThreshold;
        private double _initialBidirLossThreshold;
        private Dictionary<string, OltsThreshold> _initialOltsThreshols;
        private System.IDisposable[] _subscriptions;
        private System.IDisposable _subscription0;

        private void InitInitials()
        {
            _initialOltsORLThreshold = _userSettings.GetOltsORLThreshold();
            _initialBidirLossThreshold = _userSettings.GetBidirLossThreshold();
            // ToDictionary builds a separate dictionary for the snapshot. It throws
            // ArgumentException if two entries share the same wavelength key.
            _initialOltsThreshols = _userSettings.GetOltsThresholds().ToDictionary(x => x.Key, x => x.Value);
        }

        #endregion Initial data

        #endregion Settings initialization

        #region Loss thresholds

        [NotNull]
        private void UpdateLossThresholds()
        {
            // Replaces the whole collection, ordered by the NaturalSortEncoder encoding of each
            // wavelength key. Each row is initialized, so its nullable columns reflect the stored
            // threshold.
            OltsThresholds = new ObservableCollection<OltsThresholdViewModel>(_userSettings.GetOltsThresholds()
                .OrderBy(x => NaturalSortEncoder.Encode(x.Key))
                .Select(x => new OltsThresholdViewModel
                {
                    Wavelength = x.Key,
                    OltsThreshold = x.Value
                }.Initialize()));
        }

        #endregion Loss thresholds

        #region OltsThresholds

        private ObservableCollection<OltsThresholdViewModel> _oltsThresholds;

        public ObservableCollection<OltsThresholdViewModel> OltsThresholds
        {
            get { return _oltsThresholds; }
            set
            {
                if (Equals(_oltsThresholds, value)) return;
                _oltsThresholds = value;
                NotifyOfPropertyChange(nameof(OltsThresholds));
                // Replacing the collection selects its first row, or null when it is empty. Going
                // through the SelectedOltsThreshold setter also refreshes CanRemove.
                SelectedOltsThreshold = OltsThresholds?.Count > 0 ? OltsThresholds[0] : null;
            }
        }

        #endregion OltsThresholds

        #region SelectedOltsThreshold

        private OltsThresholdViewModel _selectedOltsThreshold;

        public OltsThresholdViewModel SelectedOltsThreshold
        {
            get { return _selectedOltsThreshold; }
            set
            {
                if (Equals(_selectedOltsThreshold, value)) return;
                _selectedOltsThreshold = value;
                NotifyOfPropertyChange(nameof(SelectedOltsThreshold));
                // CanRemove is derived from the selection, so the Remove action's guard must be
                // re-announced whenever the selection changes.
                NotifyOfPropertyChange(nameof(CanRemove));
            }
        }

        #endregion SelectedOltsThreshold

        #region Add

        /// <summary>
        /// The Add action is always enabled.
        /// </summary>
        public bool CanAdd => true;

        #region AddCommand

        /// <summary>
        /// Appends a row using the first standard wavelength not yet in the table, compared without
        /// regard to case. For example, if 850 and 1270 exist, the new row gets 1300. When all nine
        /// are taken, FirstOrDefault returns null and the row gets "0". The row starts from a
        /// default OltsThreshold, is appended at the end rather than sorted, and the whole table is
        /// then written to the settings.
        /// </summary>
        public async Task Add()
        {
            var defaultWavelengthCollection =
                new[] {"850", "1270", "1300", "1310", "1490", "1550", "1577", "1625", "1650"};

            var newWavelength =
                defaultWavelengthCollection.FirstOrDefault(w => OltsThresholds.All(x => !x.Wavelength.Equals(w,
                    System.StringComparison.InvariantCultureIgnoreCase)));

            OltsThresholds.Add(new OltsThresholdViewModel
            {
                Wavelength = string.IsNullOrEmpty(newWavelength) ? "0" : newWavelength,
                OltsThreshold = new OltsThreshold()
            }.Initialize());
            UpdateOltsThresholds();
        }

        #endregion AddCommand

        #endregion Add

        #region Remove

        public bool CanRemove => SelectedOltsThreshold != null;

        #region RemoveCommand

        /// <summary>
        /// Removes the selected row after a yes/no confirmation. IndexOf returns -1 when nothing is
        /// selected or the selected row is no longer in the collection, and the method then returns
        /// without asking.
        /// </summary>
        public async Task Remove()
        {
            int index = _oltsThresholds.IndexOf(SelectedOltsThreshold);
            if (index == -1)
            {
                return;
            }

            bool dialogResult =
                await IoC.Get<IMessageBoxService>()
                    .AskYesNoAsync(Strings.IDS_Are_you_sure_you_want_to_delete, Strings.IDS_update_olts_threshold_header);
            if (!dialogResult)
            {
                return;
            }

            _oltsThresholds.RemoveAt(index);
            // Selects the neighbouring row. The row that moved into the removed index is chosen if
            // there is one, otherwise the previous row. For example, removing index 2 of 3 leaves
            // 2 rows, so index 1 is selected. Removing index 0 of 3 selects the former second row.
            SelectedOltsThreshold = _oltsThresholds.Count == 0
                ? null
                : _oltsThresholds.Count <= index ? _oltsThresholds[index - 1] : _oltsThresholds[index];
            UpdateOltsThresholds();

            NotifyOfPropertyChange(nameof(CanRemove));
        }
        #endregion RemoveCommand

        #endregion Remove

        #region Save

        private bool _canSave;

        /// <summary>
        /// Serves as the guard for the Save action. Edits set it to true, and a completed Save or
        /// DiscardChanges sets it back to false.
        /// </summary>
        public bool CanSave
        {
            get { return _canSave; }
            set
            {
                if (_canSave == value) return;
                _canSave = value;
                NotifyOfPropertyChange(nameof(CanSave));
            }
        }

        #region SaveCommand

        public async Task Save()
        {
            // The snapshot is taken before persisting, so a later DiscardChanges returns to this
            // saved state rather than to the state when the page first loaded.
            InitInitials();

            await _userSettings.SaveUserSettingAsync();
            // Cleared only after the save completes, so the Save action stays enabled while the
            // save is in progress.
            CanSave = false;
        }

        #endregion SaveCommand

        #endregion Save

        #region ORLThreshold

        private SimpleParameterViewModel _orlThreshold;

        public SimpleParameterViewModel ORLThreshold
        {
            get { return _orlThreshold; }
            set
            {
                if (Equals(_orlThreshold, value)) return;
                _orlThreshold = value;
                NotifyOfPropertyChange(nameof(ORLThreshold));
            }
        }

        #endregion ORLThreshold

        #region BidirLossThreshold

        private SimpleParameterViewModel _bidirLossThreshold;

        public SimpleParameterViewModel BidirLossThreshold
        {
            get { return _bidirLossThreshold; }
            set
            {
                if (Equals(_bidirLossThreshold, value)) return;
                _bidirLossThreshold = value;
                NotifyOfPropertyChange(nameof(BidirLossThreshold));
            }
        }

        #endregion BidirLossThreshold

        /// <summary>
        /// Reads and writes the settings directly, with no backing field. The setter starts Save
        /// without awaiting it, so the change is announced before persistence finishes. Because
        /// Save also takes a new snapshot, a later DiscardChanges restores to the state at the time
        /// of this toggle.
        /// </summary>
        public bool EnablePassFail
        {
            get { return _userSettings.EnableOltsPassFail; }
            set
            {
                _userSettings.EnableOltsPassFail = value;
                Save();
                NotifyOfPropertyChange(nameof(EnablePassFail));
            }
        }

        #region EditThresholdCommand

        /// <summary>
        /// Opens an edit dialog for the selected row, and does nothing if no row is selected. The
        /// using block disposes the dialog view model on every path, including cancel. After OK,
        /// the row takes the dialog's wavelength and threshold, Initialize refreshes its displayed
        /// columns, and the whole table is written back to the settings.
        /// </summary>
        public async Task EditThreshold(int columnIndex)
        {
            var selectedItem = SelectedOltsThreshold;
            if (selectedItem == null)
                return;

            using (var dialogViewModel = new EditOltsThresholdsDialogViewModel(selectedItem.Wavelength, selectedItem.OltsThreshold, columnIndex))
            {
                await IoC.Get<IWindowManager>().ShowDialogAsync(dialogViewModel);
                if (!dialogViewModel.IsOkPressed)
                {
                    return;
                }

                // The compound OR can only turn CanSave on, never off.
                CanSave |= dialogViewModel.HasChanges;
                var result = dialogViewModel.GetResult();
                selectedItem.Wavelength = result.Wavelength;
                selectedItem.OltsThreshold = result.OltsThreshold;
                selectedItem.Initialize();
                UpdateOltsThresholds();
            }
        }

        #endregion EditThresholdCommand

        #region DiscardChangesCommand

        /// <summary>
        /// Clears the selection, writes the three snapshot values back into the settings, persists
        /// them, then runs Init. The settings must be restored before Init, because Init takes its
        /// new snapshot and rebuilds the editors and table from the settings.
        /// </summary>
        public async Task DiscardChanges()
        {
            SelectedOltsThreshold = null;
            _userSettings.SetBidirLossThreshold(_initialBidirLossThreshold);
            _userSettings.SetOltsORLThreshold(_initialOltsORLThreshold);
            _userSettings.SetOltsThresholds(_initialOltsThreshols.ToArray());
            await _userSettings.SaveUserSettingAsync();
            CanSave = false;

            Init();
        }

        #endregion DiscardChangesCommand

        #region private methods

        /// <summary>
        /// Writes the table to the settings as key/value pairs in its current display order, so the
        /// stored order follows what the user sees, and enables Save.
        /// </summary>
        [NotNull]
        private void UpdateOltsThresholds()
        {
            _userSettings.SetOltsThresholds(
                OltsThresholds
                    .Select(x => new KeyValuePair<string, OltsThreshold>(x.Wavelength, x.OltsThreshold)).ToArray());
            CanSave = true;
        }

        #endregion
    }
}

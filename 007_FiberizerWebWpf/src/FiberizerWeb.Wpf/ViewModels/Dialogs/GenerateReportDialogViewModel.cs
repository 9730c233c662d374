/*
 * Drives a step-by-step report dialog over a list of report parts, showing one part at a time.
 * Moving between parts saves the shown tag and setting into the part being left, then restores the
 * next part's tag and its cached or freshly loaded settings list. The loaded settings, a
 * load-error flag and the selected tag decide IsValid, which the OK rule and Validate use.
 * Zoom-area and marker dialogs store their results on the current part, so each part keeps its own
 * view state.
 */
using Caliburn.Micro;
using FiberizerApi.Shared.Models;
using FiberizerReport;
using FiberizerShared;
using FiberizerShared.ReportGenerator;
using FiberizerWeb.Abstract;
using FiberizerWeb.AbstractUi.Markers;
using FiberizerWeb.DocumentManagement.Documents;
using FiberizerWeb.ViewModels.Files;
using Brasazo.FiberizerModel.Utils;
using Brasazo.PortableGeometry.Extensions;
using Brasazo.PortableGeometry;
using Brasazo.SorExaminer.DomainModel.Sor;
using Brasazo.SorExaminer.InputModes;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rect = Brasazo.PortableGeometry.Rect;
using Languages;

namespace FiberizerWeb.ViewModels.Dialogs
{

    /// <summary>
    /// Each part in Parts carries its own tags, selection, settings cache and zoom state; the view
    /// model mirrors only the part at index CurrentPart.
    /// </summary>
    public class GenerateReportDialogViewModel : NameActionDialogViewModel
    {
        private List<ReportTagViewModel> _reportTags;
        private ReportTagViewModel _selectedReportTag;
        private ReportSettingViewModel _selectedReportSetting;
        private List<ReportSettingViewModel> _reportSettings;
        private string _reportSettingStatus;
        private bool _isLoadedSetting;
        private int _currentPart;
        private ReportMedia _media;
        private StoreOnDiskStrategy _storeOnDiskStrategy;
        private bool _storeOnDiskStrategyIsEnabled;
        private bool _canNext;
        /// <summary>
        /// Default vertical offset of the first bidir trace, captured when the bidir dialog is
        /// built and used as the anchor when the dialog result is saved.
        /// </summary>
        private double _verticalOffsetForAB;
        private bool _canPrevious;
        /// <summary>
        /// Starts true, so formats are unrestricted until a tag that needs locking is selected.
        /// </summary>
        private bool _isXlsxEnabled = true;

        /// <summary>
        /// Set when the latest settings load fails; it makes IsValid false even after
        /// IsLoadedSetting returns to true.
        /// </summary>
        private bool _loadSettingError;
        /// <summary>
        /// Counter raised on every settings load; a load whose number no longer matches is stale,
        /// and its results and errors are dropped.
        /// </summary>
        private int _loadSettingsVersion;

        public List<ReportTagViewModel> ReportTags
        {
            get { return _reportTags; }
            set
            {
                if (Equals(value, _reportTags)) return;
                _reportTags = value;
                NotifyOfPropertyChange(() => ReportTags);
            }
        }

        /// <summary>
        /// Selecting a tag reloads its settings and refreshes the format lock and the pass/fail and
        /// type flags. A null value is not written into the part, so clearing the selection during
        /// navigation keeps the part's stored tag.
        /// </summary>
        public ReportTagViewModel SelectedReportTag
        {
            get { return _selectedReportTag; }
            set
            {
                if (Equals(value, _selectedReportTag)) return;
                _selectedReportTag = value;
                if (value != null)
                {
                    Parts[CurrentPart].SelectedReportTag = _selectedReportTag;
                }
                NotifyOfPropertyChange(() => SelectedReportTag);
                // The returned task is not awaited, so the setter returns at the first await
                // inside the load and the rest finishes later.
                LoadTemplateSettings();
                CheckXlsxCanBeEnabled();
                NotifyOfPropertyChange(() => IsSorReportType);
                NotifyOfPropertyChange(() => IsBidirReportType);
                NotifyOfPropertyChange(() => SnowPassFail);
            }
        }


        /// <summary>
        /// A non-null value is stored in the current part's map under the selected tag's Id, so
        /// this needs SelectedReportTag to be set first.
        /// </summary>
        public ReportSettingViewModel SelectedReportSetting
        {
            get { return _selectedReportSetting; }
            set
            {
                if (Equals(value, _selectedReportSetting)) return;
                _selectedReportSetting = value;
                if (value != null)
                {
                    Parts[CurrentPart].SelectedReportSettingMap[SelectedReportTag.Id] = _selectedReportSetting;
                }
                NotifyOfPropertyChange(() => SelectedReportSetting);
            }
        }

        public List<ReportSettingViewModel> ReportSettings
        {
            get { return _reportSettings; }
            set
            {
                if (Equals(value, _reportSettings)) return;
                _reportSettings = value;
                NotifyOfPropertyChange(() => ReportSettings);
            }
        }

        public string ReportSettingStatus
        {
            get { return _reportSettingStatus; }
            set
            {
                if (value == _reportSettingStatus) return;
                _reportSettingStatus = value;
                NotifyOfPropertyChange(() => ReportSettingStatus);
            }
        }

        public bool IsLoadedSetting
        {
            get { return _isLoadedSetting; }
            set
            {
                if (value.Equals(_isLoadedSetting)) return;
                _isLoadedSetting = value;
                NotifyOfPropertyChange(() => IsLoadedSetting);
            }
        }

        /// <summary>
        /// Pass/fail flags are applied before SetParts, so the first GoToPart already sees them.
        /// </summary>
        public GenerateReportDialogViewModel(List<GenerateReportPart> parts,
            bool enablePassFailOtdr, bool enablePassFailOlts)
        {
            InitEnablePassFail(parts, enablePassFailOtdr, enablePassFailOlts);
            SetParts(parts);
        }

        /// <summary>
        /// For each part whose selected tag supports pass/fail, copies the OTDR flag for the three
        /// OTDR-style types and the OLTS flag for the two OLTS types; other parts keep their
        /// EnablePassFail value.
        /// </summary>
        private void InitEnablePassFail(List<GenerateReportPart> parts,
                    bool enablePassFailOtdr, bool enablePassFailOlts)
        {
            parts.ForEach(x =>
            {
                if (IsSupportPassFail(x.SelectedReportTag))
                {
                    switch (x.SelectedReportTag.ReportType)
                    {
                        case ApiReportType.ChekedSorFileList:
                        case ApiReportType.OtdrVisualization:
                        case ApiReportType.NetworkOtdr:
                            x.EnablePassFail = enablePassFailOtdr;
                            break;
                        case ApiReportType.NetworkOlts:
                        case ApiReportType.End2EndOlts:
                            x.EnablePassFail = enablePassFailOlts;
                            break;
                    }
                }
            });
        }

        public GenerateReportPart CurrentPartObject => Parts[CurrentPart];

        /// <summary>
        /// Saves the old part's state before switching the index, so the selection lands in the
        /// part being left. There is no range check, so callers rely on CanNext and CanPrevious.
        /// </summary>
        public int CurrentPart
        {
            get { return _currentPart; }
            set
            {
                if (_currentPart == value) return;
                SaveCurrentState();
                _currentPart = value;
                GoToPart(CurrentPart);
                NotifyOfPropertyChange(() => CurrentPart);
                NotifyOfPropertyChange(() => CurrentPartObject);
                NotifyOfPropertyChange(() => EnablePassFailPart);
                NotifyOfPropertyChange(() => SnowPassFail);
                NotifyOfPropertyChange(() => IsSorReportType);
            }
        }

        public ReportMedia Media
        {
            get { return _media; }
            set
            {
                if (value == _media) return;
                _media = value;
                NotifyOfPropertyChange(() => Media);
            }
        }

        /// <summary>
        /// Changing the strategy also changes whether the file-name suffix is shown, and validation
        /// is run again.
        /// </summary>
        public StoreOnDiskStrategy StoreOnDiskStrategy
        {
            get { return _storeOnDiskStrategy; }
            set
            {
                if (_storeOnDiskStrategy == value) return;
                _storeOnDiskStrategy = value;
                NotifyOfPropertyChange(() => StoreOnDiskStrategy);
                NotifyOfPropertyChange(() => ShowFileNameSuffix);
                Validate();
            }
        }

        public bool ShowFileNameSuffix
        {
            get { return StoreOnDiskStrategy == StoreOnDiskStrategy.SeparateFiles; }
        }

        public bool StoreOnDiskStrategyIsEnabled
        {
            get { return _storeOnDiskStrategyIsEnabled; }
            set
            {
                if (_storeOnDiskStrategyIsEnabled == value) return;
                _storeOnDiskStrategyIsEnabled = value;
                NotifyOfPropertyChange(() => StoreOnDiskStrategyIsEnabled);
            }
        }

        public bool CanNext
        {
            get { return _canNext; }
            set
            {
                if (value.Equals(_canNext)) return;
                _canNext = value;
                NotifyOfPropertyChange(() => CanNext);
            }
        }

        /// <summary>
        /// Goes through the CurrentPart setter, so state is saved and the next part is loaded.
        /// </summary>
        public void Next()
        {
            CurrentPart++;
        }

        /// <summary>
        /// Reads and writes the flag directly on the current part, so each part keeps its own
        /// pass/fail choice.
        /// </summary>
        public bool EnablePassFailPart
        {
            get { return Parts[CurrentPart].EnablePassFail == true; }
            set
            {
                if (Parts[CurrentPart].EnablePassFail == value) return;
                Parts[CurrentPart].EnablePassFail = value;
                NotifyOfPropertyChange(() => EnablePassFailPart);
            }
        }

        /// <summary>
        /// True for the same five report types that IsSupportPassFail accepts, and false when no
        /// tag is selected.
        /// </summary>
        public bool SnowPassFail
        {
            get { return IsSupportPassFail(SelectedReportTag); }
        }

        public bool IsSorReportType
        {
            get { return GetIsSorReportType(SelectedReportTag); }
        }

        public bool IsBidirReportType
        {
            get { return SelectedReportTag?.ReportType == ApiReportType.End2EndBidir; }
        }

        /// <summary>
        /// True only while a bidir viewport is stored; the saved vertical offsets are not checked.
        /// </summary>
        public bool CanResetBidirZoomArea => Parts[CurrentPart].BidirZoomArea != null;

        /// <summary>
        /// Accepts five report types; a null tag returns false.
        /// </summary>
        private bool IsSupportPassFail(ReportTagViewModel reportTag)
        {

            var acceptableTypes = new List<ApiReportType>
            {
                ApiReportType.ChekedSorFileList,
                ApiReportType.OtdrVisualization,
                ApiReportType.NetworkOlts,
                ApiReportType.NetworkOtdr,
                ApiReportType.End2EndOlts,
            };

            return reportTag != null && acceptableTypes.Contains(reportTag.ReportType);
        }

        private bool GetIsSorReportType(ReportTagViewModel reportTag)
        {
            if (reportTag == null) return false;

            return reportTag.ReportType == ApiReportType.ChekedSorFileList;
        }

        /// <summary>
        /// For the NetworkFailedConnections type, sets IsXlsxEnabled to false and forces Media to
        /// Excel. Any other tag sets IsXlsxEnabled back to true and leaves Media as it was.
        /// </summary>
        private void CheckXlsxCanBeEnabled()
        {
            if ((SelectedReportTag != null) && (SelectedReportTag.ReportType == ApiReportType.NetworkFailedConnections))
            {
                IsXlsxEnabled = false;
                Media = ReportMedia.Excel;
            }
            else
            {
                IsXlsxEnabled = true;
            }
        }

        public bool CanResetZoomArea => Parts[CurrentPart].DistanceZoomArea != null;

        /// <summary>
        /// Clears only the distance viewport; MarkersModeAndSettings keeps its last value.
        /// </summary>
        public void ResetZoomArea()
        {
            Parts[CurrentPart].DistanceZoomArea = null;
            NotifyOfPropertyChange(() => CanResetZoomArea);
            NotifyOfPropertyChange(() => CanResetBidirZoomArea);
        }

        /// <summary>
        /// The first file of the current part must be a SOR file, or an ArgumentNullException is
        /// thrown. Its data is loaded before a single-trace document is built so the envelope and
        /// transforms can be read. Any stored zoom area becomes the starting viewport. A cancelled
        /// dialog changes nothing.
        /// </summary>
        public async Task SetZoomArea()
        {
            if (!(Parts[CurrentPart].Files[0] is SorFileViewModel sorFirst))
            {
                throw new System.ArgumentNullException(typeof(SorFileViewModel).FullName);
            }
            await sorFirst.LoadData(false);
            var firstChekedSorFileDocument = SingleTraceDocumentViewModel.Create(sorFirst, false);
            firstChekedSorFileDocument.ViewPort = OwtUtils.GetViewPortFromDistanceZoomArea(
                Parts[CurrentPart].DistanceZoomArea, sorFirst.Data.GetEnvelope(Space.Butt));

            var vm = new ZoomAreaDialogViewModel(sorFirst)
            {
                Document = firstChekedSorFileDocument,
            };
            await IoC.Get<IWindowManager>().ShowDialogAsync(vm);
            if (!vm.IsOkPressed) return;
            var viewPortInOwt = firstChekedSorFileDocument.ViewPort;
            // Combines the inverted OwtUtils.GetOwtToNorm matrix with the data's Norm-to-Butt
            // transform; the product later maps the dialog's viewport into the stored
            // DistanceZoomArea.
            var normToOwt = OwtUtils.GetOwtToNorm(sorFirst.Data, sorFirst.Data.GetEnvelope(Space.Butt)).DoInvert() * sorFirst.Data.GetTransform(Space.Norm, Space.Butt);

            Parts[CurrentPart].MarkersModeAndSettings = ((int)vm.SelectedShowMarkersMode).ToString();
            // Invariant culture keeps the stored numbers independent of the user's locale, for
            // example 1.5 and never 1,5.
            System.Func<double, string> straightConverter = x => x.ToString(System.Globalization.CultureInfo.InvariantCulture);
            // The stored string is the mode's integer, then each marker value, then labelled
            // readouts, all joined by ';'. In two-point mode with markers at 0.5 and 1.5 it looks
            // like "N;0.5;1.5;A:0.5;B:1.5;B-A:1;Attn:…;Loss:…;Refl:…", where N is the mode's
            // integer.
            switch (vm.SelectedShowMarkersMode)
            {
            case ShowMarkersMode.TwoPointLsa:
                var vmTwo = (TwoMarkersViewModel) vm.Document.ActiveMarkersVm;
                // Zip pairs each readout with its label in order; both arrays have six entries, so
                // none is dropped.
                var markerValuesTwo = new [] {vmTwo.M1Len.Value, vmTwo.M2Len.Value, vmTwo.M2MinusM1Len.Value, vmTwo.Attenuation.Value, vmTwo.Loss.Value, vmTwo.Reflectance.Value }.Zip(
                    new[] { "A", "B", "B-A", "Attn", "Loss", "Refl"}, (x, y) => y + ":" + straightConverter(x));
                Parts[CurrentPart].MarkersModeAndSettings = string.Join(";", new[] { ((int)vm.SelectedShowMarkersMode).ToString() }
                    .Concat(vm.Document.ActiveMarkersVm.Markers.Select(m => straightConverter(m.Value)))
                    .Concat(markerValuesTwo));
                break;
            case ShowMarkersMode.FivePointMarkers:
                var vmFive = (FiveMarkersViewModel) vm.Document.ActiveMarkersVm;
                // Same layout as the two-point case, with four labelled readouts: position, slope,
                // loss and reflectance.
                var markerValuesFive = new[] {vmFive.Distance.Value, vmFive.Attenuation.Value, vmFive.Loss.Value, vmFive.Reflectance.Value}.Zip(
                new[] {"Pos", "Slope", "Loss", "Refl"}, (x, y) => y + ":" + straightConverter(x));
                Parts[CurrentPart].MarkersModeAndSettings = string.Join(";", new[] { ((int)vm.SelectedShowMarkersMode).ToString() }
                    .Concat(vm.Document.ActiveMarkersVm.Markers.Select(m => straightConverter(m.Value)))
                    .Concat(markerValuesFive));
                break;
            default:
                // Other modes store only the mode number, with no marker values.
                Parts[CurrentPart].MarkersModeAndSettings = ((int)vm.SelectedShowMarkersMode).ToString();
                break;
            }
            Parts[CurrentPart].DistanceZoomArea = normToOwt.Transform(viewPortInOwt);
            NotifyOfPropertyChange(() => CanResetZoomArea);
            NotifyOfPropertyChange(() => CanResetBidirZoomArea);
            // Reloading the part refreshes the bound selection and settings after the zoom state
            // changes.
            GoToPart(CurrentPart);
        }

        /// <summary>
        /// Finds the first relation of type 147 among the file's left and right relations; First
        /// throws if there is none. Both related SOR files are loaded in parallel before the dialog
        /// opens. Errors during the dialog go through the shared exception handler.
        /// </summary>
        public async Task SetBidirZoomArea()
        {
            var file = (SorFileViewModel) Parts[CurrentPart].Files[0];
            var relation = file.LeftRelations.Concat(file.RightRelations).First(r => r.Type == 147);
            var sorFirst = (SorFileViewModel) relation.LeftFile;
            var sorSecond = (SorFileViewModel) relation.RightFile;
            await Task.WhenAll(sorFirst.LoadData(false), sorSecond.LoadData(false));

            await IoC.Get<IExceptionHandler>().RunAndHandleErrors(async () =>
            {
                var vm = new ZoomBidirAreaDialogViewModel
                {
                    BidirDocumentViewModel = CreateBidirWithPreviousState(sorFirst, sorSecond),
                    CanOk = true,
                };
                await IoC.Get<IWindowManager>().ShowDialogAsync(vm);
                if (!vm.IsOkPressed) return;
                SaveBidirState(vm);
                NotifyOfPropertyChange(() => CanResetZoomArea);
                NotifyOfPropertyChange(() => CanResetBidirZoomArea);
                GoToPart(CurrentPart);
            });
        }

        /// <summary>
        /// _verticalOffsetForAB is captured before any saved offsets are applied, so it always
        /// holds the document's default offset for trace 0. A saved state restores the viewport and
        /// the offsets of the first two traces.
        /// </summary>
        private BidirDocumentViewModel CreateBidirWithPreviousState(SorFileViewModel sorFirst, SorFileViewModel sorSecond)
        {
            var bidirFileViewModel = new BidirFileViewModel("temp bidir", sorFirst, sorSecond);
            var bidirDocumentVm = new BidirDocumentViewModel(bidirFileViewModel) { IsCentering = false };
            _verticalOffsetForAB = bidirDocumentVm.Traces[0].VerticalOffset;
            if (Parts[CurrentPart].BidirZoomArea.HasValue)
            {
                bidirDocumentVm.ViewPort = Parts[CurrentPart].BidirZoomArea.Value;
                var offsets = Parts[CurrentPart].BidirVerticalOffsets;
                for (var i = 0; i < 2; ++i)
                {
                    bidirDocumentVm.Traces[i].VerticalOffset = offsets[i];
                }
            }
            return bidirDocumentVm;
        }

        /// <summary>
        /// Stores trace 0's viewport. The offsets are saved with trace 0 reset to its default and
        /// trace 1 shifted by the same amount, which keeps their spacing. Example: default 10,
        /// trace 0 moved to 14 and trace 1 to 20 gives [10, 20 + (10 − 14)] = [10, 16], so the gap
        /// stays 6.
        /// </summary>
        private void SaveBidirState(ZoomBidirAreaDialogViewModel vm)
        {
            var traceViewParams = vm.BidirDocumentViewModel.Traces.Select(t => new { t.ViewPort, t.VerticalOffset }).ToArray();
            Parts[CurrentPart].BidirZoomArea = traceViewParams[0].ViewPort;
            Parts[CurrentPart].BidirVerticalOffsets = new[] { _verticalOffsetForAB, traceViewParams[1].VerticalOffset + (_verticalOffsetForAB - traceViewParams[0].VerticalOffset) };
        }

        /// <summary>
        /// Clears the viewport and offsets together, so the next bidir dialog opens in its default
        /// layout.
        /// </summary>
        public void ResetBidirZoomArea()
        {
            Parts[CurrentPart].BidirZoomArea = null;
            Parts[CurrentPart].BidirVerticalOffsets = null;
            NotifyOfPropertyChange(() => CanResetZoomArea);
            NotifyOfPropertyChange(() => CanResetBidirZoomArea);
        }

        public bool CanPrevious
        {
            get { return _canPrevious; }
            set
            {
                if (value.Equals(_canPrevious)) return;
                _canPrevious = value;
                NotifyOfPropertyChange(() => CanPrevious);
            }
        }

        /// <summary>
        /// Like Next, goes through the CurrentPart setter to save state and load the previous part.
        /// </summary>
        public void Prev()
        {
            CurrentPart--;
        }

        public bool IsXlsxEnabled
        {
            set
            {
                if (value == _isXlsxEnabled) return;
                _isXlsxEnabled = value;
                NotifyOfPropertyChange(() => IsXlsxEnabled);
            }

            get
            {
                return _isXlsxEnabled;
            }
        }

        /// <summary>
        /// Requires a completed settings load for the selected tag with no error. An empty settings
        /// list still counts as loaded.
        /// </summary>
        public bool IsValid => IsLoadedSetting && SelectedReportTag != null && !_loadSettingError;

        public List<GenerateReportPart> Parts { get; set; }

        /// <summary>
        /// Sets the index field directly rather than through CurrentPart, so no save runs before
        /// the first part is shown. It then registers a name rule that succeeds only when IsValid
        /// is true.
        /// </summary>
        private void SetParts(List<GenerateReportPart> parts)
        {
            Parts = parts;
            _currentPart = 0;
            GoToPart(_currentPart);
            AddNameChangedRule(new NameChangedFuncRule
            {
                Func = _ => IsValid
            });
        }

        private void GoToPart(int part)
        {
            ReportTags = Parts[part].ReportTags;
            // Setting null first makes the setter run even when the part's tag equals the current
            // one, which forces a settings reload and fresh notifications.
            SelectedReportTag = null;
            SelectedReportTag = Parts[part].SelectedReportTag;
            // The navigation flags follow the index: the first part disables Previous, and the
            // last part disables Next.
            CanPrevious = part != 0;
            CanNext = (Parts.Count - 1) != part;
        }

        /// <summary>
        /// Also stores a null setting for the selected tag when none is chosen.
        /// </summary>
        private void SaveCurrentState()
        {
            Parts[CurrentPart].SelectedReportTag = SelectedReportTag;
            if (SelectedReportTag != null)
                Parts[CurrentPart].SelectedReportSettingMap[SelectedReportTag.Id] = SelectedReportSetting;
        }

        /// <summary>
        /// Settings for a tag are fetched once and cached in the part's ReportSettingsMap; a cached
        /// list restores the part's saved selection, while a fresh list selects its first entry.
        /// The version number taken at the start lets later calls supersede this one.
        /// </summary>
        private async Task LoadTemplateSettings()
        {
            var version = ++_loadSettingsVersion;
            var tag = SelectedReportTag;
            _loadSettingError = false;
            ReportSettings = null;
            SelectedReportSetting = null;
            ReportSettingStatus = Languages.Strings.IDS_Loading_report_setting + "...";
            // With no tag, the load stops here and IsLoadedSetting keeps its previous value;
            // IsValid is still false because the tag is null.
            if (SelectedReportTag == null) return;
            SetTemplateSettingLoaded(false);
            try
            {
                var part = Parts[CurrentPart];
                var list = part.GetReportSettings();
                ReportSettingViewModel selectedReportSettings = null;
                if (list == null)
                {
                    var settings = await IoC.Get<DataStore>().Current.GetReportSettings(tag.Id);
                    // Each set is wrapped with the shared field definitions and the part's default
                    // values, then ordered by set Id, so a fresh load picks the set with the
                    // lowest Id.
                    list = settings.Sets
                        .Select(x => new ReportSettingViewModel(settings.Fields, x, part.DefaultValues))
                        .OrderBy(x => x.Set.Id).ToList();
                    part.ReportSettingsMap[tag.Id] = list;
                    // The list stays cached even when a newer load has started, but it is not
                    // shown.
                    if (version != _loadSettingsVersion) return;
                }
                else
                {
                    selectedReportSettings = part.GetSelectedReportSetting();
                }

                ReportSettings = list;
                // A tag with no settings shows a status message and no selection, yet still counts
                // as loaded in finally.
                if (ReportSettings.Count == 0)
                {
                    ReportSettingStatus = Strings.IDS_Report_doesnt_have_settings;
                    return;
                }
                if (selectedReportSettings == null)
                {
                    selectedReportSettings = ReportSettings[0];
                }
                SelectedReportSetting = selectedReportSettings;
                ReportSettingStatus = string.Empty;
            }
            catch (System.Exception)
            {
                // A failure in a stale load is ignored, so it cannot mark the current tag as
                // failed.
                if (version != _loadSettingsVersion) return;
                ReportSettingStatus = Strings.IDS_Error;
                _loadSettingError = true;
            }
            finally
            {
                // Only the latest load marks settings as loaded, so a slow earlier load cannot
                // enable OK early.
                if (version == _loadSettingsVersion)
                    SetTemplateSettingLoaded(true);
            }
        }

        private void SetTemplateSettingLoaded(bool enable)
        {
            IsLoadedSetting = enable;
        }

        /// <summary>
        /// Can only turn CanOk off: if the base check allows OK, IsValid must also hold; if the
        /// base check blocks OK, it stays blocked.
        /// </summary>
        public override void Validate()
        {
            base.Validate();
            if (CanOk)
            {
                CanOk = IsValid;
            }
        }
    }
}

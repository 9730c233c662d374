/*
 * Holds the state of a dialog where the user names a measurement, picks an OTDR and checks the
 * wavelengths to measure on. Each wavelength carries its own parameter view model. Choosing an
 * OTDR swaps in that OTDR's wavelength list from a dictionary keyed by OTDR id. That swap
 * recomputes the checked wavelength array, the selected wavelength and the parameters shown for
 * it. CanOk is recomputed on name or list changes and through OnErrorsChanged. The checked
 * wavelengths can be turned into MeasurementParameters, and the choices for every OTDR can be
 * snapshotted into a nested cache.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using AutoMapper;
using Fiberizer.Common;
using FiberizerApi.Shared.Models;
using FiberizerWeb.FiberizerWebDataOperationsService;
using FiberizerWeb.Infrastructure;
using FiberizerWeb.LorvarelService;
using FiberizerWeb.ViewModels.RightPanel;
using FiberizerWeb.ViewModels.UIOps;
using Math = System.Math;

namespace FiberizerWeb.ViewModels.Dialogs
{
    public partial class MeasureOnManyWavelengthsDialogViewModel : ScreenDialogViewModel, IDisposable
    {
        private static readonly IMapper FiberizerWebMapper = new MapperConfiguration(cfg => cfg.AddProfile<FiberizerWebMappingProfile>()).CreateMapper();

        public string HeaderSuffix { get; set; }

        public List<ApiFiberParam> ApiFiberParams { get; set; }

        private string _name;
        public string Name
        {
            get { return _name; }
            set
            {
                if (_name == value)
                {
                    return;
                }

                _name = value;
                // OK is re-evaluated before notifying, because an empty name alone disables it.
                UpdateCanOk();
                NotifyOfPropertyChange(() => Name);
            }
        }

        private List<OtdrViewModel> _otdrs;
        public List<OtdrViewModel> Otdrs
        {
            get { return _otdrs; }
            set
            {
                if (_otdrs == value)
                {
                    return;
                }

                _otdrs = value;
                NotifyOfPropertyChange(() => Otdrs);
            }
        }

        private OtdrViewModel _selectedOtdr;
        public OtdrViewModel SelectedOtdr
        {
            get { return _selectedOtdr; }
            set
            {
                if (_selectedOtdr == value)
                {
                    return;
                }

                _selectedOtdr = value;
                // The value must be non-null and its Id a key of _otdrWavelengths, or the lookup
                // throws; the list taken here is the same instance stored in the dictionary.
                SelectedOtdrWavelengths = _otdrWavelengths[_selectedOtdr.Id];
                NotifyOfPropertyChange(() => SelectedOtdr);
            }
        }

        private List<WavelengthCheckedViewModel> _selectedOtdrWavelengths;
        public List<WavelengthCheckedViewModel> SelectedOtdrWavelengths
        {
            get { return _selectedOtdrWavelengths; }
            set
            {
                if (_selectedOtdrWavelengths == value)
                {
                    return;
                }

                _selectedOtdrWavelengths = value;
                // Order matters: UpdateWavelengths resets SelectedWavelength, which in turn
                // replaces the parameter view model shown for it.
                UpdateCanOk();
                UpdateWavelengths();
                NotifyOfPropertyChange(() => SelectedOtdrWavelengths);
            }
        }

        private double[] _wavelengths;
        public double[] Wavelengths
        {
            get { return _wavelengths; }
            set
            {
                if (_wavelengths == value)
                {
                    return;
                }

                _wavelengths = value;
                NotifyOfPropertyChange(() => Wavelengths);
            }
        }

        private double? _selectedWavelength;
        public double? SelectedWavelength
        {
            get { return _selectedWavelength; }
            set
            {
                // There is no equality guard, so assigning the same value still rebuilds the shown
                // parameters and refreshes their bindings.
                _selectedWavelength = value;
                UpdateSelectedWavelengthMeasurementParametersViewModel();
                NotifyOfPropertyChange(() => SelectedWavelength);
            }
        }

        private WavelengthMeasurementParametersViewModel _selectedWavelengthMeasurementParametersViewModel;
        public WavelengthMeasurementParametersViewModel SelectedWavelengthMeasurementParametersViewModel
        {
            get { return _selectedWavelengthMeasurementParametersViewModel; }
            set
            {
                if (_selectedWavelengthMeasurementParametersViewModel == value)
                {
                    return;
                }

                _selectedWavelengthMeasurementParametersViewModel = value;
                NotifyOfPropertyChange(() => SelectedWavelengthMeasurementParametersViewModel);
            }
        }

        /// <summary>
        /// Maps each OTDR Id to its wavelength list; checks made through SelectedOtdrWavelengths
        /// land in these same lists.
        /// </summary>
        private Dictionary<Guid, List<WavelengthCheckedViewModel>> _otdrWavelengths;
        private Brasazo.SharedCommons.Mvvm.PropertyObserver.CollectionTracker<WavelengthCheckedViewModel> _trackWavelengthIsChecked;

        public MeasurementParameters[] GetResultingMeasurementParametersCollection()
        {
            // Only checked wavelengths are converted, in list order. For example, with 1310 and
            // 1550 checked out of three, two MeasurementParameters result, each taking its
            // wavelength from the row.
            return _otdrWavelengths[SelectedOtdr.Id]
                .Where(wavelengthCheckedVm => wavelengthCheckedVm.IsChecked)
                .Select(wavelengthCheckedVm =>
                {
                    var measurementParameters = wavelengthCheckedVm.WavelengthMeasurementParametersViewModel.ToMeasurementParameters();
                    measurementParameters.Wavelength = wavelengthCheckedVm.Wavelength;

                    return measurementParameters;
                })
                .ToArray();
        }

        public void Dispose()
        {
            foreach (var wavelengthCheckedViewModel in _trackWavelengthIsChecked.Values)
            {
                // Detaches OnErrorsChanged from every tracked row before the tracker is disposed;
                // the field is nulled afterwards, so a second Dispose would throw.
                wavelengthCheckedViewModel.WavelengthMeasurementParametersViewModel.ErrorsChanged -= OnErrorsChanged;
            }

            _trackWavelengthIsChecked.Dispose();
            _trackWavelengthIsChecked = null;
        }

        private void OnErrorsChanged(object sender, DataErrorsChangedEventArgs e)
        {
            UpdateCanOk();
        }

        private void UpdateCanOk()
        {
            // Short-circuit order keeps SelectedOtdr.Id from being read while no list is set.
            // Errors in unchecked rows do not block OK.
            CanOk = SelectedOtdrWavelengths != null
                    && SelectedOtdrWavelengths.Any(x => x.IsChecked)
                    && !string.IsNullOrEmpty(Name)
                    && _otdrWavelengths[SelectedOtdr.Id]
                        .Where(wavelengthCheckedVm => wavelengthCheckedVm.IsChecked)
                        .All(wavelengthCheckedVm => !wavelengthCheckedVm.WavelengthMeasurementParametersViewModel.HasErrors);
        }

        private void UpdateWavelengths()
        {
            // For example, if 1310 and 1625 are checked, Wavelengths is [1310, 1625] and 1310
            // becomes selected; with nothing checked the selection becomes null.
            Wavelengths = SelectedOtdrWavelengths.Where(x => x.IsChecked).Select(x => x.Wavelength).ToArray();
            SelectedWavelength = Wavelengths.Any() ? (double?)Wavelengths.First() : null;
        }

        private void UpdateSelectedWavelengthMeasurementParametersViewModel()
        {
            Func<WavelengthMeasurementParametersViewModel> wavelengthMeasurementParametersFunc = () =>
            {
                if (SelectedWavelength == null)
                {
                    return null;
                }

                var wavelength = SelectedWavelength.Value;

                // Doubles are matched with a tolerance of 0.0001, so 1310.00005 matches 1310 but
                // 1310.001 does not. Single throws unless exactly one checked row falls within the
                // tolerance.
                return SelectedOtdrWavelengths.Where(x => x.IsChecked).Single(x => Math.Abs(x.Wavelength - wavelength) < 0.0001)
                    .WavelengthMeasurementParametersViewModel;
            };

            SelectedWavelengthMeasurementParametersViewModel = wavelengthMeasurementParametersFunc();
            // The refresh runs even when the same instance is reassigned and the setter returned
            // early without notifying.
            SelectedWavelengthMeasurementParametersViewModel?.UpdateAllBindings();
        }

        internal DialogViewModelCache GetDialogViewModelCache()
        {
            // Captures every OTDR and every wavelength, checked or not, with its four selected
            // parameters. Duplicate wavelengths within one OTDR would make ToDictionary throw, and
            // SelectedOtdr must be set.
            return new DialogViewModelCache
            {
                SelectedOtdrId = SelectedOtdr.Id,
                OtdrsChache = _otdrWavelengths.Select(keyValue => new DialogViewModelCache.OtdrCache
                {
                    OtdrId = keyValue.Key,
                    WavelengthCheckedViewModelsCache = keyValue.Value.Select(wvCheckedVm =>
                    {
                        var vm = wvCheckedVm.WavelengthMeasurementParametersViewModel;

                        return new DialogViewModelCache.OtdrCache.WavelengthCheckedViewModelCache
                        {
                            Wavelength = wvCheckedVm.Wavelength,
                            IsChecked = wvCheckedVm.IsChecked,
                            SelectedDistanceRange = vm.SelectedDistanceRange,
                            SelectedPulseWidth = vm.SelectedPulseWidth,
                            SelectedSamplingResolution = vm.SelectedSamplingResolution,
                            SelectedAveragingTime = vm.SelectedAveragingTime
                        };
                    }).ToDictionary(x => x.Wavelength, x => x)
                }).ToDictionary(x => x.OtdrId, x => x)
            };
        }

        /// <summary>
        /// A plain data snapshot nested as OTDR id, then wavelength, then the chosen values,
        /// mirroring _otdrWavelengths.
        /// </summary>
        internal class DialogViewModelCache
        {
            public Guid SelectedOtdrId { get; set; }

            public Dictionary<Guid, OtdrCache> OtdrsChache { get; set; }

            internal class OtdrCache
            {
                public Guid OtdrId { get; set; }

                public Dictionary<double, WavelengthCheckedViewModelCache> WavelengthCheckedViewModelsCache { get; set; }

                internal class WavelengthCheckedViewModelCache
                {
                    public double Wavelength { get; set; }
                    public bool IsChecked { get; set; }
                    public double SelectedDistanceRange { get; set; }
                    public int SelectedPulseWidth { get; set; }
                    public double SelectedSamplingResolution { get; set; }
                    public TimeSpan SelectedAveragingTime { get; set; }
                }
            }
        }

        public MeasureOnManyWavelengthsDialogViewModel()
        {
        }

        /// <summary>
        /// Pairs the distance ranges that remain usable with the sampling resolutions allowed for
        /// the smallest input range.
        /// </summary>
        private struct Corrected
        {
            public double[] DistanceRanges;
            public double[] SamplingResolutions;
        }

        private static Corrected GetCorrectedBasedOnMaxNumberOfSamplingPoints(List<double> distanceRanges, List<double> samplingResolutions, int maxNumberOfSamplingPoints)
        {
            // Points are distanceRange * 1000 / r. With a maximum of 16000 and a range of 2, r =
            // 0.1 gives 20000 and is dropped, while r = 0.25 gives 8000 and is kept. Resolutions
            // near zero are skipped to avoid dividing by them, and ranges left with no resolution
            // are removed.
            var corrected = distanceRanges
                .Select(distanceRange => new
                {
                    DistanceRange = distanceRange,
                    PossibleResolutions = samplingResolutions.Where(r => Math.Abs(r) > 0.00001).Where(r => distanceRange * 1000 / r <= maxNumberOfSamplingPoints).ToArray(),
                })
                .Where(x => x.PossibleResolutions.Any())
                .ToDictionary(x => x.DistanceRange, x => x.PossibleResolutions);

            if (!corrected.Any())
            {
                // Fallback when no range fits: the smallest range is paired with only the largest
                // resolution. An empty input list makes Min or Max throw.
                corrected[distanceRanges.Min()] = new[] { samplingResolutions.Max() };
            }

            return new Corrected
            {
                DistanceRanges = corrected.Keys.ToArray(),
                SamplingResolutions = corrected[distanceRanges.Min()]
            };
        }
    }
}

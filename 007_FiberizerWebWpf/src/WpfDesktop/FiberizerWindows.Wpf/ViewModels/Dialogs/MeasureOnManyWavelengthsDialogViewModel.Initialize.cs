/*
 * Initialize fills a dictionary from OTDR id to that OTDR's wavelength rows, made by
 * CreateWavelengths. It then subscribes the dialog to every row's parameter errors and IsChecked
 * changes, and picks SelectedOtdr last. For each OTDR, CreateWavelengths first narrows the
 * distance ranges to the sampling point limit. It then builds one row per entry of the OTDR's
 * parameters with default selections, and overwrites them with any cached row of the same
 * wavelength. Initialize returns the same instance, so the call can be chained after construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brasazo.SharedCommons.Mvvm.PropertyObserver;
using FiberizerApi.Shared.Models;

namespace FiberizerWeb.ViewModels.Dialogs
{
    public partial class MeasureOnManyWavelengthsDialogViewModel
    {
        // Builds each OTDR's wavelengths with their parameters (the fibre type's index and backscatter at each), takes
        // back the choices of the last time (cache) and selects the OTDR of then, or the first.
        internal MeasureOnManyWavelengthsDialogViewModel Initialize(DialogViewModelCache cache)
        {
            // ToDictionary throws if two OTDRs share an Id.
            _otdrWavelengths = Otdrs.ToDictionary(o => o.Id, o => CreateWavelengths(o.Model, cache));

            var all = _otdrWavelengths.Values.SelectMany(x => x).ToList();
            foreach (var w in all)
                w.WavelengthMeasurementParametersViewModel.ErrorsChanged += OnErrorsChanged;
            // The returned tracker is kept in the field. Any row's IsChecked change recomputes
            // CanOk first, then the wavelengths.
            _trackWavelengthIsChecked = all.Track().WatchItemPropertyChangeNotifyPerItem(x => x.IsChecked, _ =>
            {
                UpdateCanOk();
                UpdateWavelengths();
            });

            // Falls back to the first OTDR when there is no cache or its OTDR is no longer listed,
            // and gives null when Otdrs is empty.
            SelectedOtdr = Otdrs.FirstOrDefault(o => cache != null && o.Id == cache.SelectedOtdrId) ?? Otdrs.FirstOrDefault();
            return this;
        }

        private List<WavelengthCheckedViewModel> CreateWavelengths(ApiOtdr otdr, DialogViewModelCache cache)
        {
            // Missing lists become empty, and a missing maximum becomes int.MaxValue, which lets
            // any point count through.
            var corrected = GetCorrectedBasedOnMaxNumberOfSamplingPoints(otdr.Lmaxs ?? new List<double>(), otdr.Lress ?? new List<double>(),
                otdr.MaxNumberOfSamplingPoints ?? int.MaxValue);
            DialogViewModelCache.OtdrCache otdrCache = null;
            // When cache or its OtdrsChache is null, no lookup runs and otdrCache stays null, so
            // no saved choices are restored.
            cache?.OtdrsChache?.TryGetValue(otdr.Id, out otdrCache);

            return (otdr.Parameters ?? new List<ApiOtdrParameters>()).Select(p =>
            {
                var parameters = new WavelengthMeasurementParametersViewModel(corrected.DistanceRanges, otdr.Lress ?? new List<double>(),
                    otdr.Tps ?? new List<int>(), otdr.MaxNumberOfSamplingPoints ?? int.MaxValue);
                // Picks the nearest by absolute difference: with fibre data at 1310 and 1550, a
                // 1625 row gets the 1550 values (75 against 315); on a tie the first in list order
                // wins, and with no fibre data both values stay null.
                var fiber = ApiFiberParams?.OrderBy(f => Math.Abs(f.Wavelength - p.Wavelength)).FirstOrDefault();
                parameters.RefractiveIndex = fiber?.RefractiveIndex;
                parameters.BackscatterCoefficient = fiber?.BackscatterCoeff;

                var vm = new WavelengthCheckedViewModel { Wavelength = p.Wavelength, WavelengthMeasurementParametersViewModel = parameters };
                DialogViewModelCache.OtdrCache.WavelengthCheckedViewModelCache saved = null;
                // The cache is keyed by the exact double wavelength, and == true treats a missing
                // cache like a miss.
                if (otdrCache?.WavelengthCheckedViewModelsCache?.TryGetValue(p.Wavelength, out saved) == true)
                {
                    vm.IsChecked = saved.IsChecked;
                    // The distance range is restored before the resolution because its setter may
                    // replace the resolution with the first one offered; the reverse order could
                    // lose the saved value.
                    parameters.SelectedDistanceRange = saved.SelectedDistanceRange;
                    parameters.SelectedPulseWidth = saved.SelectedPulseWidth;
                    parameters.SelectedSamplingResolution = saved.SelectedSamplingResolution;
                    parameters.SelectedAveragingTime = saved.SelectedAveragingTime;
                }
                return vm;
            }).ToList();
        }
    }
}

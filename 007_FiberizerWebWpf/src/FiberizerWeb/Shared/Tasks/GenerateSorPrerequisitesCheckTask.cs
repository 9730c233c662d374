/*
 * Prepares measurement parameters for a scheme or link-map file, or shows an error and returns
 * null. For sets the file. GetMeasurementParametersViewModel refreshes the standard fiber types
 * and runs three checks in order, stopping at the first failure: the data loads and any scheme
 * holds an OTDR, that OTDR is optically connected to the line, and wavelengths are defined. A
 * failing check stores a message and caption, which the loop shows through the message box
 * service. The fields stay set between runs, so For should come before each run.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using FiberizerWeb.Utils;
using FiberizerWeb.ViewModels.Files;
using Fiberizer.Common;
using Languages;
using SchemeEditor.ViewModels;

namespace FiberizerWeb.Shared.Tasks
{
    public class GenerateSorPrerequisitesCheckTask
    {
        private readonly IMessageBoxService _messageBoxService;
        private FileViewModel _fileViewModel;
        private MeasurementParametersViewModel _measurementParametersViewModel;
        private SideEffect _sideEffect;

        public GenerateSorPrerequisitesCheckTask(IMessageBoxService messageBoxService)
        {
            _messageBoxService = messageBoxService;
        }

        /// <summary>
        /// Returns this, so calls chain as For(file).GetMeasurementParametersViewModel().
        /// </summary>
        public GenerateSorPrerequisitesCheckTask For(FileViewModel fileViewModel)
        {
            _fileViewModel = fileViewModel;
            return this;
        }

        public async Task<MeasurementParametersViewModel> GetMeasurementParametersViewModel()
        {
            // Without a file, it returns null and shows no message.
            if (_fileViewModel == null)
                return null;

            StandardFibersHelper.UpdateStandardFiberTypesFromProtoFibers();

            var hasError = false;
            // Order matters: the later checks read the data loaded and the OTDR found in InitOtdr.
            var prerequisiteDelegates = new Func<Task<bool>>[] { InitOtdr, OtdrIsConnectedToTheLine, InitMeasurementParameters };
            foreach (var prerequisiteDelegate in prerequisiteDelegates)
            {
                hasError = !await prerequisiteDelegate();
                if (hasError)
                {
                    // Each check sets _sideEffect before it returns false, so it is not null here.
                    await _messageBoxService.ShowError(_sideEffect.Message, _sideEffect.Caption);
                    return null;
                }
            }
            
            return _measurementParametersViewModel;
        }
        
        private async Task<bool> InitOtdr()
        {
            await _fileViewModel.LoadData();

            var schemeViewModel = _fileViewModel as OxSchemeFileViewModel;
            // SingleOrDefault also throws when a scheme holds more than one OTDR.
            if (schemeViewModel != null &&
                schemeViewModel.SchemeViewModel.Equipment
                    .OfType<OtdrViewModel>()
                    .SingleOrDefault() == null)
            {
                SetSideEffect(Strings.IDS_The_scheme_does_not_contain_an_OTDR, Strings.IDS_No_OTDR_in_the_scheme);
                return false;
            }

            return true;
        }

        private async Task<bool> OtdrIsConnectedToTheLine()
        {
            // Link-map files skip this check and pass.
            var otdrViewModel = _fileViewModel as OxSchemeFileViewModel;
            if (otdrViewModel != null)
            {
                var schemeViewModel = otdrViewModel.SchemeViewModel;
                var otdr = schemeViewModel.Equipment.OfType<OtdrViewModel>().First();
                var connectionViewModel = schemeViewModel
                    .Connections.Single(con => otdr == (otdr.IsInvertedDirection ? con.Destination : con.Source));
                if (!(otdr.IsInvertedDirection
                    ? connectionViewModel.HasOpticalConnectionOnTheLeft
                    : connectionViewModel.HasOpticalConnectionOnTheRight))
                {
                    SetSideEffect(Strings.IDS_Please_Connect_OTDR_to_the_Line, Strings.IDS_OTDR_is_not_connected);
                    return await Task.FromResult(false);
                }
            }

            return true;
        }

        private async Task<bool> InitMeasurementParameters()
        {
            MeasurementParametersViewModel measurementParameters = null;

            double[] definedWavelengths;
            var schemeViewModel = _fileViewModel as OxSchemeFileViewModel;
            if (schemeViewModel != null)
            {
                var scheme = schemeViewModel.SchemeViewModel;
                definedWavelengths = scheme.GetDefinedWavelengths();
                measurementParameters = scheme.MeasurementParameters;
            }
            else
            {
                // Any file that is not a scheme is cast to LinkMapFileViewModel; another type
                // throws InvalidCastException here.
                definedWavelengths = ((LinkMapFileViewModel)_fileViewModel).LinkMapViewModel.GetDefinedWavelengths();                
            }

            if (!definedWavelengths.Any())
            {
                SetSideEffect(Strings.IDS_The_scheme_does_not_have_any_wavelengths_for_generation, Strings.IDS_No_wavelengths_for_generation);
                return await Task.FromResult(false);
            }

            // A scheme's stored parameters are reused and updated in place; otherwise a new object
            // is created.
            _measurementParametersViewModel = measurementParameters ?? new MeasurementParametersViewModel();
            _measurementParametersViewModel.SchemeDefinedWavelengths = definedWavelengths;
            _measurementParametersViewModel.Initialize();

            // Only newly created parameters get pulse width 300 and distance range 80; a scheme's
            // stored values are kept.
            if (measurementParameters == null)
            {
                _measurementParametersViewModel.SetPulseWidthAndDistanceRange(300, 80);
            }
            
            return true;
        }

        private void SetSideEffect(string message, string caption)
        {
            _sideEffect = new SideEffect {Message = message, Caption = caption};
        }

        private class SideEffect
        {
            public string Message { get; set; }

            public string Caption { get; set; }
        }
    }
}

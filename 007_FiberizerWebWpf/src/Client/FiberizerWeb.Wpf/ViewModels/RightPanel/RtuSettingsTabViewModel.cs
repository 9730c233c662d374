/*
 * Edits one RTU's settings and validates its name and address through INotifyDataErrorInfo,
 * keeping at most one error message per property. Reading from the RTU shows an RtuDialogViewModel
 * that runs SignalR hub calls; their results land in captured locals and are applied only if the
 * dialog ends with OK. Applying them fills the mainframe id, serial number, laser unit settings,
 * port counts and summary, and marks the address as validated. Changing Address discards those
 * values, so they always belong to the current address. Initialize should be called once so the
 * empty fields show errors before the user edits anything.
 */
using Caliburn.Micro;
using FiberizerApi.Shared.Models;
using FiberizerWeb.Utils;
using FiberizerWeb.ViewModels.Dialogs;
using Microsoft.AspNet.SignalR.Client;
using RtuApi.Shared.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using ApiRtuSummary = RtuApi.Shared.Models.ApiRtuSummary;
using ApiOtdr = RtuApi.Shared.Models.ApiOtdr;
using Languages;

namespace FiberizerWeb.ViewModels.RightPanel
{
    public class RtuSettingsTabViewModel : PropertyChangedBase, INotifyDataErrorInfo
    {
        private readonly IWindowManager _windowManager = IoC.Get<IWindowManager>();
        private readonly Dictionary<string, string> _errors = new Dictionary<string, string>();
        private bool _addressWasValidated;

        private string _name;
        private string _address;
        private ApiRtuSummary _apiRtuSummary;


        public Guid Id { get; set; }

        public bool AddressWasValidated {
            get => _addressWasValidated;
            set {
                if (_addressWasValidated == value)
                    return;

                _addressWasValidated = value;
                NotifyOfPropertyChange(() => AddressWasValidated);
                 
                Validate();
            }
        }

        public string Name {
            get => _name;
            set {
                if (_name == value)
                    return;

                _name = value;
                NotifyOfPropertyChange(() => Name);

                Validate();
            }
        }

        public List<string> AlreadyUsedNames { get; set; }

        public string Address {
            get => _address;
            set {
                if (_address == value)
                    return;

                _address = value;
                NotifyOfPropertyChange(() => Address);
                NotifyOfPropertyChange(() => CanReadParametersFromRtuAsync);

                // Values read from the previous address are cleared, and the address counts as
                // unvalidated until a later read gets a summary back.
                AddressWasValidated = false;
                MainframeId = null;
                OpticalModuleSerialNumber = null;
                LaserUnits = null;

                Validate();
            }
        }

        /// <summary>
        /// By Caliburn.Micro convention this guard enables the ReadParametersFromRtuAsync action,
        /// so the action is disabled for a null, empty or whitespace-only address.
        /// </summary>
        public bool CanReadParametersFromRtuAsync => !string.IsNullOrEmpty(Address) && !string.IsNullOrWhiteSpace(Address);

        public async Task ReadParametersFromRtuAsync()
        {
            ApiOtdr apiOtdr = null;
            ApiRtuSummary apiRtuSummary = null;
            var readRtuParametersDialogVm = new RtuDialogViewModel
            {
                HeaderText = string.Format("Reading from '{0}'", Address),
                RtuId = Id,
                RtuBaseAddress = Address,
                SignalRCommands = new List<RtuDialogViewModel.SignalRCommand>
                {
                    new RtuDialogViewModel.SignalRCommand
                    {
                        AsyncMethod = async (IHubProxy hubProxy) =>
                        {
                            apiOtdr = await hubProxy.Invoke<ApiOtdr>("GetRtuParametersAsync");
                        }
                    },
                    new RtuDialogViewModel.SignalRCommand
                    {
                        AsyncMethod = async (IHubProxy hubProxy) =>
                        {
                            apiRtuSummary = await hubProxy.Invoke<ApiRtuSummary>("GetRtuSummaryAsync");
                        }
                    }
                }
            };

            await _windowManager.ShowDialogAsync(readRtuParametersDialogVm);

            // Each result is applied on its own, so a failed OTDR read can still leave a valid
            // summary in place.
            if (readRtuParametersDialogVm.IsOkPressed)
            {
                if (apiOtdr != null)
                {
                    MainframeId = apiOtdr.MainframeId;
                    OpticalModuleSerialNumber = apiOtdr.OpticalModuleSerialNumber;

                    if ((string.IsNullOrEmpty(Name) || string.IsNullOrWhiteSpace(Name)))
                    {
                        // Fills in a default only when Name is blank. For example, "M1" and "S7"
                        // give "M1#S7"; the setter then validates it against AlreadyUsedNames.
                        Name = MainframeId + "#" + OpticalModuleSerialNumber;
                    }
                    

                    var floatComparer = new FloatComparer();
                    // Keyed by laser unit name and then by distance range string; duplicate names
                    // or ranges make ToDictionary throw ArgumentException. Ranges are sorted
                    // numerically before insertion, so "2.5" comes before "10".
                    LaserUnits = apiOtdr.LaserUnits.ToDictionary(
                        x => x.Name,
                        x => x.Settings.OrderBy(y => y.DistanceRange, floatComparer).ToDictionary(
                            y => y.DistanceRange,
                            y => new ApiRtuLaserUnitSetting
                            {
                                PulseDurations = y.PulseDurations,
                                Resolutions = y.Resolutions,
                                AveragingTimes = y.AveragingTimes,
                            }
                        )
                    );
                }

                if (apiRtuSummary != null)
                {
                    // Both counts start out equal, so ShouldChangePortsCount stays false until the
                    // user edits PortsCount.
                    InitialPortsCount = PortsCount = apiRtuSummary.Ports.Count;

                    ApiRtuSummary = apiRtuSummary;
                    AddressWasValidated = true;
                }
            }
        }
        public string OpticalModuleSerialNumber { get; set; }
        public string MainframeId { get; set; }

        public ApiRtuSummary ApiRtuSummary {
            get => _apiRtuSummary;
            set {
                if (_apiRtuSummary == value)
                    return;

                _apiRtuSummary = value;
                NotifyOfPropertyChange(() => ApiRtuSummary);
            }
        }

        private int? _initialPortsCount;
        public int? InitialPortsCount
        {
            get => _initialPortsCount;
            set
            {
                if (_initialPortsCount == value)
                    return;

                _initialPortsCount = value;
                NotifyOfPropertyChange(() => InitialPortsCount);
            }
        }

        private int? _portsCount;
        public int? PortsCount
        {
            get => _portsCount;
            set
            {
                if (_portsCount == value)
                    return;

                _portsCount = value;
                NotifyOfPropertyChange(() => PortsCount);
            }
        }

        /// <summary>
        /// Compares nullable ints, so two nulls count as equal.
        /// </summary>
        public bool ShouldChangePortsCount => !(InitialPortsCount == PortsCount);

        public async Task TryChangePortsCountAsync()
        {
            var getLastMeasurementDialogVm = new RtuDialogViewModel()
            {
                HeaderText = "Changing portsCount",
                RtuId = Id,
                RtuBaseAddress = Address,
                IsAutoClose = true,
                SignalRCommands = new List<RtuDialogViewModel.SignalRCommand>
                {
                    new RtuDialogViewModel.SignalRCommand
                    {
                        AsyncMethod = async (IHubProxy hubProxy) =>
                        {
                            await hubProxy.Invoke<bool>("SetRtuPortsCountAsync", PortsCount);
                        },
                        OnFailure = () => PortsCount = InitialPortsCount
                    },
                    new RtuDialogViewModel.SignalRCommand
                    {
                        AsyncMethod = async (IHubProxy hubProxy) =>
                        {
                            // Refreshes the summary so that it shows the port layout after the
                            // change.
                            ApiRtuSummary = await hubProxy.Invoke<ApiRtuSummary>("GetRtuSummaryAsync");
                        }
                    }
                }
            };
            await _windowManager.ShowDialogAsync(getLastMeasurementDialogVm);
        }


        #region INotifyDataErrorInfo

        /// <summary>
        /// A null or empty name returns every current error. An unknown property gets an empty list
        /// rather than null.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
                return _errors.Values;


            if (!_errors.ContainsKey(propertyName))
                return new List<string>();

            return new List<string> { _errors[propertyName] };

        }

        public bool HasErrors => _errors.Any();

        /// <summary>
        /// These overloads use Caliburn.Micro's GetMemberInfo to take the property name from a
        /// lambda such as () =&gt; Name.
        /// </summary>
        private void AddError<TProperty>(Expression<Func<TProperty>> property, string error)
        {
            AddError(property.GetMemberInfo().Name, error);
        }

        private void RemoveError<TProperty>(Expression<Func<TProperty>> property)
        {
            RemoveError(property.GetMemberInfo().Name);
        }

        private void AddError(string propertyName, string error)
        {
            // Overwrites any earlier message for the property, so each property keeps only its
            // latest error.
            _errors[propertyName] = error;
            ErrorsChanged.Raise(this, new DataErrorsChangedEventArgs(propertyName));
        }

        private void RemoveError(string propertyName)
        {
            // Removing a property that has no error raises no ErrorsChanged event.
            if (_errors.ContainsKey(propertyName) == false)
                return;

            _errors.Remove(propertyName);
            ErrorsChanged.Raise(this, new DataErrorsChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Rebuilds the errors for both fields on every call. Address fails only when null or
        /// empty, so whitespace passes. Name fails when empty, or when it exactly and
        /// case-sensitively matches an entry of AlreadyUsedNames; a null list skips that check.
        /// </summary>
        private void Validate()
        {
            RemoveError(() => Address);
            if (string.IsNullOrEmpty(Address))
            {
                AddError(() => Address, Strings.IDS_The_value_cannot_be_empty);
            }

            RemoveError(() => Name);
            if (string.IsNullOrEmpty(Name))
            {
                AddError(() => Name, Strings.IDS_The_value_cannot_be_empty);
            }
            else if (AlreadyUsedNames != null && AlreadyUsedNames.Any(x => x == Name))
            {
                AddError(() => Name, string.Format(Strings.IDS_X_name_is_already_used, Name));
            }

            // HasErrors is computed from _errors, so bindings only refresh because it is notified
            // here.
            NotifyOfPropertyChange(() => HasErrors);
        }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        #endregion

        public Dictionary<string, Dictionary<string, ApiRtuLaserUnitSetting>> LaserUnits { get; set; }
        
        public List<ApiRtuRouteConnection> Connections { get; set; }

        public void Initialize()
        {
            Validate();
        }

        /// <summary>
        /// Orders distance range strings by their invariant-culture float value. For example, "10"
        /// against "2.5" gives 10 - 2.5 &gt; 0, so it returns 1. A string that is not a number
        /// makes float.Parse throw FormatException.
        /// </summary>
        private class FloatComparer : IComparer<string>
        {
            public int Compare(string x, string y)
            {
                if (x == y)
                    return 0;

                float xf = float.Parse(x, CultureInfo.InvariantCulture),
                      yf = float.Parse(y, CultureInfo.InvariantCulture);

                if (xf - yf < 0)
                    return -1;

                return 1;
            }
        }
    }
}

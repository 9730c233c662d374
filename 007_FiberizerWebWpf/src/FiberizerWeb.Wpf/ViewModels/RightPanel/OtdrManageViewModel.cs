/*
 * Edits the settings of one OTDR in a right-hand panel and validates them as the user types. Plain
 * properties and lists hold the stored values, while SimpleParameterViewModel wrappers and wrapper
 * collections hold the text being edited. Initialize builds the wrappers from the plain values and
 * subscribes to them, and BeforeSave parses the edited text back into the lists and numbers. Every
 * subscription reports its wrapper's errors under a key through AddOrRemoveError, and CanOk is
 * true only while no key is listed. ReadParametersFromOtdrAsync can replace the wavelengths,
 * Lmaxs, Tps and Lress with values read from the device, after which Dispose and Initialize
 * rebuild the wrappers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Fiberizer.Common;
using FiberizerWeb.ViewModels.Dialogs;
using Languages;
using Brasazo.SharedCommons.Mvvm.PropertyObserver;
using SchemeEditor.Wpf.ViewModels;

namespace FiberizerWeb.ViewModels.RightPanel
{
    /// <summary>
    /// Callers set the plain properties and lists (Parameters, Lmaxs, Lress, Tps,
    /// AlreadyUsedOtdrNames) before calling Initialize, because Initialize reads all of them.
    /// Dispose releases what Initialize subscribed.
    /// </summary>
    public class OtdrManageViewModel : OverlapRightPanelViewModel, IDisposable
    {
        /// <summary>
        /// Handles returned by the property and collection trackers in Initialize. Dispose releases
        /// each one and sets the array to null, and the next Initialize replaces it.
        /// </summary>
        private IDisposable[] _subscriptions;
        
        #region Fields

        /// <summary>
        /// Passed to the read-parameters dialog as OtdrId.
        /// </summary>
        public Guid Id { get; set; }

        public string HeaderId { get; set; }
        public string OkTextId { get; set; }

        /// <summary>
        /// MainframeId#OpticalModuleSerialNumber
        /// </summary>
        public string Name => MainframeId + "#" + OpticalModuleSerialNumber;

        /// <summary>
        /// Заполняется во ViewModel перед отображением
        /// </summary>
        public List<string> AlreadyUsedOtdrNames { get; set; }

        private string _supplierName;

        public string SupplierName
        {
            get => _supplierName;
            set
            {
                if (_supplierName == value) return;
                _supplierName = value;
                NotifyOfPropertyChange(() => SupplierName);
                NotifyOfPropertyChange(() => Name);
            }
        }

        private string _mainframeId;

        /// <summary>
        /// 101
        /// </summary>
        public string MainframeId
        {
            get => _mainframeId;
            set
            {
                if (_mainframeId == value) return;
                _mainframeId = value;
                NotifyOfPropertyChange(() => MainframeId);
                // Name is built from this value, so bindings to Name are refreshed as well; with
                // MainframeId "101" and serial "123" Name reads "101#123".
                NotifyOfPropertyChange(() => Name);
            }
        }

        /// <summary>
        /// Created in Initialize. Its handler copies every text change into MainframeId, even while
        /// the text is invalid.
        /// </summary>
        private SimpleParameterViewModel _mainframeIdViewModel;

        public SimpleParameterViewModel MainframeIdViewModel
        {
            get => _mainframeIdViewModel;
            set
            {
                if (_mainframeIdViewModel == value) return;
                _mainframeIdViewModel = value;
                NotifyOfPropertyChange(() => MainframeIdViewModel);
            }
        }

        private string _opticalModuleSerialNumber;

        /// <summary>
        /// 123
        /// </summary>
        public string OpticalModuleSerialNumber
        {
            get => _opticalModuleSerialNumber;
            set
            {
                if (_opticalModuleSerialNumber == value) return;
                _opticalModuleSerialNumber = value;
                NotifyOfPropertyChange(() => OpticalModuleSerialNumber);
                NotifyOfPropertyChange(() => Name);
            }
        }

        /// <summary>
        /// Created in Initialize. Like the mainframe wrapper, every text change is copied into
        /// OpticalModuleSerialNumber whether it is valid or not.
        /// </summary>
        private SimpleParameterViewModel _opticalModuleSerialNumberViewModel;

        public SimpleParameterViewModel OpticalModuleSerialNumberViewModel
        {
            get => _opticalModuleSerialNumberViewModel;
            set
            {
                if (_opticalModuleSerialNumberViewModel == value) return;
                _opticalModuleSerialNumberViewModel = value;
                NotifyOfPropertyChange(() => OpticalModuleSerialNumberViewModel);
            }
        }

        /// <summary>
        /// Stored as a byte, so the value can only range from 0 to 255.
        /// </summary>
        private byte _checkPeriodInMonths;

        public byte CheckPeriodInMonths
        {
            get => _checkPeriodInMonths;
            set
            {
                if (_checkPeriodInMonths == value) return;
                _checkPeriodInMonths = value;
                NotifyOfPropertyChange(() => CheckPeriodInMonths);
            }
        }

        private string _softwareVersion;

        public string SoftwareVersion
        {
            get => _softwareVersion;
            set
            {
                if (_softwareVersion == value) return;
                _softwareVersion = value;
                NotifyOfPropertyChange(() => SoftwareVersion);
            }
        }

        /// <summary>
        /// 1000
        /// </summary>
        public double InnerFiberLengthInMeters { get; set; }

        /// <summary>
        /// Its text is parsed into InnerFiberLengthInMeters only in BeforeSave; until then its
        /// subscription only updates the error list.
        /// </summary>
        private SimpleParameterViewModel _innerFiberLengthInMetersViewModel;

        public SimpleParameterViewModel InnerFiberLengthInMetersViewModel
        {
            get => _innerFiberLengthInMetersViewModel;
            set
            {
                if (_innerFiberLengthInMetersViewModel == value) return;
                _innerFiberLengthInMetersViewModel = value;
                NotifyOfPropertyChange(() => InnerFiberLengthInMetersViewModel);
            }
        }

        /// <summary>
        /// Same pattern as the fibre length wrapper: only errors are tracked, and the number is
        /// read back in BeforeSave.
        /// </summary>
        private SimpleParameterViewModel _maxNumberOfSamplingPointsViewModel;

        public SimpleParameterViewModel MaxNumberOfSamplingPointsViewModel
        {
            get => _maxNumberOfSamplingPointsViewModel;
            set
            {
                if (_maxNumberOfSamplingPointsViewModel == value) return;
                _maxNumberOfSamplingPointsViewModel = value;
                NotifyOfPropertyChange(() => MaxNumberOfSamplingPointsViewModel);
            }
        }

        /// <summary>
        /// The default equals the upper bound that the wrapper built in Initialize accepts.
        /// </summary>
        public int MaxNumberOfSamplingPoints { get; set; } = 300000;

        private DateTime? _dateOfPurchase;

        public DateTime? DateOfPurchase
        {
            get => _dateOfPurchase;
            set
            {
                if (_dateOfPurchase == value) return;
                _dateOfPurchase = value;
                NotifyOfPropertyChange(() => DateOfPurchase);
            }
        }

        /// <summary>
        /// Per-wavelength settings. Each item is initialized with ValidateWavelength so that it can
        /// compare its wavelength with the other items.
        /// </summary>
        private ObservableCollection<WavelengthParameterViewModel> _parameters;

        public ObservableCollection<WavelengthParameterViewModel> Parameters
        {
            get => _parameters;
            set
            {
                if (_parameters == value) return;
                _parameters = value;
                NotifyOfPropertyChange(() => Parameters);
            }
        }

        private WavelengthParameterViewModel _selectedWavelengthParameter;

        public WavelengthParameterViewModel SelectedWavelengthParameter
        {
            get => _selectedWavelengthParameter;
            set
            {
                if (_selectedWavelengthParameter == value) return;
                _selectedWavelengthParameter = value;
                NotifyOfPropertyChange(() => SelectedWavelengthParameter);
                NotifyOfPropertyChange(() => CanRemoveSelectedWavelengthParameter);
            }
        }

        /// <summary>
        /// Caliburn.Micro's Can-prefix convention uses this to enable the remove action. The
        /// SelectedWavelengthParameter setter raises a change for it, so the action follows the
        /// selection.
        /// </summary>
        public bool CanRemoveSelectedWavelengthParameter => SelectedWavelengthParameter != null;

        /// <summary>
        /// Every wavelength already present is passed to the factory, and its GenerateNew result
        /// becomes the new item's wavelength. The item is initialized with ValidateWavelength
        /// before it is added.
        /// </summary>
        public void AddWavelengthParameter()
        {
            var wavelength = new SchemeEditor.Infrastucture
                .WavelengthFactory(Parameters.Select(p => p.Wavelength))
                .GenerateNew();

            var sparam = 
                new WavelengthParameterViewModel ()
                {
                    Wavelength = wavelength,
                };
            Parameters.Add(sparam.Initialize(ValidateWavelength));
        }

        public void RemoveSelectedWavelengthParameter()
        {
            // With no selection, or a selection that is not in the list, IndexOf gives -1 and
            // nothing is removed.
            var index = _parameters.IndexOf(SelectedWavelengthParameter);
            if (index == -1) return;

            // The item is disposed here because, once it leaves the collection, Dispose no longer
            // reaches it.
            _parameters[index].Dispose();
            _parameters.RemoveAt(index);

            // Selection moves to the item that slid into the emptied slot, or to the new last item
            // if the last one was removed. With three items, removing index 2 leaves two; 2 <= 2,
            // so index 1 is selected. Removing index 0 selects the new index 0.
            SelectedWavelengthParameter = _parameters.Count == 0
                ? null
                : _parameters.Count <= index
                    ? _parameters[index - 1]
                    : _parameters[index];
        }

        /// <summary>
        /// Stored values, kept index-aligned with LmaxsViewModel by AddLmax and RemoveSelectedLmax.
        /// Edited text reaches this list only when BeforeSave rebuilds it.
        /// </summary>
        public List<double> Lmaxs { get; set; }
 
        /// <summary>
        /// Text wrappers edited in the UI. A single tracker in Initialize reports the whole
        /// collection under the key "Lmaxs".
        /// </summary>
        private ObservableCollection<SimpleParameterViewModel> _lmaxsViewModel;

        public ObservableCollection<SimpleParameterViewModel> LmaxsViewModel
        {
            get => _lmaxsViewModel;
            set
            {
                if (_lmaxsViewModel == value) return;
                _lmaxsViewModel = value;
                NotifyOfPropertyChange(() => LmaxsViewModel);
            }
        }

        private SimpleParameterViewModel _selectedLmax;

        public SimpleParameterViewModel SelectedLmax
        {
            get => _selectedLmax;
            set
            {
                if (_selectedLmax == value) return;
                _selectedLmax = value;
                NotifyOfPropertyChange(() => SelectedLmax);
                NotifyOfPropertyChange(() => CanRemoveSelectedLmax);
            }
        }

        /// <summary>
        /// Adds the same default to both lists so that their indexes stay paired for removal.
        /// </summary>
        public void AddLmax()
        {
            Lmaxs.Add(0.5);
            LmaxsViewModel.Add(ToViewModel(0.5, "lmax"));
        }

        public bool CanRemoveSelectedLmax => SelectedLmax != null;

        /// <summary>
        /// Removes the same index from both lists, which relies on them being paired. The next
        /// selection follows the same rule as for wavelengths.
        /// </summary>
        public void RemoveSelectedLmax()
        {
            var index = _lmaxsViewModel.IndexOf(SelectedLmax);
            if (index == -1) return;

            _lmaxsViewModel.RemoveAt(index);
            Lmaxs.RemoveAt(index);

            SelectedLmax = _lmaxsViewModel.Count == 0
                ? null
                : _lmaxsViewModel.Count <= index
                    ? _lmaxsViewModel[index - 1]
                    : _lmaxsViewModel[index];
        }

        /// <summary>
        /// Stored values, paired by index with LressViewModel through AddLres and
        /// RemoveSelectedLres. The list is rebuilt from the text in BeforeSave and from the device
        /// map in ApplyOtdrParameter.
        /// </summary>
        public List<double> Lress { get; set; }

        private ObservableCollection<SimpleParameterViewModel> _lressViewModel;

        public ObservableCollection<SimpleParameterViewModel> LressViewModel
        {
            get => _lressViewModel;
            set
            {
                if (_lressViewModel == value) return;
                _lressViewModel = value;
                NotifyOfPropertyChange(() => LressViewModel);
            }
        }

        private SimpleParameterViewModel _selectedLres;

        public SimpleParameterViewModel SelectedLres
        {
            get => _selectedLres;
            set
            {
                if (_selectedLres == value) return;
                _selectedLres = value;
                NotifyOfPropertyChange(() => SelectedLres);
                NotifyOfPropertyChange(() => CanRemoveSelectedLres);
            }
        }

        /// <summary>
        /// Adds the same default to the plain list and the wrapper list to keep them paired.
        /// </summary>
        public void AddLres()
        {
            Lress.Add(0.16);
            LressViewModel.Add(ToViewModel(0.16, "lres"));
        }

        public bool CanRemoveSelectedLres => SelectedLres != null;

        /// <summary>
        /// Removes the matching index from both lists, then picks the neighbouring item as in the
        /// other remove methods.
        /// </summary>
        public void RemoveSelectedLres()
        {
            var index = _lressViewModel.IndexOf(SelectedLres);
            if (index == -1) return;

            _lressViewModel.RemoveAt(index);
            Lress.RemoveAt(index);

            SelectedLres = _lressViewModel.Count == 0
                ? null
                : _lressViewModel.Count <= index
                    ? _lressViewModel[index - 1]
                    : _lressViewModel[index];
        }


        /// <summary>
        /// Integer values, paired by index with TpsViewModel; each wrapper accepts only positive
        /// integers.
        /// </summary>
        public List<int> Tps { get; set; }

        private ObservableCollection<SimpleParameterViewModel> _tpsViewModel;

        public ObservableCollection<SimpleParameterViewModel> TpsViewModel
        {
            get => _tpsViewModel;
            set
            {
                if (_tpsViewModel == value) return;
                _tpsViewModel = value;
                NotifyOfPropertyChange(() => TpsViewModel);
            }
        }

        private SimpleParameterViewModel _selectedTp;

        public SimpleParameterViewModel SelectedTp
        {
            get => _selectedTp;
            set
            {
                if (_selectedTp == value) return;
                _selectedTp = value;
                NotifyOfPropertyChange(() => SelectedTp);
                NotifyOfPropertyChange(() => CanRemoveSelectedTp);
            }
        }

        /// <summary>
        /// Adds the same default to both lists so their indexes stay paired.
        /// </summary>
        public void AddTp()
        {
            Tps.Add(6);
            TpsViewModel.Add(ToViewModel(6, "Tp"));
        }

        public bool CanRemoveSelectedTp => SelectedTp != null;

        /// <summary>
        /// Removes the matching index from both lists, then selects the neighbour using the same
        /// rule as above.
        /// </summary>
        public void RemoveSelectedTp()
        {
            var index = _tpsViewModel.IndexOf(SelectedTp);
            if (index == -1) return;

            _tpsViewModel.RemoveAt(index);
            Tps.RemoveAt(index);

            SelectedTp = _tpsViewModel.Count == 0
                ? null
                : _tpsViewModel.Count <= index
                    ? _tpsViewModel[index - 1]
                    : _tpsViewModel[index];
        }

        
        private bool _isReal;

        public bool IsReal
        {
            get => _isReal;
            set
            {
                if (_isReal == value) return;
                _isReal = value;
                NotifyOfPropertyChange(() => IsReal);
            }
        }

        /// <summary>
        /// Updated from ServerAddressViewModel on every text change, valid or not.
        /// </summary>
        public string ServerAddress { get; set; }

        private SimpleParameterViewModel _serverAddressViewModel;

        public SimpleParameterViewModel ServerAddressViewModel
        {
            get => _serverAddressViewModel;
            set
            {
                if (_serverAddressViewModel == value) return;
                _serverAddressViewModel = value;
                NotifyOfPropertyChange(() => ServerAddressViewModel);
            }
        }

        private bool _tl1IsOnTheServer;

        /// <summary>
        /// Sets the flag without raising a change notification and without writing values into the
        /// server fields, unlike the TL1IsOnTheServer setter.
        /// </summary>
        public void SetTL1IsOnTheServer(bool value)
        {
            _tl1IsOnTheServer = value;
        }

        public bool TL1IsOnTheServer
        {
            get => _tl1IsOnTheServer;
            set
            {
                if (_tl1IsOnTheServer == value) return;
                _tl1IsOnTheServer = value;
                // Turning the flag on writes fixed values into the address and port wrappers,
                // whose handlers copy them into ServerAddress and ServerPort. Turning it off
                // leaves both fields as they are.
                if(_tl1IsOnTheServer)
                {
                    ServerAddressViewModel.StringValue = "127.0.0.1";
                    ServerPortViewModel.StringValue = "2323";
                }
                NotifyOfPropertyChange(() => TL1IsOnTheServer);
            }
        }
    

        /// <summary>
        /// Written by the port wrapper's handler only when the text passes validation, so it keeps
        /// the last valid number.
        /// </summary>
        public int ServerPort { get; set; }

        private SimpleParameterViewModel _serverPortViewModel;

        public SimpleParameterViewModel ServerPortViewModel
        {
            get => _serverPortViewModel;
            set
            {
                if (_serverPortViewModel == value) return;
                _serverPortViewModel = value;
                NotifyOfPropertyChange(() => ServerPortViewModel);
            }
        }

        private RealOtdrTl1ServiceParameters.ConnTypes _connType;

        /// <summary>
        /// Returns a new array holding every enum value on each read, for use as the choices of a
        /// selector.
        /// </summary>
        public RealOtdrTl1ServiceParameters.ConnTypes[] ConnTypes => (RealOtdrTl1ServiceParameters.ConnTypes[])Enum.GetValues(typeof(RealOtdrTl1ServiceParameters.ConnTypes));

        public RealOtdrTl1ServiceParameters.ConnTypes ConnType
        {
            get => _connType;
            set
            {
                if (_connType == value) return;
                _connType = value;
                NotifyOfPropertyChange(() => ConnType);
            }
        }

        /// <summary>
        /// Updated from PortNameOrHostViewModel on every text change; an empty value is reported as
        /// an error but is still copied.
        /// </summary>
        public string PortNameOrHost { get; set; }

        private SimpleParameterViewModel _portNameOrHostViewModel;

        public SimpleParameterViewModel PortNameOrHostViewModel
        {
            get => _portNameOrHostViewModel;
            set
            {
                if (_portNameOrHostViewModel == value) return;
                _portNameOrHostViewModel = value;
                NotifyOfPropertyChange(() => PortNameOrHostViewModel);
            }
        }

        private string _portSpeedOrPortNumber;

        public string PortSpeedOrPortNumber
        {
            get => _portSpeedOrPortNumber;
            set
            {
                if (_portSpeedOrPortNumber == value) return;
                _portSpeedOrPortNumber = value;
                NotifyOfPropertyChange(() => PortSpeedOrPortNumber);
            }
        }

        /// <summary>
        /// ApplyOtdrParameter replaces the whole map with the device's map, and Lress is built from
        /// every value in it.
        /// </summary>
        public Dictionary<string, string[]> LmaxToResolutions { get; set; }

        #endregion



        /// <summary>
        /// Runs after the plain values are set and again whenever they are replaced, as in
        /// ApplyOtdrParameter. It re-initializes every wavelength item, rebuilds all wrappers from
        /// the current plain values, subscribes to them, and returns this so the call can be
        /// chained.
        /// </summary>
        public OtdrManageViewModel Initialize()
        {
            foreach (var parameter in Parameters)
            {
                parameter.Initialize(ValidateWavelength);
            }

            // The wrapper collections are rebuilt from the plain lists, so any unsaved text in
            // earlier wrappers is dropped.
            LmaxsViewModel = new ObservableCollection<SimpleParameterViewModel>(Lmaxs.Select(lmax => ToViewModel(lmax, "lmax")));
            LressViewModel = new ObservableCollection<SimpleParameterViewModel>(Lress.Select(lres => ToViewModel(lres, "lres")));
            TpsViewModel = new ObservableCollection<SimpleParameterViewModel>(Tps.Select(tp => ToViewModel(tp, "tp")));

            MainframeIdViewModel = new SimpleParameterViewModel
            {
                ParameterName = "MainframeId",
                StringValue = MainframeId,
                IsValid = s =>
                {
                    // The check uses the full combined name with the current serial number. For
                    // serial "123", with "101#123" already used, entering "101" is rejected.
                    var checkedName = s + "#" + OpticalModuleSerialNumber;
                    return !string.IsNullOrEmpty(s) && AlreadyUsedOtdrNames.All(n => n != checkedName);
                },
                WhyNotValid = s =>
                {
                    var name = s + "#" + OpticalModuleSerialNumber;
                    return string.IsNullOrEmpty(s)
                        ? Strings.IDS_The_value_cannot_be_empty
                        : string.Format(Strings.IDS_X_name_is_already_used, name);
                }
            };

            OpticalModuleSerialNumberViewModel = new SimpleParameterViewModel
            {
                ParameterName = "OpticalModuleSerialNumber",
                StringValue = OpticalModuleSerialNumber,
                IsValid = s =>
                {
                    // Mirrors the mainframe check using the current MainframeId, so a name is
                    // refused when its combination is already used.
                    var checkedName = MainframeId + "#" + s;
                    return !string.IsNullOrEmpty(s) && AlreadyUsedOtdrNames.All(n => n != checkedName);
                },
                WhyNotValid = s =>
                {
                    var name = MainframeId + "#" + s;
                    return string.IsNullOrEmpty(s)
                        ? Strings.IDS_The_value_cannot_be_empty
                        : string.Format(Strings.IDS_X_name_is_already_used, name);
                }
            };

            MaxNumberOfSamplingPointsViewModel = new SimpleParameterViewModel
            {
                ParameterName = "MaxNumberOfSamplingPoints",
                StringValue = MaxNumberOfSamplingPoints.ToString(CultureInfo.InvariantCulture),
                IsValid = s => SimpleParameterViewModel.IsPositiveInt(s) && SimpleParameterViewModel.IsLesOrEqual(s, 300000),
                WhyNotValid = s => !SimpleParameterViewModel.IsPositiveInt(s) ? SimpleParameterViewModel.WhyNotPositiveInt(s) : SimpleParameterViewModel.WhyGreaterThen(300000)
            };

            InnerFiberLengthInMetersViewModel = new SimpleParameterViewModel
            {
                ParameterName = "InnerFiberLengthInMeters",
                StringValue = InnerFiberLengthInMeters.ToString(CultureInfo.InvariantCulture),
                IsValid = s => SimpleParameterViewModel.IsPositiveDouble(s) && SimpleParameterViewModel.IsLesOrEqual(s, 1e6),
                WhyNotValid = s => !SimpleParameterViewModel.IsPositiveDouble(s) ? SimpleParameterViewModel.WhyNotPositiveDouble(s) : SimpleParameterViewModel.WhyGreaterThen(1e6)
            };

            ServerPortViewModel = new SimpleParameterViewModel
            {
                ParameterName = "ServerPort",
                StringValue = ServerPort.ToString(CultureInfo.InvariantCulture),
                IsValid = s => SimpleParameterViewModel.IsPositiveInt(s) && SimpleParameterViewModel.IsLesOrEqual(s, 65536),
                WhyNotValid = s => !SimpleParameterViewModel.IsPositiveInt(s) ? SimpleParameterViewModel.WhyNotPositiveInt(s) : SimpleParameterViewModel.WhyGreaterThen(65536)
            };

            ServerAddressViewModel = new SimpleParameterViewModel
            {
                ParameterName = "ServerAddress",
                StringValue = ServerAddress,
                IsValid = s => !string.IsNullOrEmpty(s),
                WhyNotValid = _ => Strings.IDS_The_value_cannot_be_empty,
            };

            PortNameOrHostViewModel = new SimpleParameterViewModel
            {
                ParameterName = "PortNameOrHost",
                StringValue = PortNameOrHost,
                IsValid = s => !string.IsNullOrEmpty(s),
                WhyNotValid = _ => Strings.IDS_The_value_cannot_be_empty,
            };

            // ------------- подписки
            _subscriptions = new IDisposable[]
            {
                MainframeIdViewModel.TrackProp().RegisterHandler(p => p.StringValue, p =>
                {
                    // The error is recorded before the value is copied, and the copy happens even
                    // for invalid text, so Name can hold a rejected combination while CanOk is
                    // false.
                    AddOrRemoveError("MainframeId", p.Errors);

                    MainframeId = p.StringValue;
                }),
                OpticalModuleSerialNumberViewModel.TrackProp().RegisterHandler(p => p.StringValue, p =>
                {
                    AddOrRemoveError("OpticalModuleSerialNumber", p.Errors);

                    OpticalModuleSerialNumber = p.StringValue;
                }),
                MaxNumberOfSamplingPointsViewModel.TrackProp().RegisterHandler(p => p.HasErrors, _ =>
                {
                    // This watches HasErrors rather than the text, so only a switch between valid
                    // and invalid touches the error list.
                    AddOrRemoveError("MaxNumberOfSamplingPoints", MaxNumberOfSamplingPointsViewModel.Errors);
                }),
                InnerFiberLengthInMetersViewModel.TrackProp().RegisterHandler(p => p.HasErrors, _ =>
                {
                    AddOrRemoveError("InnerFiberLengthInMeters", InnerFiberLengthInMetersViewModel.Errors);
                }),
                ServerPortViewModel.TrackProp().RegisterHandler(p => p.StringValue, p =>
                {
                    AddOrRemoveError("ServerPort", p.Errors);

                    // Invalid text leaves ServerPort at its previous value instead of being
                    // parsed.
                    if (p.HasErrors) return;

                    ServerPort = SimpleParameterViewModel.GetInt(p.StringValue);
                }),
                ServerAddressViewModel.TrackProp().RegisterHandler(p => p.StringValue, p =>
                {
                    AddOrRemoveError("ServerAddress", p.Errors);
                    ServerAddress = p.StringValue;
                }),
                PortNameOrHostViewModel.TrackProp().RegisterHandler(p => p.StringValue, p =>
                {
                    AddOrRemoveError("PortNameOrHost", p.Errors);
                    PortNameOrHost = p.StringValue;
                }),
                this.TrackCollection(x => x.Parameters)
                    .Group(g => g
                    .WatchItemPropertyOrCollectionChange(pa => pa.HasErrors)
                    .NotifyPerOperation(_ => AddOrRemoveError("Parameters", 
                        Parameters.Count == 0
                        ? Strings.IDS_The_value_cannot_be_empty
                        : Parameters.FirstOrDefault(pa => pa.HasErrors)?.Errors ?? string.Empty
                    ))),
                this.TrackCollection(x => x.LmaxsViewModel)
                    .Group(g => g
                    .WatchItemPropertyOrCollectionChange(lmaxVm => lmaxVm.HasErrors)
                    .NotifyPerOperation(_ => AddOrRemoveError("Lmaxs", GetError(LmaxsViewModel)))),
                this.TrackCollection(x => x.LressViewModel)
                    .Group(g => g
                    .WatchItemPropertyOrCollectionChange(lresVm => lresVm.HasErrors)
                    .NotifyPerOperation(_ => AddOrRemoveError("Lress", GetError(LressViewModel)))),
                this.TrackCollection(x => x.TpsViewModel)
                    .Group(g => g
                    .WatchItemPropertyOrCollectionChange(tpVm => tpVm.HasErrors)
                    .NotifyPerOperation(_ => AddOrRemoveError("Tps", GetError(TpsViewModel)))),
            };

            return this;
        }


        /// <summary>
        /// Must run after Initialize because it reads the wrappers. Each list is rebuilt from the
        /// wrapper text with duplicates removed and values sorted, so the texts "2", "0.5", "2"
        /// give Lmaxs [0.5, 2].
        /// </summary>
        public OtdrManageViewModel BeforeSave()
        {
            foreach (var parameter in Parameters)
            {
                parameter.BeforeSave();
            }

            Lmaxs.Clear();
            Lmaxs.AddRange(LmaxsViewModel.Select(vm => SimpleParameterViewModel.GetDouble(vm.StringValue))
                .Distinct().OrderBy(d => d));

            Lress.Clear();
            Lress.AddRange(LressViewModel.Select(vm => SimpleParameterViewModel.GetDouble(vm.StringValue))
                .Distinct().OrderBy(d => d));

            Tps.Clear();
            Tps.AddRange(TpsViewModel.Select(vm => SimpleParameterViewModel.GetInt(vm.StringValue))
                .Distinct().OrderBy(d => d));

            // The two scalars are parsed here because their subscriptions track only errors.
            MaxNumberOfSamplingPoints = SimpleParameterViewModel.GetInt(MaxNumberOfSamplingPointsViewModel.StringValue);
            InnerFiberLengthInMeters = SimpleParameterViewModel.GetDouble(InnerFiberLengthInMetersViewModel.StringValue);
            

            return this;
        }



        #region Helpers

        /// <summary>
        /// Keys of the properties that currently have errors; the add path keeps each key at most
        /// once.
        /// </summary>
        private readonly List<string> _invalidProperties = new List<string>();

        /// <summary>
        /// Добавление или удаление из коллекции ошибки
        /// </summary>
        public void AddOrRemoveError(string propertyName, string error)
        {
            // A null or empty error removes the key, and any other text adds it once. For example,
            // an error under "Tps" followed by an empty error under "Tps" sets CanOk back to true
            // if no other key is listed.
            if (!string.IsNullOrEmpty(error))
            {
                if (!_invalidProperties.Contains(propertyName))
                    _invalidProperties.Add(propertyName);
            }
            else
            {
                if (_invalidProperties.Contains(propertyName))
                    _invalidProperties.Remove(propertyName);
            }
            // Recomputed on every call from the whole list, so one property cannot clear another
            // property's error.
            CanOk = _invalidProperties.Count == 0;
        }

        /// <summary>
        /// An empty collection counts as an error. Otherwise the method returns the first item's
        /// error text, or an empty string when every item is valid, which AddOrRemoveError treats
        /// as no error.
        /// </summary>
        private static string GetError(ObservableCollection<SimpleParameterViewModel> collection)
        {
            return collection.Count == 0
                ? Strings.IDS_The_value_cannot_be_empty
                : collection.FirstOrDefault(lmaxVm => lmaxVm.HasErrors)?.Errors ?? string.Empty;
        }

        /// <summary>
        /// Compares text, not numbers, against every item except the one being checked, and skips
        /// items whose own wavelength text is invalid. So "1310" and "1310.0" are not treated as
        /// equal.
        /// </summary>
        private bool ValidateWavelength (WavelengthParameterViewModel wavelengthParameterViewModel)
        {
            var wavelength = wavelengthParameterViewModel.WavelengthViewModel.StringValue;
            return Parameters.Where(p => p!=wavelengthParameterViewModel)
                .Where(p => !p.WavelengthViewModel.HasErrors)
                .All(p => p.WavelengthViewModel.StringValue != wavelength);
        }
        #endregion



        /// <summary>
        /// Releases every subscription and disposes each wavelength item but keeps the collections.
        /// ApplyOtdrParameter calls this before refilling the lists and calling Initialize again.
        /// </summary>
        public void Dispose()
        {
            foreach (var subscription in _subscriptions)
            {
                subscription.Dispose();
            }

            foreach (var parameter in Parameters)
            {
                parameter.Dispose();
            }

            _subscriptions = null;

        }

    

        /// <summary>
        /// Writes the number as invariant-culture text, so 0.5 appears as "0.5" whatever the UI
        /// culture is. The wrapper then accepts only positive doubles.
        /// </summary>
        private static SimpleParameterViewModel ToViewModel (double d, string parameterName)
        {
            return new SimpleParameterViewModel
            {
                ParameterName = parameterName,
                StringValue = d.ToString(CultureInfo.InvariantCulture),
                IsValid = SimpleParameterViewModel.IsPositiveDouble,
                WhyNotValid = SimpleParameterViewModel.WhyNotPositiveDouble,
            };
        }

        /// <summary>
        /// Integer counterpart, used for Tps; the wrapper accepts only positive integers.
        /// </summary>
        private static SimpleParameterViewModel ToViewModel(int i, string parameterName)
        {
            return new SimpleParameterViewModel
            {
                ParameterName = parameterName,
                StringValue = i.ToString(CultureInfo.InvariantCulture),
                IsValid = SimpleParameterViewModel.IsPositiveInt,
                WhyNotValid = SimpleParameterViewModel.WhyNotPositiveInt,
            };
        }
        
        /// <summary>
        /// Кто-то сохранил OTDR с именем с пробелами, поэтому на экране 
        /// где вводятся OTDRы для добавления его нельзя было сохранить
        /// Не только пробелы у этого имени, но и разные буквы, но на низком уровне не стал применять
        /// алгоритмы исправления этого имени
        /// </summary>
        public void FixName()
        {
            // Returns at once if Name is not among the used names. Otherwise it takes the part
            // after the last '#' of every used name, keeps the parts that parse as int, and picks
            // the smallest number from 1 to 1000 not among them. For used names "a#1", "b#2" and
            // "c#x", the serial becomes "3". Only the serial changes, and First throws if all 1000
            // numbers are taken.
            if (AlreadyUsedOtdrNames.All(x => x != Name)) return;

            var serialNumber = AlreadyUsedOtdrNames
                .Select(x => x.Split('#').Last())
                .Where(x => int.TryParse(x, out _))
                .Select(int.Parse);

            var number = Enumerable.Range(1, 1000).Except(serialNumber).First();

            OpticalModuleSerialNumber = number.ToString();  
        }

        /// <summary>
        ///     Запуск диалога на опциональное чтение данных OTDR
        /// </summary>
        public async Task ReadParametersFromOtdrAsync()
        {
            // The dialog receives this OTDR's Id and Name, plus the project currently selected in
            // the toolbar, which is resolved through IoC.
            var readParametersFromOtdrDialogVm = new ReadOtdrParametersDialogViewModel
            {
                OtdrId = Id,
                ProjectId = IoC.Get<ProjectToolbarViewModel>().SelectedProject.Id,
                OtdrName = Name
            };

            await Caliburn.Micro.IoC.Get<IWindowManager>().ShowDialogAsync(readParametersFromOtdrDialogVm);

            // Changes are applied only if the dialog was confirmed and its result reports success;
            // a null result is treated like a failure.
            if (!readParametersFromOtdrDialogVm.IsOkPressed)
            {
                return;
            }

            var result = readParametersFromOtdrDialogVm.Result;

            if (result?.IsOk == true)
            {
                ApplyOtdrParameter(result.OtdrParameters);
            }
        }

        /// <summary>
        ///     Заполнение настройек OTDR выбранными значениями параметров
        /// </summary>
        private void ApplyOtdrParameter(OtdrParameters otdrParameters)
        {
            // The old subscriptions and items are released before the lists change, and Initialize
            // at the end creates new ones.
            Dispose();

            // Each wavelength label is lower-cased and stripped of any leading 's' and 'm'
            // characters before parsing, so "SM1550" becomes 1550.
            var deviceWavelengths = otdrParameters.WL
                .Select(x => x.ToLowerInvariant().TrimStart('s', 'm'))
                .Select(x => double.Parse(x, CultureInfo.InvariantCulture))
                .ToArray();

            // Removes every item whose wavelength is not within 1e-5 of some device wavelength. i
            // only advances when an item is kept, because RemoveAt shifts the next item into slot
            // i.
            for (var i = 0; i < _parameters.Count;)
            {
                var checkedWavelength = _parameters[i].Wavelength;
                if (deviceWavelengths.Any(wv => Math.Abs(wv - checkedWavelength) < 1e-5))
                {
                    i++;
                    continue;
                }

                _parameters.RemoveAt(i);
            }

            // Device wavelengths not already present are added as new items, while the items kept
            // above retain their earlier settings.
            foreach (var deviceWavelength in deviceWavelengths)
            {
                if (!_parameters.Select(x => x.Wavelength)
                    .Any(wv => Math.Abs(wv - deviceWavelength) < 1e-5))
                {
                    Parameters.Add(new WavelengthParameterViewModel
                    {
                        Wavelength = deviceWavelength
                    }.Initialize(ValidateWavelength));
                }
            }

            // Unlike the resolutions below, these entries are parsed without filtering, so any
            // text that is not a number throws.
            Lmaxs.Clear();
            foreach (var lmaxStr in otdrParameters.LMAX)
            {
                var lmax = double.Parse(lmaxStr, CultureInfo.InvariantCulture);
                Lmaxs.Add(lmax);
            }

            Tps.Clear();
            foreach (var plsStr in otdrParameters.PLS)
            {
                var pls = int.Parse(plsStr);
                Tps.Add(pls);
            }

            Lress.Clear();
            // Every resolution from every lmax entry is pooled, non-numeric text is skipped, and
            // the rest is made unique and sorted. For example, ["0.5","1"] and ["1","auto"] give
            // Lress [0.5, 1].
            foreach (var resolution in otdrParameters.LmaxToResolutions
                .SelectMany(x => x.Value)
                .Where(x => double.TryParse(x, NumberStyles.Float, CultureInfo.InvariantCulture, out _))
                .Select(x => double.Parse(x, CultureInfo.InvariantCulture))
                .Distinct()
                .OrderBy(x => x))
            {
                Lress.Add(resolution);
            }

            LmaxToResolutions = otdrParameters.LmaxToResolutions;

            // Rebuilds all wrappers and subscriptions from the refilled lists, including the
            // wavelength items kept from before.
            Initialize();
        }
    }
}

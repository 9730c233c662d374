/*
 * Holds the OTDR measurement settings a user picks for one RTU and turns them into an
 * OtdrParameters result. Initialize must run first: it fills the port list, registers handlers for
 * Wavelength and DistanceRange changes, then sets Wavelength. Those handlers cascade the
 * selection, so a new wavelength rebuilds the distance ranges, and a new distance range rebuilds
 * the pulse durations, resolutions and averaging times. Name, RefractiveIndex and
 * BackscatterCoefficient are checked through INotifyDataErrorInfo, and CanOk follows the error
 * set. Dispose releases the two handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Caliburn.Micro;
using FiberizerApi.Shared.Models;
using FiberizerWeb.Utils;
using Languages;
using Brasazo.SharedCommons.Mvvm.PropertyObserver;

namespace FiberizerWeb.ViewModels.Dialogs
{
    public class RtuMeasurementParametersDialogViewModel : Fiberizer.Common.ScreenDialogViewModel, IDisposable, INotifyDataErrorInfo
    {
        public ApiRtu Model { get; private set; }

        /// <summary>
        /// Returns this so creation and setup can be chained.
        /// </summary>
        public RtuMeasurementParametersDialogViewModel Initialize(ApiRtu apiRtu)
        {
            Model = apiRtu;
            // Ports are zero-based indexes, e.g. PortsCount 4 gives [0, 1, 2, 3]; a null count
            // gives an empty list, and Port then becomes 0 from FirstOrDefault, not null.
            Ports = Enumerable.Range(0, apiRtu.PortsCount ?? 0).ToList();
            Port = Ports.FirstOrDefault();

            // Wavelength must be a key of Model.LaserUnits, or the lookup throws; that
            // wavelength's distance-range keys become the choices.
            _wavelengthSubscription = this.TrackProp().RegisterHandler(x => x.Wavelength, _ =>
            {
                var distanceRanges = Model.LaserUnits[Wavelength];
                var tempDistanceRange = DistanceRange;
                DistanceRanges = distanceRanges.Keys.ToList();
                // Keeps the previous distance range if the new wavelength offers it, otherwise
                // takes the first one; First throws if the wavelength has no ranges.
                DistanceRange = DistanceRanges.Contains(tempDistanceRange) ? tempDistanceRange : DistanceRanges.First();
                // When the range string is unchanged, the setter's equality check skips
                // notification, so it is raised here to make the DistanceRange handler rebuild the
                // dependent lists for the new wavelength.
                if (DistanceRange == tempDistanceRange)
                    NotifyOfPropertyChange(() => DistanceRange);
            });

            // Each dependent list is replaced from the settings for the current wavelength and
            // range, and each selection survives only if the new list still contains it; otherwise
            // the first entry is chosen.
            _distanceRangeSubscription = this.TrackProp().RegisterHandler(x => x.DistanceRange, _ =>
            {
                var laserUnitSetting = Model.LaserUnits[Wavelength][DistanceRange];

                var tempPulseDuration = PulseDuration;
                PulseDurations = laserUnitSetting.PulseDurations;
                PulseDuration = PulseDurations.Contains(tempPulseDuration) ? tempPulseDuration : PulseDurations.First();

                // tempPulseDuration is reused only as a holding variable for the previous
                // Resolution and, below, the previous AveragingTime.
                tempPulseDuration = Resolution;
                Resolutions = laserUnitSetting.Resolutions;
                Resolution = Resolutions.Contains(tempPulseDuration) ? tempPulseDuration : Resolutions.First();

                tempPulseDuration = AveragingTime;
                AveragingTimes = laserUnitSetting.AveragingTimes;
                AveragingTime = AveragingTimes.Contains(tempPulseDuration) ? tempPulseDuration : AveragingTimes.First();
            });

            // Assigned after both handlers are registered, so setting Wavelength here starts the
            // cascade that fills every dependent list.
            Wavelengths = apiRtu.LaserUnits.Keys.ToList();
            Wavelength = Wavelengths.First();
            return this;
        }


        /// <summary>
        /// Nullable .Value throws if RefractiveIndex or BackscatterCoefficient is null, and
        /// int.Parse throws unless PulseDuration holds an integer string.
        /// </summary>
        public RtuApi.Shared.Models.OtdrParameters GetResult()
        {
            return new RtuApi.Shared.Models.OtdrParameters
            {
                MeasurementType = RtuApi.Shared.Models.ApiMeasurementType.AutoWithCurrentParams,
                BackscatterCoefficient = BackscatterCoefficient.Value,
                RefractiveIndex = RefractiveIndex.Value,
                LaserUnit = Wavelength,
                DistanceRange = DistanceRange,
                PulseDuration = int.Parse(PulseDuration),
                Resolution = Resolution,
                AveragingTime = AveragingTime,
            };
        }

        /// <summary>
        /// Kept so Dispose can release them; they are set only in Initialize.
        /// </summary>
        CompositionObserver<RtuMeasurementParametersDialogViewModel> _wavelengthSubscription;
        CompositionObserver<RtuMeasurementParametersDialogViewModel> _distanceRangeSubscription;



        private string _name;
        public string Name
        {
            get => _name;
            set
            {
                if (_name == value)
                    return;
                _name = value;
                // Validation runs before the change notification, so bound error displays read the
                // updated error set; each call re-checks all three validated fields.
                Validate();
                NotifyOfPropertyChange(() => Name);
            }
        }

        private List<string> _wavelengths;
        public List<string> Wavelengths
        {
            get => _wavelengths;
            set
            {
                if (_wavelengths == value)
                    return;
                _wavelengths = value;
                NotifyOfPropertyChange(() => Wavelengths);
            }
        }

        private string _wavelength;
        public string Wavelength
        {
            get => _wavelength;
            set
            {
                if (_wavelength == value)
                    return;
                _wavelength = value;
                NotifyOfPropertyChange(() => Wavelength);
            }
        }

        public List<int> Ports { get; set; }

        private int? _port;
        public int? Port
        {
            get => _port;
            set
            {
                if (_port == value)
                    return;
                _port = value;
                NotifyOfPropertyChange(() => Port);
            }
        }

        /// <summary>
        /// Starts inside the accepted range [1.2; 2] checked in Validate.
        /// </summary>
        private double? _refractiveIndex = 1.496;
        public double? RefractiveIndex
        {
            get => _refractiveIndex;
            set
            {
                if (_refractiveIndex == value)
                    return;
                _refractiveIndex = value;
                Validate();
                NotifyOfPropertyChange(() => RefractiveIndex);
            }
        }

        /// <summary>
        /// Starts inside the accepted range [-90; -50] checked in Validate.
        /// </summary>
        private double? _backscatterCoefficient = -80;
        public double? BackscatterCoefficient
        {
            get => _backscatterCoefficient;
            set
            {
                if (_backscatterCoefficient == value)
                    return;
                _backscatterCoefficient = value;
                Validate();
                NotifyOfPropertyChange(() => BackscatterCoefficient);
            }
        }

        /// <summary>
        /// Kept as a string to match the offered list; GetResult parses it to an int.
        /// </summary>
        private string _pulseDuration;
        public string PulseDuration
        {
            get => _pulseDuration;
            set
            {
                if (_pulseDuration == value)
                    return;
                _pulseDuration = value;
                NotifyOfPropertyChange(() => PulseDuration);
            }
        }

        private List<string> _pulseDurations;
        public List<string> PulseDurations
        {
            get => _pulseDurations;
            set
            {
                if (_pulseDurations == value)
                    return;
                _pulseDurations = value;
                NotifyOfPropertyChange(() => PulseDurations);
            }
        }

        private List<string> _distanceRanges;
        public List<string> DistanceRanges
        {
            get => _distanceRanges;
            set
            {
                if (_distanceRanges == value)
                    return;
                _distanceRanges = value;
                NotifyOfPropertyChange(() => DistanceRanges);
            }
        }

        private string _distanceRange;
        public string DistanceRange
        {
            get => _distanceRange;
            set
            {
                if (_distanceRange == value)
                    return;
                _distanceRange = value;
                NotifyOfPropertyChange(() => DistanceRange);
            }
        }

        private string _resolution;
        public string Resolution
        {
            get => _resolution;
            set
            {
                if (_resolution == value)
                    return;
                _resolution = value;
                NotifyOfPropertyChange(() => Resolution);
            }
        }

        private List<string> _resolutions;
        public List<string> Resolutions
        {
            get => _resolutions;
            set
            {
                if (_resolutions == value)
                    return;
                _resolutions = value;
                NotifyOfPropertyChange(() => Resolutions);
            }
        }

        private string _averagingTime;       
        public string AveragingTime
        {
            get => _averagingTime;
            set
            {
                if (_averagingTime == value)
                    return;
                _averagingTime = value;
                NotifyOfPropertyChange(() => AveragingTime);
            }
        }

        private List<string> _averagingTimes;
        public List<string> AveragingTimes
        {
            get => _averagingTimes;
            set
            {
                if (_averagingTimes == value)
                    return;
                _averagingTimes = value;
                NotifyOfPropertyChange(() => AveragingTimes);
            }
        }

        /// <summary>
        /// Maps a property name to its single current error message; a newer message replaces the
        /// older one.
        /// </summary>
        private readonly Dictionary<string, string> _errors = new Dictionary<string, string>();

        /// <summary>
        /// A null or empty name returns every current message, an unknown name returns an empty
        /// list, and a known name returns a one-item list.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
                return _errors.Values;

            if (!_errors.ContainsKey(propertyName))
                return new List<string>();

            return new List<string> { _errors[propertyName] };
        }

        /// <summary>
        /// Each field either gets an error or has its error cleared, so stale messages disappear
        /// once input is fixed.
        /// </summary>
        void Validate()
        {
            // IsNullOrWhiteSpace alone also covers null and empty, so a name of only spaces counts
            // as empty.
            if (string.IsNullOrEmpty(_name) || string.IsNullOrWhiteSpace(_name))
                AddError(() => Name, Strings.IDS_The_value_cannot_be_empty);
            else
                RemoveError(() => Name);

            // NaN is treated like a missing value. A value such as 2.1 fails the range test and
            // produces the message with range [1.2; 2].
            if (_refractiveIndex == null || double.IsNaN(_refractiveIndex.Value))
                AddError(() => RefractiveIndex, Strings.IDS_The_value_cannot_be_empty);
            else if (_refractiveIndex < 1.2 || 2d < _refractiveIndex)
                AddError(() => RefractiveIndex, $"{Strings.IDS_should_be_in_range} [{1.2}; {2d}]");
            else
                RemoveError(() => RefractiveIndex);

            // Same pattern as the refractive index: e.g. -95 or -40 lies outside [-90; -50] and
            // gets the range message.
            if (_backscatterCoefficient == null || double.IsNaN(_backscatterCoefficient.Value))
                AddError(() => BackscatterCoefficient, Strings.IDS_The_value_cannot_be_empty);
            else if (_backscatterCoefficient < -90d || -50d < _backscatterCoefficient)
                AddError(() => BackscatterCoefficient, $"{Strings.IDS_should_be_in_range} [{-90d}; {-50d}]");
            else
                RemoveError(() => BackscatterCoefficient);


            // CanOk is updated only here, so it changes only when Name, RefractiveIndex or
            // BackscatterCoefficient is set.
            CanOk = !HasErrors;
        }

        public bool HasErrors => _errors.Any();

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// Turns an expression such as () =&gt; Name into the key "Name" through its member name.
        /// </summary>
        void AddError<TProperty>(System.Linq.Expressions.Expression<Func<TProperty>> property, string error)
        {
            AddError(property.GetMemberInfo().Name, error);
        }

        void RemoveError<TProperty>(System.Linq.Expressions.Expression<Func<TProperty>> property)
        {
            RemoveError(property.GetMemberInfo().Name);
        }

        /// <summary>
        /// Raises ErrorsChanged even when the same message was already stored for that property.
        /// </summary>
        void AddError(string propertyName, string error)
        {
            _errors[propertyName] = error;
            ErrorsChanged.Raise(this, new DataErrorsChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises no event when the property had no error, so clearing an already valid field stays
        /// silent.
        /// </summary>
        void RemoveError(string propertyName)
        {
            if (!_errors.ContainsKey(propertyName))
                return;
            _errors.Remove(propertyName);
            ErrorsChanged.Raise(this, new DataErrorsChangedEventArgs(propertyName));
        }

        public void Dispose()
        {
            // Both observers exist only after Initialize has run.
            _wavelengthSubscription.Dispose();
            _distanceRangeSubscription.Dispose();
        }
    }
}

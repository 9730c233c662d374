/*
 * Models one editable server connection: a name, a server address and the API URL learned from
 * that server, with each part reporting its own validation errors. The name checks itself as soon
 * as it is set, for emptiness and for a duplicate among the shared connection list. The address
 * sends each new value through a half-second throttle onto the dispatcher, then checks it and asks
 * the server for its API URL. It writes that URL back onto the entry that owns it.
 * ConnectionInfoViewModel gathers both parts' errors by property name, and Initialize must run
 * with the full list before the address is edited.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Caliburn.Micro;
using Fiberizer.Common;
using FiberizerWeb.Abstract;
using Languages;
using Brasazo.SharedCommons.Mvvm.PropertyObserver;

namespace FiberizerWeb.ViewModels
{
    public class ConnectionInfoViewModel : PropertyChangedBase, INotifyDataErrorInfo
    {
        public ConnectionInfoViewModel()
        {
        }

        /// <summary>
        /// Passing isLoadedFromStorage to both parts makes the first assignment below skip
        /// validation, so stored values are not rejected or pinged on load.
        /// </summary>
        public ConnectionInfoViewModel(string name, string serverUrl, string apiUrl, bool isLoadedFromStorage, bool isDefault)
        {
            IsDefault = isDefault;
            ApiUrl = apiUrl;
            Name = new NameViewModel(isLoadedFromStorage) { StringValue = name };
            ServerUrl = new ServerUrlViewModel(isLoadedFromStorage) { StringValue = serverUrl };
        }

        /// <summary>
        /// Expects Name and ServerUrl to be set, as the parameterless constructor leaves them null.
        /// The handlers send each part's HasErrors changes to RefreshError under the keys "Name"
        /// and "ServerUrl".
        /// </summary>
        public void Initialize(IEnumerable<ConnectionInfoViewModel> connectionRef)
        {
            _subscriptions = new IDisposable[]
            {
                CompositionObserver.TrackProp(Name).RegisterHandler(x => x.HasErrors, x => RefreshError("Name", x, x.Errors)),
                CompositionObserver.TrackProp(ServerUrl).RegisterHandler(x => x.HasErrors, x => RefreshError("ServerUrl", x, x.Errors))
            };
            // Every entry gets the same list, which includes the entry itself. The duplicate
            // checks skip the owner by comparing with this instance.
            Name.ConnectionsRef = connectionRef;
            ServerUrl.ConnectionsRef = connectionRef;
        }

        #region Props

        public NameViewModel Name { get; set; }
        public string ApiUrl { get; set; }
        public ServerUrlViewModel ServerUrl { get; set; }
        public bool IsDefault { get; private set; }

        #endregion

        private IDisposable[] _subscriptions;
        /// <summary>
        /// Holds one message per failing part, keyed by the same names RefreshError receives.
        /// </summary>
        private readonly Dictionary<string, string> _errors = new Dictionary<string, string>();

        /// <summary>
        /// A null or empty name returns every stored message. An unknown name returns an empty
        /// array rather than null.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
                return _errors.Values;
            if (!_errors.TryGetValue(propertyName, out var value))
                return new string[] { };
            return new[] { value };
        }

        private string _Errors;
        /// <summary>
        /// This is only the joined display text. HasErrors reads the dictionary, so the two can
        /// differ until RefreshError rebuilds this string.
        /// </summary>
        public string Errors
        {
            get { return _Errors; }
            set
            {
                if (_Errors == value)
                    return;
                _Errors = value;
                NotifyOfPropertyChange(() => Errors);
                NotifyOfPropertyChange(() => HasErrors);
            }
        }

        public bool HasErrors => _errors.Any();
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// An entry is added only when its key is absent. A part that changes from one error to
        /// another keeps its first message here until it becomes valid and is removed.
        /// </summary>
        public void RefreshError(string propertyName, INotifyDataErrorInfo errInfo, string errorValue)
        {
            if (errInfo.HasErrors)
            {
                if (!_errors.ContainsKey(propertyName))
                {
                    _errors.Add(propertyName, errorValue);
                    ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
                }
            }
            else if (_errors.ContainsKey(propertyName))
            {
                _errors.Remove(propertyName);
                ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
            }

            NotifyOfPropertyChange(nameof(HasErrors));
            // With both parts failing, this gives two lines: "Name " followed by the name message
            // and "ServerUrl " followed by the address message. With none failing, it gives an
            // empty string.
            Errors = string.Join("\n", _errors.Select(keyValue => keyValue.Key + " " + keyValue.Value));
        }
    }

    public class NameViewModel : PropertyChangedBase, ICloneable, INotifyDataErrorInfo
    {
        /// <summary>
        /// Null until Initialize runs. While it is null, only emptiness is checked.
        /// </summary>
        public IEnumerable<ConnectionInfoViewModel> ConnectionsRef;
        private bool _isLoadedFromStorage;

        public NameViewModel(bool isLoadedFromStorage = false)
        {
            _isLoadedFromStorage = isLoadedFromStorage;
        }

        private string _stringValue;

        public string StringValue
        {
            get { return _stringValue; }
            set
            {
                if (_stringValue == value)
                    return;
                _stringValue = value;
                // The flag skips validation for the stored value. It is cleared below, so every
                // later assignment validates.
                if (!_isLoadedFromStorage)
                {
                    var empty = _stringValue.IsNullOrEmpty();
                    // This is an exact, case-sensitive match against every other entry's name. It
                    // is skipped for an empty value, which is already an error.
                    var dubbed = empty == false && ConnectionsRef != null && ConnectionsRef.Any(x => !x.Name.Equals(this) && x.Name.StringValue == _stringValue);
                    // The message is cleared first, so setting the same message again still raises
                    // change notifications for the bound view.
                    Errors = null;
                    if (empty || dubbed)
                    {
                        Errors = WhyNotValid(empty, dubbed);
                        ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(nameof(StringValue)));
                    }
                    else ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(nameof(StringValue)));
                }

                _isLoadedFromStorage = false;
                NotifyOfPropertyChange(() => HasErrors);
                NotifyOfPropertyChange(() => StringValue);
            }
        }

        /// <summary>
        /// Emptiness takes priority over a duplicate. The unknown-error text is returned only if
        /// called with both flags false.
        /// </summary>
        string WhyNotValid(bool empty, bool dubbed)
        {
            if (empty)
                return Strings.IDS_The_value_cannot_be_empty;
            if (dubbed)
                return Strings.IDS_Server_name_exist;
            return Strings.IDS_Error_UnknownError;
        }

        private string _errors;

        public string Errors
        {
            get { return _errors; }
            set
            {
                if (_errors == value)
                    return;
                _errors = value;
                NotifyOfPropertyChange(() => Errors);
                NotifyOfPropertyChange(() => HasErrors);
            }
        }

        public bool HasErrors => !string.IsNullOrEmpty(Errors);

        /// <summary>
        /// The property name is ignored because this object reports only one message.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (!string.IsNullOrEmpty(Errors))
                yield return Errors;
        }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// The value is copied straight into the field, so the copy raises no notification and runs
        /// no validation. ConnectionsRef and Errors are not copied.
        /// </summary>
        public object Clone()
        {
            var clone = new NameViewModel(_isLoadedFromStorage);
            clone.CloneStringValue(StringValue);
            return clone;
        }

        private void CloneStringValue(string value)
        {
            _stringValue = value;
        }
    }

    public class ServerUrlViewModel : PropertyChangedBase, ICloneable, INotifyDataErrorInfo
    {
        public ServerUrlViewModel(bool isLoadedFromStorage = false)
        {
            _isLoadedFromStorage = isLoadedFromStorage;
            // Throttle passes on a value only after half a second with no newer one.
            // ObserveOnDispatcher runs Validate on the dispatcher of the thread that builds this
            // object.
            _subscription = _addressSubject
                .Throttle(TimeSpan.FromSeconds(0.5))
                .ObserveOnDispatcher()
                .Subscribe(Validate);
        }

        private bool _isLoadedFromStorage;
        /// <summary>
        /// This is true while a check, including the server call, is running. It stops a second
        /// check from starting.
        /// </summary>
        private bool _busyFlag;
        /// <summary>
        /// This subject keeps only the latest address.
        /// </summary>
        private readonly ReplaySubject<string> _addressSubject = new ReplaySubject<string>(1);
        private IDisposable _subscription;
        public IEnumerable<ConnectionInfoViewModel> ConnectionsRef;

        private void Validate(string address)
        {
            // This skips the first throttled value after loading from storage, then clears the
            // flag.
            if (_isLoadedFromStorage)
            {
                _isLoadedFromStorage = false;
                return;
            }

            if (_busyFlag)
            {
                // The current value goes back through the throttle, so it is checked about half a
                // second after the running check.
                _addressSubject.OnNext(StringValue);
                return;
            }

            IoC.Get<IExceptionHandler>()
                .RunSafely(BusyIndicatorState.TestConnection, async () =>
                {
                    _busyFlag = true;
                    try
                    {
                        // This is true only when the current StringValue is null or empty and the
                        // list holds at least one other entry.
                        var empty = ConnectionsRef.Any(x => !x.ServerUrl.Equals(this) && StringValue.IsNullOrEmpty());
                        var dubbed = false;
                        string apiUrl = null;

                        // The throttled address is compared with the other entries' addresses by
                        // exact string equality.
                        if (!empty) dubbed = ConnectionsRef.Any(x => !x.ServerUrl.Equals(this) && x.ServerUrl.StringValue == address);

                        // The server is asked only for a non-empty, unique address. Otherwise
                        // apiUrl stays null.
                        if (!dubbed && !empty)
                            apiUrl = await PingServer(address);

                        Errors = null;
                        if (!empty && !dubbed && apiUrl != null)
                        {
                            // Requires this instance to be in ConnectionsRef, because indexing an
                            // empty result throws.
                            ConnectionsRef.Where(x => x.ServerUrl.Equals(this)).ToList()[0].ApiUrl = apiUrl;
                            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(nameof(StringValue)));
                        }
                        else
                        {
                            // apiUrl is also null when the value is empty or a duplicate, but
                            // those reasons are checked first.
                            Errors = WhyNotValid(empty, dubbed, apiUrl == null);
                            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(nameof(StringValue)));
                        }
                    }
                    finally
                    {
                        // Cleared even when the check throws, so later values are not retried
                        // forever.
                        _busyFlag = false;
                    }
                });
        }

        private string _stringValue;

        public string StringValue
        {
            get { return _stringValue; }
            set
            {
                if (_stringValue == value)
                    return;
                _stringValue = value;
                // Validation has not run yet, so HasErrors still reflects the previous value.
                NotifyOfPropertyChange(nameof(HasErrors));
                NotifyOfPropertyChange(nameof(StringValue));
                // Each accepted change starts the throttled validation set up in the constructor.
                _addressSubject.OnNext(StringValue);
            }
        }

        string WhyNotValid(bool empty, bool dubbed, bool accessDenied)
        {
            if (empty)
                return Strings.IDS_The_value_cannot_be_empty;
            if (dubbed)
                return Strings.IDS_Server_with_such_url_exist;
            if (accessDenied)
                return Strings.IDS_Server_doesnt_exist_or_access_denied;
            return Strings.IDS_Error_UnknownError;
        }

        /// <summary>
        /// Returns the API URL the server reports, or null after logging any failure. A server that
        /// reports a null URL also gives null and is treated as unreachable.
        /// </summary>
        private static async System.Threading.Tasks.Task<string> PingServer(string address)
        {
            var factory = IoC.Get<WcfServicesFactory>();
            try
            {
                var aliveService = factory.CreateAliveServiceClient(address);
                var temp = await aliveService.GetConnectionInfoAsync();
                return temp.ApiUrl;
            }
            catch (Exception ex)
            {
                IoC.Get<IApplicationLogger>().Error(ex, "Cannot connect to AliveService.svc");
            }

            return null;
        }

        private string _errors;

        public string Errors
        {
            get { return _errors; }
            set
            {
                if (_errors == value)
                    return;
                _errors = value;
                NotifyOfPropertyChange(() => Errors);
                NotifyOfPropertyChange(() => HasErrors);
            }
        }

        public bool HasErrors => !string.IsNullOrEmpty(Errors);

        public IEnumerable GetErrors(string propertyName)
        {
            if (!string.IsNullOrEmpty(Errors))
                yield return Errors;
        }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// The copy builds its own throttled subscription but does not push the copied value, so
        /// nothing is validated.
        /// </summary>
        public object Clone()
        {
            var clone = new ServerUrlViewModel(_isLoadedFromStorage);
            clone.CloneStringValue(StringValue);
            return clone;
        }

        private void CloneStringValue(string value)
        {
            _stringValue = value;
        }
    }
}

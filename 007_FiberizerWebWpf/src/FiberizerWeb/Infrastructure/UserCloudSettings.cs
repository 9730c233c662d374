/*
 * Holds the user's stored settings in one UserSettingsData object and the session-only choices in
 * fields, exposing both as notifying properties for binding. Init replaces the data and then
 * announces it through Refresh and SettingsInitialized. SaveUserSettingAsync sends that same
 * object to the current data store. The OTDR threshold methods resolve a wavelength against the
 * user's table or the defaults, and the setters copy defaults into the user's table on the first
 * change. The OLTS methods read and replace their own table and signal OltsThresholdsUpdated.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Caliburn.Micro;
using FiberizerShared;
using FiberizerWeb.ViewModels;
using Brasazo.SorExaminer.EventsTable;
using SchemeEditorShared.V1;

namespace FiberizerWeb.Infrastructure
{
    // The user's settings of the current data store (page size, analysis and pass/fail thresholds) and of the session
    // (file order, last project, trace display); the thresholds' settings for the pass/fail checkers.
    public class UserCloudSettings : PropertyChangedBase, IOtdrThresholdCheckerSettings, IOltsThresholdCheckerSettings, IVscoutValidationSettings
    {
        /// <summary>
        /// Starts as fresh defaults so properties can be read before Init runs. Init replaces this
        /// object, and every _data-backed property reads through whichever instance is current.
        /// </summary>
        private UserSettingsData _data = new UserSettingsData(true);
        /// <summary>
        /// The ordering, filter and display fields, like LastProjectId, live only in memory. They
        /// are not part of _data, so SaveUserSettingAsync does not store them.
        /// </summary>
        private OrderBy _orderBy = OrderBy.Name;
        private bool _orderAscending = true;
        private string _myProtoCablesFilter;
        private bool _showLsaLine = true;
        private bool _showEventSegments = true;
        /// <summary>
        /// These two carry no data: a new object is assigned only to raise a change that listeners
        /// watch.
        /// </summary>
        private object _settingsInitialized;
        private object _oltsThresholdsUpdated;

        public void Init(UserSettingsData data)
        {
            // A null argument gets fresh defaults. A page size of 0 or less is replaced with
            // UserSettingsData.DefaultPageSize, and a positive one is kept.
            _data = data ?? new UserSettingsData(true);
            if (_data.PageSize <= 0)
                _data.PageSize = UserSettingsData.DefaultPageSize;
            // Refresh raises a change for every property so bindings reread the new _data.
            // SettingsInitialized is set afterwards, so its listeners see the loaded values.
            Refresh();
            SettingsInitialized = new object();
        }

        public Task SaveUserSettingAsync()
        {
            // Saves the same _data instance the properties write into, so setters change only
            // memory until this runs. The data store is resolved through IoC at each call.
            return IoC.Get<DataStore>().Current.SaveUserSettings(_data);
        }

        public object SettingsInitialized
        {
            get { return _settingsInitialized; }
            set { _settingsInitialized = value; NotifyOfPropertyChange(() => SettingsInitialized); }
        }

        public object OltsThresholdsUpdated
        {
            get { return _oltsThresholdsUpdated; }
            set { _oltsThresholdsUpdated = value; NotifyOfPropertyChange(() => OltsThresholdsUpdated); }
        }

        public int PageSize
        {
            get { return _data.PageSize; }
            // Like the other setters, this raises a change even for an equal value and checks
            // nothing. Only Init corrects a non-positive page size.
            set { _data.PageSize = value; NotifyOfPropertyChange(() => PageSize); }
        }

        public OrderBy OrderBy
        {
            get { return _orderBy; }
            set { _orderBy = value; NotifyOfPropertyChange(() => OrderBy); }
        }

        public bool OrderAscending
        {
            get { return _orderAscending; }
            set { _orderAscending = value; NotifyOfPropertyChange(() => OrderAscending); }
        }

        /// <summary>
        /// A plain property: changing it raises no notification.
        /// </summary>
        public Guid? LastProjectId { get; set; }

        public string MyProtoCablesFilter
        {
            get { return _myProtoCablesFilter; }
            set { _myProtoCablesFilter = value; NotifyOfPropertyChange(() => MyProtoCablesFilter); }
        }

        public bool ShowLsaLine
        {
            get { return _showLsaLine; }
            set { _showLsaLine = value; NotifyOfPropertyChange(() => ShowLsaLine); }
        }

        public bool ShowEventSegments
        {
            get { return _showEventSegments; }
            set { _showEventSegments = value; NotifyOfPropertyChange(() => ShowEventSegments); }
        }

        #region Analysis thresholds

        /// <summary>
        /// Setting one replaces the stored value in _data and notifies under the property's own
        /// name.
        /// </summary>
        public AnalyzeThresholds DefaultAnalyzeThresholds
        {
            get { return _data.DefaultAnalyzeThresholds; }
            set { _data.DefaultAnalyzeThresholds = value; NotifyOfPropertyChange(() => DefaultAnalyzeThresholds); }
        }

        public AnalyzeThresholds DefaultTightAnalyzeThresholds
        {
            get { return _data.DefaultTightAnalyzeThresholds; }
            set { _data.DefaultTightAnalyzeThresholds = value; NotifyOfPropertyChange(() => DefaultTightAnalyzeThresholds); }
        }

        public AnalyzeThresholds CustomAnalyzeThresholds
        {
            get { return _data.CustomAnalyzeThresholds; }
            set { _data.CustomAnalyzeThresholds = value; NotifyOfPropertyChange(() => CustomAnalyzeThresholds); }
        }

        #endregion

        #region OTDR pass/fail

        public bool EnableOtdrPassFail
        {
            get { return _data.EnableOtdrPassFail; }
            set { _data.EnableOtdrPassFail = value; NotifyOfPropertyChange(() => EnableOtdrPassFail); }
        }

        public bool PassFailUseDefaults
        {
            get { return _data.PassFailUseDefaults; }
            set { _data.PassFailUseDefaults = value; NotifyOfPropertyChange(() => PassFailUseDefaults); }
        }

        /// <summary>
        /// The property names differ from the _data fields they map to (ConnectorLossActive reads
        /// PassFailConnectorLossActive), so a rename on either side must keep the pairing.
        /// </summary>
        public bool ConnectorLossActive
        {
            get { return _data.PassFailConnectorLossActive; }
            set { _data.PassFailConnectorLossActive = value; NotifyOfPropertyChange(() => ConnectorLossActive); }
        }

        public bool SpliceLossActive
        {
            get { return _data.PassFailSpliceLossActive; }
            set { _data.PassFailSpliceLossActive = value; NotifyOfPropertyChange(() => SpliceLossActive); }
        }

        public bool ReflectanceActive
        {
            get { return _data.PassFailReflectanceActive; }
            set { _data.PassFailReflectanceActive = value; NotifyOfPropertyChange(() => ReflectanceActive); }
        }

        public bool AttenuationActive
        {
            get { return _data.PassFailAttenuationActive; }
            set { _data.PassFailAttenuationActive = value; NotifyOfPropertyChange(() => AttenuationActive); }
        }

        public bool TotalLossActive
        {
            get { return _data.PassFailTotalLossActive; }
            set { _data.PassFailTotalLossActive = value; NotifyOfPropertyChange(() => TotalLossActive); }
        }

        public bool TotalORLActive
        {
            get { return _data.PassFailTotalORLActive; }
            set { _data.PassFailTotalORLActive = value; NotifyOfPropertyChange(() => TotalORLActive); }
        }

        public bool FiberLengthActive
        {
            get { return _data.PassFailFiberLengthActive; }
            set { _data.PassFailFiberLengthActive = value; NotifyOfPropertyChange(() => FiberLengthActive); }
        }

        /// <summary>
        /// These getters fall back to the defaults rather than fail for a wavelength the user has
        /// not set, through GetOtdrThresholds.
        /// </summary>
        public double GetConnectorLoss(int wavelen) => GetOtdrThresholds(wavelen).ConnectorLoss;
        public double GetSpliceLoss(int wavelen) => GetOtdrThresholds(wavelen).SpliceLoss;
        public double GetReflectance(int wavelen) => GetOtdrThresholds(wavelen).Reflectance;
        public double GetAttenuation(int wavelen) => GetOtdrThresholds(wavelen).Attenuation;
        public double GetTotalLoss(int wavelen) => GetOtdrThresholds(wavelen).TotalLoss;
        public double GetTotalOrl(int wavelen) => GetOtdrThresholds(wavelen).TotalOrl;
        public double GetFiberLenght(int wavelen) => GetOtdrThresholds(wavelen).FiberLenght;

        /// <summary>
        /// Each setter changes one value of a wavelength's user thresholds. If that wavelength is
        /// missing, it first creates the entry from the current effective values.
        /// </summary>
        public void SetPassFailConnectorLoss(int wavelen, double value) => SetOtdrThreshold(wavelen, x => x.ConnectorLoss = value);
        public void SetPassFailSpliceLoss(int wavelen, double value) => SetOtdrThreshold(wavelen, x => x.SpliceLoss = value);
        public void SetPassFailReflectance(int wavelen, double value) => SetOtdrThreshold(wavelen, x => x.Reflectance = value);
        public void SetPassFailAttenuation(int wavelen, double value) => SetOtdrThreshold(wavelen, x => x.Attenuation = value);
        public void SetPassFailTotalLoss(int wavelen, double value) => SetOtdrThreshold(wavelen, x => x.TotalLoss = value);
        public void SetPassFailTotalOrl(int wavelen, double value) => SetOtdrThreshold(wavelen, x => x.TotalOrl = value);
        public void SetPassFailFiberLenght(int wavelen, double value) => SetOtdrThreshold(wavelen, x => x.FiberLenght = value);

        /// <summary>
        /// Unlike the Get methods, these give false and 0 when the chosen table lacks the
        /// wavelength, with no fallback to 1310. In user mode, a wavelength present only in the
        /// defaults also counts as missing.
        /// </summary>
        public bool TryGetSpliceLoss(int wavelen, out double loss) => TryGetOtdrThreshold(wavelen, x => x.SpliceLoss, out loss);
        public bool TryGetConnectorLoss(int wavelen, out double loss) => TryGetOtdrThreshold(wavelen, x => x.ConnectorLoss, out loss);
        public bool TryGetReflectance(int wavelen, out double refl) => TryGetOtdrThreshold(wavelen, x => x.Reflectance, out refl);
        public bool TryGetAttenuation(int wavelen, out double attn) => TryGetOtdrThreshold(wavelen, x => x.Attenuation, out attn);

        // The user's thresholds of the wavelength, else the defaults (an unknown wavelength gets 1310's).
        private PassFailOtdrThresholds GetOtdrThresholds(int wavelen)
        {
            PassFailOtdrThresholds thresholds;
            // The user's entry wins only while PassFailUseDefaults is off and the wavelength is in
            // the user table. Otherwise the default table is tried, then its 1310 entry, which
            // UserSettingsData.Default must contain or the last step throws.
            if (!PassFailUseDefaults && _data.PassFailOtdrThresholds.TryGetValue(wavelen, out thresholds))
                return thresholds;
            return UserSettingsData.Default.PassFailOtdrThresholds.TryGetValue(wavelen, out thresholds)
                ? thresholds
                : UserSettingsData.Default.PassFailOtdrThresholds[1310];
        }

        private bool TryGetOtdrThreshold(int wavelen, Func<PassFailOtdrThresholds, double> value, out double result)
        {
            PassFailOtdrThresholds thresholds;
            // PassFailUseDefaults alone picks the table, and result is 0 whenever found is false.
            var found = (PassFailUseDefaults ? UserSettingsData.Default : _data).PassFailOtdrThresholds.TryGetValue(wavelen, out thresholds);
            result = found ? value(thresholds) : 0d;
            return found;
        }

        private void SetOtdrThreshold(int wavelen, Action<PassFailOtdrThresholds> set)
        {
            PassFailOtdrThresholds thresholds;
            if (!_data.PassFailOtdrThresholds.TryGetValue(wavelen, out thresholds))
            {
                // Values are copied into a new object so that set never alters the shared
                // UserSettingsData.Default entry. For a wavelength absent from the user table,
                // GetOtdrThresholds returns the defaults or the default 1310 entry. While
                // PassFailUseDefaults is on, the change is stored but the getters keep returning
                // defaults.
                var defaults = GetOtdrThresholds(wavelen);
                _data.PassFailOtdrThresholds[wavelen] = thresholds = new PassFailOtdrThresholds
                {
                    ConnectorLoss = defaults.ConnectorLoss,
                    SpliceLoss = defaults.SpliceLoss,
                    Reflectance = defaults.Reflectance,
                    Attenuation = defaults.Attenuation,
                    TotalLoss = defaults.TotalLoss,
                    TotalOrl = defaults.TotalOrl,
                    FiberLenght = defaults.FiberLenght
                };
            }
            set(thresholds);
            // This class has no property of that name, so only listeners of that name or of every
            // change react. NotifyOtdrThresholdChecker is one of them, because it listens to every
            // change.
            NotifyOfPropertyChange("PassFailOtdrThresholds");
        }

        #endregion

        #region OLTS pass/fail

        public bool EnableOltsPassFail
        {
            get { return _data.EnableOltsPassFail; }
            set { _data.EnableOltsPassFail = value; NotifyOfPropertyChange(() => EnableOltsPassFail); }
        }

        public Dictionary<string, OltsThreshold> GetOltsThresholds()
        {
            // Returns the live table, so changes made through it are neither copied nor announced.
            return _data.OltsThresholds;
        }

        public void SetOltsThresholds(KeyValuePair<string, OltsThreshold>[] value)
        {
            // Builds a new table from the pairs. A later pair with the same key overwrites an
            // earlier one, and an empty array leaves no thresholds.
            var thresholds = new SerializableDictionary<string, OltsThreshold>();
            foreach (var pair in value)
                thresholds[pair.Key] = pair.Value;
            _data.OltsThresholds = thresholds;
            // The OLTS wrapper, listening to every property change, turns this into its own update
            // signal.
            OltsThresholdsUpdated = new object();
        }

        public bool HasOltsThreshold(string wavelen)
        {
            return _data.OltsThresholds.ContainsKey(wavelen);
        }

        public OltsThreshold GetOltsThreshold(string wavelen)
        {
            OltsThreshold threshold;
            // Gives null, not an exception, for a wavelength with no threshold.
            return _data.OltsThresholds.TryGetValue(wavelen, out threshold) ? threshold : null;
        }

        public double GetOltsORLThreshold() => _data.PassFailOltsORLThreshold;

        public void SetOltsORLThreshold(double value)
        {
            // These value setters raise no property change of their own and signal only through
            // OltsThresholdsUpdated.
            _data.PassFailOltsORLThreshold = value;
            OltsThresholdsUpdated = new object();
        }

        public double GetBidirLossThreshold() => _data.PassFailBidirLossThreshold;

        public void SetBidirLossThreshold(double value)
        {
            _data.PassFailBidirLossThreshold = value;
            OltsThresholdsUpdated = new object();
        }

        #endregion
    }
}

/*
 * Two adapters expose pass/fail thresholds held in one UserSettingsData object through the checker
 * settings interfaces, reading through to it on every call rather than copying values. The OTDR
 * adapter returns enable flags and per-wavelength thresholds keyed by an integer wavelength. It
 * offers direct getters for keys the caller knows exist and Try variants that report a missing
 * key. The OLTS adapter reads and replaces string-keyed thresholds plus two scalar thresholds,
 * writing changes back into the same settings object.
 */
using FiberizerShared;
using SchemeEditorShared.V1;
using FiberizerWeb.Infrastructure;
using Brasazo.FiberizerModel;
using Brasazo.OtdrDataFormat;
using System.Collections.Generic;

namespace Brasazo.SorExaminer.EventsTable
{
    public class OtdrThresholdChekerSettings : IOtdrThresholdCheckerSettings, IVscoutValidationSettings
    {
        /// <summary>
        /// Every property and method goes through this field when called, so nothing is cached at
        /// construction.
        /// </summary>
        UserSettingsData _userSettingsData;
        public OtdrThresholdChekerSettings(UserSettingsData userSettingsData)
        {
            _userSettingsData = userSettingsData;
        }

        /// <summary>
        /// Each flag below maps one-to-one onto a PassFail-prefixed setting, except
        /// EnableOtdrPassFail, which keeps its own name.
        /// </summary>
        public bool AttenuationActive => _userSettingsData.PassFailAttenuationActive;

        public bool ConnectorLossActive => _userSettingsData.PassFailConnectorLossActive;

        public bool EnableOtdrPassFail => _userSettingsData.EnableOtdrPassFail;

        public bool FiberLengthActive => _userSettingsData.PassFailFiberLengthActive;

        public bool ReflectanceActive => _userSettingsData.PassFailReflectanceActive;

        public bool SpliceLossActive => _userSettingsData.PassFailSpliceLossActive;

        public bool TotalLossActive => _userSettingsData.PassFailTotalLossActive;

        public bool TotalORLActive => _userSettingsData.PassFailTotalORLActive;

        /// <summary>
        /// The direct getters index the threshold map by wavelength with no presence check, so
        /// callers must know the key exists. Otherwise use the Try forms below, which exist only
        /// for splice loss, connector loss, reflectance and attenuation.
        /// </summary>
        public double GetAttenuation(int wavelen)
        {
            return _userSettingsData.PassFailOtdrThresholds[wavelen].Attenuation;
        }

        public double GetConnectorLoss(int wavelen)
        {
            return _userSettingsData.PassFailOtdrThresholds[wavelen].ConnectorLoss;
        }

        public double GetFiberLenght(int wavelen)
        {
            return _userSettingsData.PassFailOtdrThresholds[wavelen].FiberLenght;
        }

        public double GetReflectance(int wavelen)
        {
            return _userSettingsData.PassFailOtdrThresholds[wavelen].Reflectance;
        }

        public double GetSpliceLoss(int wavelen)
        {
            return _userSettingsData.PassFailOtdrThresholds[wavelen].SpliceLoss;
        }

        public double GetTotalLoss(int wavelen)
        {
            return _userSettingsData.PassFailOtdrThresholds[wavelen].TotalLoss;
        }

        public double GetTotalOrl(int wavelen)
        {
            return _userSettingsData.PassFailOtdrThresholds[wavelen].TotalOrl;
        }

        /// <summary>
        /// When the wavelength has no entry, this returns false and sets loss to 0, so callers must
        /// test the result rather than treat 0 as a threshold.
        /// </summary>
        public bool TryGetSpliceLoss(int wavelen, out double loss)
        {
            // The null start value is always overwritten by TryGetValue.
            PassFailOtdrThresholds settings = null;
            if (_userSettingsData.PassFailOtdrThresholds.TryGetValue(wavelen, out settings))
            {
                loss = settings.SpliceLoss;
                return true;
            }
            loss = 0d;
            return false;
        }

        public bool TryGetConnectorLoss(int wavelen, out double loss)
        {
            PassFailOtdrThresholds settings = null;
            if (_userSettingsData.PassFailOtdrThresholds.TryGetValue(wavelen, out settings))
            {
                loss = settings.ConnectorLoss;
                return true;
            }
            loss = 0d;
            return false;
        }

        public bool TryGetReflectance(int wavelen, out double refl)
        {
            PassFailOtdrThresholds settings = null;
            if (_userSettingsData.PassFailOtdrThresholds.TryGetValue(wavelen, out settings))
            {
                refl = settings.Reflectance;
                return true;
            }
            refl = 0d;
            return false;
        }

        public bool TryGetAttenuation(int wavelen, out double attn)
        {
            PassFailOtdrThresholds settings = null;
            if (_userSettingsData.PassFailOtdrThresholds.TryGetValue(wavelen, out settings))
            {
                attn = settings.Attenuation;
                return true;
            }
            attn = 0d;
            return false;
        }
    }

    public class OltsThresholdChekerSettings : IOltsThresholdCheckerSettings
    {
        UserSettingsData _userSettingsData;
        public OltsThresholdChekerSettings(UserSettingsData userSettingsData)
        {
            _userSettingsData = userSettingsData;
        }

        public bool EnableOltsPassFail => _userSettingsData.EnableOltsPassFail;

        /// <summary>
        /// This hands back the stored dictionary itself, so edits made by the caller change the
        /// settings directly.
        /// </summary>
        public Dictionary<string, OltsThreshold> GetOltsThresholds()
        {
            return _userSettingsData.OltsThresholds;
        }

        /// <summary>
        /// This rebuilds the map from scratch, so wavelengths absent from value are dropped and an
        /// empty array clears them all. With repeated keys, the indexer assignment lets the last
        /// pair win. For example, keys A, B, A keep A's second threshold.
        /// </summary>
        public void SetOltsThresholds(KeyValuePair<string, OltsThreshold>[] value)
        {
            SerializableDictionary<string, OltsThreshold> thresholds = new SerializableDictionary<string, OltsThreshold>();
            foreach (KeyValuePair<string,OltsThreshold> kv in value)
            {
                thresholds[kv.Key] = kv.Value;
            }
            _userSettingsData.OltsThresholds=thresholds;
        }

        public bool HasOltsThreshold(string wavelen)
        {
            return _userSettingsData.OltsThresholds.ContainsKey(wavelen);
        }

        /// <summary>
        /// A missing wavelength gives null instead of an exception, matching HasOltsThreshold for
        /// callers that check first.
        /// </summary>
        public OltsThreshold GetOltsThreshold(string wavelen)
        {
            OltsThreshold threshold;
            if(!_userSettingsData.OltsThresholds.TryGetValue(wavelen, out threshold))
            {
                return null;
            }
            return threshold;
        }

        /// <summary>
        /// The ORL and bidirectional loss thresholds are single values, not keyed by wavelength.
        /// </summary>
        public double GetOltsORLThreshold()
        {
            return _userSettingsData.PassFailOltsORLThreshold;
        }

        public void SetOltsORLThreshold(double value)
        {
            _userSettingsData.PassFailOltsORLThreshold = value;
        }

        public double GetBidirLossThreshold()
        {
            return _userSettingsData.PassFailBidirLossThreshold;
        }

        public void SetBidirLossThreshold(double value)
        {
            _userSettingsData.PassFailBidirLossThreshold=value;
        }

        /// <summary>
        /// Both are plain stored values of type object, and nothing in this class reads or sets
        /// them.
        /// </summary>
        public object OltsThresholdsUpdated { get; set; }

        public object SettingsInitialized { get; set; }
    }
}

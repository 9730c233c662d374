/*
 * A table row for one wavelength's OLTS thresholds. It wraps an OltsThreshold and exposes five
 * nullable numbers for display: loss minimum and maximum, power minimum and maximum, and ORL.
 * Initialize copies these numbers out of OltsThreshold, using null for any bound that is disabled.
 * The row's setters do not write back into OltsThreshold. To change the stored values, callers
 * replace OltsThreshold and call Initialize again.
 */
using Caliburn.Micro;
using Fiberizer.Common;
using FiberizerShared;
using JetBrains.Annotations;

namespace FiberizerWeb.Shared.ViewModels.Settings
{
    public class OltsThresholdViewModel : PropertyChangedBase
    {
        #region Wavelength

        private string _wavelength;

        [NotNull]
        public string Wavelength
        {
            get { return _wavelength; }
            set
            {
                if (_wavelength == value) return;
                _wavelength = value;
                NotifyOfPropertyChange(nameof(Wavelength));
            }
        }

        #endregion Wavelength

        #region Parameters

        /// <summary>
        /// Null means the matching bound is disabled in OltsThreshold, not that the value is zero.
        /// </summary>
        private double? _lossMin;
        public double? LossMin
        {
            get { return _lossMin; }
            set
            {
                if (_lossMin == value) return;
                _lossMin = value;
                NotifyOfPropertyChange(nameof(LossMin));
            }
        }

        private double? _lossMax;
        public double? LossMax
        {
            get { return _lossMax; }
            set
            {
                if (_lossMax == value) return;
                _lossMax = value;
                NotifyOfPropertyChange(nameof(LossMax));
            }
        }

        private double? _powerMin;
        public double? PowerMin
        {
            get { return _powerMin; }
            set
            {
                if (_powerMin == value) return;
                _powerMin = value;
                NotifyOfPropertyChange(nameof(PowerMin));
            }
        }

        private double? _powerMax;
        public double? PowerMax
        {
            get { return _powerMax; }
            set
            {
                if (_powerMax == value) return;
                _powerMax = value;
                NotifyOfPropertyChange(nameof(PowerMax));
            }
        }

        private double? _orl;
        public double? Orl
        {
            get { return _orl; }
            set
            {
                if (_orl == value) return;
                _orl = value;
                NotifyOfPropertyChange(nameof(Orl));
            }
        }

        /// <summary>
        /// This is a plain auto-property with no notification. Bindings see a new threshold only
        /// through the column properties that Initialize sets.
        /// </summary>
        [NotNull]
        public OltsThreshold OltsThreshold { get; set; }

        #endregion

        // Initializes fields with a data stored in the OltsThreshold field.
        [NotNull]
        public OltsThresholdViewModel Initialize()
        {
            // An enabled bound shows its stored value, and a disabled one shows null whatever its
            // stored value is. For example, Min enabled with 0.5 gives LossMin 0.5, and disabled
            // gives null. OltsThreshold and its nested parts must be set first, or these reads
            // throw NullReferenceException.
            LossMin = OltsThreshold.LossThreshold.Min.IsEnabled ? OltsThreshold.LossThreshold.Min.Value : (double?)null;
            LossMax = OltsThreshold.LossThreshold.Max.IsEnabled ? OltsThreshold.LossThreshold.Max.Value : (double?)null;
            PowerMin = OltsThreshold.PowerThreshold.Min.IsEnabled ? OltsThreshold.PowerThreshold.Min.Value : (double?)null;
            PowerMax = OltsThreshold.PowerThreshold.Max.IsEnabled ? OltsThreshold.PowerThreshold.Max.Value : (double?)null;
            Orl = OltsThreshold.OrlThreshold.IsEnabled ? OltsThreshold.OrlThreshold.Value : (double?)null;

            // Returns the same instance, so a row can be built and initialized in one expression
            // inside a Select or Add call.
            return this;
        }
    }
}

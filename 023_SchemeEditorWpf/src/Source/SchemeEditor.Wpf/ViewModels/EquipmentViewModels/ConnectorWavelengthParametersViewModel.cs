/*
 * Holds one wavelength's optical parameters for a connector: an optional reflectance limited to
 * [-65; -10], a non-negative excess loss and a derived splice value. The constructor subscribes to
 * the parent connector, so a change in its output or busy output port count recomputes the splice.
 * A change in output port count also rebuilds the per-port view models, shown read-only through
 * PortParameters. Out-of-range input raises ValidationException and leaves the stored value
 * unchanged.
 */
using System.Collections.ObjectModel;
using System;
using System.ComponentModel.DataAnnotations;
using SchemeEditor.Infrastucture;
using Brasazo.SharedCommons.Mvvm.PropertyObserver;
using Languages;

namespace SchemeEditor.ViewModels
{
    public class ConnectorWavelengthParametersViewModel : WavelengthParametersViewModel
    {
        public const double MinReflectanceValue = -65;
        public const double MaxReflectanceValue = -10;

        /// <summary>
        /// Reflectance is stored as this flag plus a separate value, so clearing the flag hides the
        /// number without losing it and setting the flag again brings back the last value
        /// (initially -45).
        /// </summary>
        private bool _hasReflectanceValue;
        [Persistent]
        public double? Reflectance
        {
            get
            {
                if (!HasReflectanceValue) return null;
                else return _reflectanceValue;
            }
            set
            {
                // Compares against the visible value, so assigning null while the flag is already
                // off does nothing.
                if (Reflectance == value) return;
                if(value.HasValue)
                {
                    // The NaN test is needed because both range comparisons are false for NaN.
                    if (value.Value < MinReflectanceValue || MaxReflectanceValue < value.Value || double.IsNaN(value.Value))
                        throw new ValidationException(
                            $"{Strings.IDS_should_be_in_range} [{MinReflectanceValue}; {MaxReflectanceValue}]");
                    _reflectanceValue = value.Value;
                }
                HasReflectanceValue = value.HasValue;
                NotifyOfPropertyChange(() => Reflectance);
            }
        }

        [Persistent]
        public bool HasReflectanceValue
        {
            get { return _hasReflectanceValue; }
            set
            {
                if (value == _hasReflectanceValue) return;
                _hasReflectanceValue = value;
                NotifyOfPropertyChange(() => HasReflectanceValue);
                // Reflectance is also raised because its getter depends on this flag.
                NotifyOfPropertyChange(() => Reflectance);
            }
        }

        private double _reflectanceValue = -45;

        [Persistent]
        public double ExcessLoss
        {
            get { return _excessLoss; }
            set
            {
                if (_excessLoss.Equals(value)) return;
                if (value < 0) throw new ValidationException(Strings.IDS_Loss_should_be_NonNegative);
                _excessLoss = value;
                // Splice is recomputed before ExcessLoss is announced, so listeners to ExcessLoss
                // already see the matching splice.
                RecalculateSplice();
                NotifyOfPropertyChange(() => ExcessLoss);
            }
        }
        private double _excessLoss = 0.2; // Default value


        // This parameter is never directly set. it is automatically calculated and is always readonly.
        private double? _splice;
        public double? Splice
        {
            get { return _splice; }
            private set
            {
                if (_splice == value) return;
                _splice = value;
                NotifyOfPropertyChange(() => Splice);
            }
        }

        private readonly ObservableCollection<ConnectorPortViewModel> _portParameters = new ObservableCollection<ConnectorPortViewModel>();
        /// <summary>
        /// Built once in CreatePortParametersCollection and never replaced; later port changes only
        /// clear and refill the backing collection.
        /// </summary>
        public ReadOnlyObservableCollection<ConnectorPortViewModel> PortParameters { get; private set; }

        private readonly PropertyChangedSubscriber<ConnectorViewModel> _connectorSubscriber = new PropertyChangedSubscriber<ConnectorViewModel>();

        public ConnectorViewModel ConnectorViewModel { get; }

        public ConnectorWavelengthParametersViewModel(ConnectorViewModel parent, double wavelength)
            : base(parent, wavelength)
        {
            if (parent == null)
            {
                throw new ArgumentNullException();
            }

            ConnectorViewModel = parent;

            // Both handlers are registered before Subscribe(parent) attaches the subscriber to the
            // connector.
            _connectorSubscriber.AddSubscription(c => c.NumberOfOutputPorts, c => OnConnectorNumberOfOutputPortsChanged());
            _connectorSubscriber.AddSubscription(c => c.NumberOfBusyOutputPorts, c => OnConnectorNumberOfBusyPortsChanged());
            _connectorSubscriber.Subscribe(parent);

            CreatePortParametersCollection();
        }

        private void CreatePortParametersCollection()
        {
            PortParameters = new ReadOnlyObservableCollection<ConnectorPortViewModel>(_portParameters);
            new ConnectorPortViewModelsValidator(PortParameters);
            for (int i = 0; i < ConnectorViewModel.NumberOfOutputPorts; ++i)
            {
                _portParameters.Add(new ConnectorPortViewModel(i));
            }
        }

        private void OnConnectorNumberOfOutputPortsChanged()
        {
            RecalculateSplice();
            // Every port view model is discarded and recreated with indexes 0 to
            // NumberOfOutputPorts - 1, so earlier per-port values are not carried over.
            _portParameters.Clear();
            for (int i = 0; i < ConnectorViewModel.NumberOfOutputPorts; ++i)
            {
                _portParameters.Add(new ConnectorPortViewModel(i));
            }
        }

        private void OnConnectorNumberOfBusyPortsChanged()
        {
            RecalculateSplice();
        }

        #region Splice calculation
        public void RecalculateSplice()
        {
            // With no busy ports the busy-port term would need the logarithm of zero, so splice is
            // left empty.
            if (ConnectorViewModel.NumberOfBusyOutputPorts == 0)
            {
                Splice = null;
                return;
            }

            // For example, 8 output ports, 2 busy and excess loss 0.2 give 9.03090 + 0.2 - 1.50515
            // = 7.72575.
            double splice = 10 * Math.Log10(ConnectorViewModel.NumberOfOutputPorts) + ExcessLoss - 5 * Math.Log10(ConnectorViewModel.NumberOfBusyOutputPorts);
            // Rounding to five decimals keeps tiny floating-point differences from raising a
            // change notification.
            Splice = Math.Round(splice, 5);
        }
        #endregion
    }
}

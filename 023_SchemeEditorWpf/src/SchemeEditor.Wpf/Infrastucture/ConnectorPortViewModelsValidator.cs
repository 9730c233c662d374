/*
 * Listens to a connector's port collection and to each port added to it. Before a port's hand-set
 * percentage changes, it throws ValidationException for NaN, for a value below 0, or for a value
 * above what the other hand-set ports leave of 100. After ports are added or removed, or a port's
 * IsDefaultPercentage or NonDefaultPercentage changes, it splits the remainder equally among the
 * ports left at default.
 */
namespace SchemeEditor.Infrastucture
{
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using System.Linq;
    using Languages;
    using SchemeEditor.ViewModels;

    /// <summary>
    /// Keeps the percentages of a connector's ports within 100 in all: a port set by hand may not push the sum over 100,
    /// and the ports left at default share what remains equally.
    /// </summary>
    internal class ConnectorPortViewModelsValidator
    {
        private const double TotalPercentage = 100;
        private readonly ReadOnlyObservableCollection<ConnectorPortViewModel> _ports;

        public ConnectorPortViewModelsValidator(ReadOnlyObservableCollection<ConnectorPortViewModel> ports)
        {
            // Only CollectionChanged is hooked here, so only ports added after construction get
            // the per-port handlers.
            _ports = ports;
            ((INotifyCollectionChanged)_ports).CollectionChanged += OnPortsChanged;
        }

        private void OnPortsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // NewItems is null on removal, yet the defaults below are still recomputed so the
            // remaining default ports take up the freed share.
            if (e.NewItems != null)
            {
                foreach (ConnectorPortViewModel port in e.NewItems)
                {
                    port.NonDefaultPercentageChanging += OnNonDefaultPercentageChanging;
                    port.PropertyChanged += OnPortPropertyChanged;
                }
            }

            UpdateDefaultPercentages();
        }

        private void OnNonDefaultPercentageChanging(object sender, ValueChangingEventArgs<double> e)
        {
            // The port being changed is left out of the sum, so its old value does not count
            // against its new one. Example: other hand-set ports at 30 and 50 leave 20, so 25 is
            // rejected with the range [0; 20].
            var available = TotalPercentage - GetNonDefaultPercentagesSum(sender);
            if (e.NewValue < 0 || available < e.NewValue || double.IsNaN(e.NewValue))
            {
                throw new ValidationException($"{Strings.IDS_should_be_in_range} [0; {available}]");
            }
        }

        private void OnPortPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ConnectorPortViewModel.IsDefaultPercentage) ||
                e.PropertyName == nameof(ConnectorPortViewModel.NonDefaultPercentage))
            {
                UpdateDefaultPercentages();
            }
        }

        private double GetNonDefaultPercentagesSum(object except = null)
        {
            // Sums Percentage over hand-set ports only, optionally skipping one port compared by
            // reference.
            return _ports.Where(p => p != except && !p.IsDefaultPercentage).Sum(p => p.Percentage);
        }

        private void UpdateDefaultPercentages()
        {
            var defaultPorts = _ports.Where(p => p.IsDefaultPercentage).ToList();
            var remainder = TotalPercentage - GetNonDefaultPercentagesSum();
            foreach (var port in defaultPorts)
            {
                // Example: one hand-set port at 40 and three default ports give each default port
                // 60 / 3 = 20. With no default ports the loop body never runs, so there is no
                // division by zero.
                port.DefaultPercentage = remainder / defaultPorts.Count;
            }
        }
    }
}

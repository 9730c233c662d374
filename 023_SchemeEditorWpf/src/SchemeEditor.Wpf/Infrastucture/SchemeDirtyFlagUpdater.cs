/*
 * Sets IsDirty on the scheme view model whenever the topology changes or the Elements collection
 * changes. It also does so when a nested parameters or port collection changes, or when a property
 * marked with PersistentAttribute changes on the scheme or on an element. New elements get the
 * property handler, plus the collection handler for their wavelength parameters or connector
 * ports.
 */
namespace SchemeEditor.Infrastucture
{
    using System;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using SchemeEditor.ViewModels;

    /// <summary>
    /// Makes the scheme dirty when its topology, its elements, their wavelengths or connector ports, or a [Persistent]
    /// property of any of them changes.
    /// </summary>
    internal class SchemeDirtyFlagUpdater
    {
        private readonly SchemeViewModel _schemeViewModel;

        public SchemeDirtyFlagUpdater(SchemeViewModel schemeViewModel)
        {
            if (schemeViewModel == null)
            {
                throw new ArgumentNullException();
            }

            _schemeViewModel = schemeViewModel;
            _schemeViewModel.TopologyChanged += (sender, e) => _schemeViewModel.IsDirty = true;
            _schemeViewModel.PropertyChanged += OnPropertyChanged;
            ((INotifyCollectionChanged)_schemeViewModel.Elements).CollectionChanged += OnItemsChanged;
        }

        /// <summary>
        /// One handler serves Elements, each equipment's parameters collection and each parameters
        /// object's port collection. Because of that, parameters added to an element are hooked in
        /// turn: a ConnectorWavelengthParametersViewModel added later gets its port collection
        /// watched too.
        /// </summary>
        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            _schemeViewModel.IsDirty = true;

            if (e.NewItems == null)
            {
                return;
            }

            // Each added item must implement INotifyPropertyChanged, or the foreach cast throws
            // InvalidCastException.
            foreach (INotifyPropertyChanged item in e.NewItems)
            {
                item.PropertyChanged += OnPropertyChanged;
                switch (item)
                {
                    case WavelengthParameterizedViewModel equipment:
                        equipment.ParametersCollectionChanged += OnItemsChanged;
                        break;
                    case ConnectorWavelengthParametersViewModel parameters:
                        ((INotifyCollectionChanged)parameters.PortParameters).CollectionChanged += OnItemsChanged;
                        break;
                }
            }
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The name is looked up on the sender's runtime type. An empty name (all properties
            // changed) or a name with no public property marks nothing dirty.
            var property = string.IsNullOrEmpty(e.PropertyName) ? null : sender.GetType().GetProperty(e.PropertyName);
            if (property != null && Attribute.IsDefined(property, typeof(PersistentAttribute)))
            {
                _schemeViewModel.IsDirty = true;
            }
        }
    }
}

/*
 * Holds an element's parameter view models, one per wavelength, in a private observable
 * collection. Parameters exposes it read-only, and ParametersCollectionChanged reports its
 * changes. Adding a wavelength creates a TVm from the element and the wavelength, appends it and
 * selects it. Removing drops the selected entry and selects the first one left. Wavelengths, the
 * used-wavelength check and new-wavelength generation all read the same collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using SchemeEditor.Infrastucture;

namespace SchemeEditor.ViewModels
{
    /// <summary>
    /// An element with its parameters per wavelength (TVm is created with the element and the wavelength).
    /// </summary>
    public abstract class WavelengthParameterizedViewModel<TVm> : WavelengthParameterizedViewModel
        where TVm : WavelengthParametersViewModel
    {
        private readonly ObservableCollection<TVm> _parameters = new ObservableCollection<TVm>();
        private TVm _selectedWavelengthParameters;

        protected WavelengthParameterizedViewModel(SchemeViewModel scheme) : base(scheme)
        {
            Parameters = new ReadOnlyObservableCollection<TVm>(_parameters);
        }

        public ReadOnlyObservableCollection<TVm> Parameters { get; }

        public TVm SelectedWavelengthParameters
        {
            get { return _selectedWavelengthParameters; }
            set
            {
                // Setting the same object again raises no PropertyChanged notification.
                if (ReferenceEquals(_selectedWavelengthParameters, value))
                {
                    return;
                }

                _selectedWavelengthParameters = value;
                NotifyOfPropertyChange(() => SelectedWavelengthParameters);
            }
        }

        public override IEnumerable<double> Wavelengths
        {
            // ToList takes a copy, so callers see the wavelengths as they were when read.
            get { return _parameters.Select(p => p.Wavelength).ToList(); }
        }

        /// <summary>
        /// Handlers go straight onto the inner collection, so they receive its events with that
        /// collection as sender.
        /// </summary>
        public override event NotifyCollectionChangedEventHandler ParametersCollectionChanged
        {
            add { _parameters.CollectionChanged += value; }
            remove { _parameters.CollectionChanged -= value; }
        }

        public override double GenerateNewWavelength()
        {
            // The factory is built from the wavelengths in use at the time of the call.
            return new WavelengthFactory(Wavelengths).GenerateNew();
        }

        public override bool IsWavelengthUsed(double wavelength)
        {
            // Exact double comparison: a wavelength counts only if it equals a stored one.
            return Wavelengths.Contains(wavelength);
        }

        public override void AddWavelengthParameters(IEnumerable<double> wavelengths)
        {
            foreach (var wavelength in wavelengths)
            {
                AddWavelengthParameters(wavelength);
            }
        }

        /// <summary>
        /// A wavelength already present is added again as a second entry.
        /// </summary>
        public TVm AddWavelengthParameters(double wavelength)
        {
            // TVm needs a public constructor taking this element and a double, or CreateInstance
            // throws at run time.
            var parameters = (TVm)Activator.CreateInstance(typeof(TVm), this, wavelength);
            _parameters.Add(parameters);
            SelectedWavelengthParameters = parameters;
            return parameters;
        }

        public void RemoveSelectedWavelength()
        {
            if (SelectedWavelengthParameters == null)
            {
                return;
            }

            _parameters.Remove(SelectedWavelengthParameters);
            // Becomes null once the last entry is removed.
            SelectedWavelengthParameters = _parameters.FirstOrDefault();
        }
    }
}

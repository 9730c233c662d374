/*
 * Declares the wavelength contract for equipment: a type selection, a set of wavelengths, and a
 * way to add wavelengths and to create unused ones.
 */
using SchemeEditorShared.V2;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel.DataAnnotations;
using Caliburn.Micro;
using JetBrains.Annotations;
using SchemeEditor.Infrastucture;

namespace SchemeEditor.ViewModels
{
    public abstract class WavelengthParameterizedViewModel : EquipmentViewModel
    {
        protected WavelengthParameterizedViewModel([NotNull] SchemeViewModel scheme) : base(scheme)
        {
        }

        public abstract string SelectedType { get; set; }

        /// <summary>
        /// The result is meant to be checked against IsWavelengthUsed by implementations.
        /// </summary>
        public abstract double GenerateNewWavelength();

        public abstract bool IsWavelengthUsed(double wavelength);

        public abstract IEnumerable<double> Wavelengths { get; }

        /// <summary>
        /// Raised by implementations when the parameter collection changes, so observers can react
        /// to added wavelengths.
        /// </summary>
        public abstract event NotifyCollectionChangedEventHandler ParametersCollectionChanged;

        public abstract void AddWavelengthParameters(IEnumerable<double> wavelengths);
    }
}

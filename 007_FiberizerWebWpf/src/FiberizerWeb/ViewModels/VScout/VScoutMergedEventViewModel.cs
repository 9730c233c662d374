/*
 * Notifying value holder for one merged entry of an event: position, loss, level, reflectance and
 * their check results. The owning event view model watches only Position, Loss, Reflectance and
 * ReflectanceType. Edits to Wavelength, Level, ReflectanceIsValid or ThresholdsCheckResult update
 * bindings but trigger no dirty or recalculation message.
 */
#region Namespaces

using System;
using Caliburn.Micro;
using FiberizerApi.Shared.Models.LinkMap;

#endregion

namespace FiberizerWeb.ViewModels.VScout
{
    public class VScoutMergedEventViewModel : PropertyChangedBase
    {
        /// <summary>
        /// Position and Reflectance changes smaller than 1e-8 are ignored, so going from 2.0 to
        /// 2.000000001 keeps 2.0 and raises nothing.
        /// </summary>
        private const double Tolerance = 1e-8;

        private int _wavelength;
        private double _position;
        private double? _loss;
        private double? _level;
        private ApiLinkMapReflectanceType _reflectanceType;
        private double _reflectance;
        private bool _reflectanceIsValid;
        private ApiLinkMapThresholdsCheckResult _thresholdsCheckResult;

        public int Wavelength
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

        public double Position
        {
            get => _position;
            set
            {
                if (Math.Abs(_position - value) < Tolerance)
                    return;
                _position = value;
                NotifyOfPropertyChange(() => Position);
            }
        }

        public double? Loss
        {
            get => _loss;
            set
            {
                // Exact comparison of boxed nullables: null to null is no change, but 0.5 to
                // 0.5000001 is a change.
                if (Equals(_loss, value))
                    return;
                _loss = value;
                NotifyOfPropertyChange(() => Loss);
            }
        }

        public double? Level {
            get => _level;
            set
            {
                if (Equals(_level, value))
                    return;
                _level = value;
                NotifyOfPropertyChange(() => Level);
            }
        }

        public ApiLinkMapReflectanceType ReflectanceType
        {
            get => _reflectanceType;
            set
            {
                if (_reflectanceType == value)
                    return;
                _reflectanceType = value;
                NotifyOfPropertyChange(() => ReflectanceType);
            }
        }

        public double Reflectance
        {
            get => _reflectance;
            set
            {
                if (Math.Abs(_reflectance - value) < Tolerance)
                    return;
                _reflectance = value;
                NotifyOfPropertyChange(() => Reflectance);
            }
        }

        public bool ReflectanceIsValid
        {
            get => _reflectanceIsValid;
            set
            {
                if (_reflectanceIsValid == value)
                    return;
                _reflectanceIsValid = value;
                NotifyOfPropertyChange(() => ReflectanceIsValid);
            }
        }

        public ApiLinkMapThresholdsCheckResult ThresholdsCheckResult
        {
            get => _thresholdsCheckResult;
            set
            {
                if (_thresholdsCheckResult == value)
                    return;
                _thresholdsCheckResult = value;
                NotifyOfPropertyChange(() => ThresholdsCheckResult);
            }
        }

        /// <summary>
        /// Plain auto-properties without change notification, so setting SectionLength or
        /// SectionLoss updates no bound view and triggers no watcher.
        /// </summary>
        public double SectionLength { get; set; }

        public double? SectionLoss { get; set; }
    }
}

/*
 * Notifying holder of one wavelength's overall link values: backscattering coefficient, refractive
 * index, total length, total loss and total ORL. The double setters ignore changes under 1e-8,
 * while the nullable totals compare exactly with Equals, so moving a total from a value to null,
 * or from null to a value, always notifies.
 */
using System;
using Caliburn.Micro;

namespace FiberizerWeb.ViewModels.VScout
{
    public class VScoutParameterViewModel : PropertyChangedBase
    {
        /// <summary>
        /// For example, setting TotalLength from 10.0 to 10.000000005 keeps 10.0 and raises no
        /// notification.
        /// </summary>
        private const double Tolerance = 1e-8;

        private int _wavelength;
        private double _backscatteringCoeff;
        private double _refractiveIndex;
        private double _totalLength;
        private double? _totalLoss;
        private double? _totalORL;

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

        public double BackscatteringCoeff
        {
            get => _backscatteringCoeff;
            set
            {
                if (Math.Abs(_backscatteringCoeff - value) < Tolerance)
                    return;
                _backscatteringCoeff = value;
                NotifyOfPropertyChange(() => BackscatteringCoeff);
            }
        }

        public double RefractiveIndex
        {
            get => _refractiveIndex;
            set
            {
                if (Math.Abs(_refractiveIndex - value) < Tolerance)
                    return;
                _refractiveIndex = value;
                NotifyOfPropertyChange(() => RefractiveIndex);
            }
        }

        public double TotalLength
        {
            get => _totalLength;
            set
            {
                if (Math.Abs(_totalLength - value) < Tolerance)
                    return;
                _totalLength = value;
                NotifyOfPropertyChange(() => TotalLength);
            }
        }

        public double? TotalLoss
        {
            get => _totalLoss;
            set
            {
                // Null is a distinct value here; assigning null when the total is already null
                // raises no notification.
                if (Equals(_totalLoss, value))
                    return;
                _totalLoss = value;
                NotifyOfPropertyChange(() => TotalLoss);
            }
        }

        public double? TotalORL
        {
            get => _totalORL;
            set
            {
                if (Equals(_totalORL, value))
                    return;
                _totalORL = value;
                NotifyOfPropertyChange(() => TotalORL);
            }
        }
    }
}

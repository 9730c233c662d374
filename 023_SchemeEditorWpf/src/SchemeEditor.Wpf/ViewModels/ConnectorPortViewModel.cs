/*
 * Holds a connector port's percentage, which is either a default supplied from outside or an
 * explicit override. Percentage returns whichever value is active. Writing Percentage stores an
 * override and leaves default mode, while writing NonDefaultPercentage stores an override without
 * changing the mode. Percentage change notifications are raised only when the value it returns can
 * differ.
 */
using System;
using System.Linq.Expressions;
using Caliburn.Micro;
using JetBrains.Annotations;
using SchemeEditor.Infrastucture;

namespace SchemeEditor.ViewModels
{
    public class ConnectorPortViewModel : PropertyChangedBase
    {

        private double _defaultPercentage;
        public double DefaultPercentage
        {
            get { return _defaultPercentage; }
            set
            {
                if (_defaultPercentage.Equals(value))
                {
                    return;
                }

                _defaultPercentage = value;

                // Percentage only reflects the default while default mode is on, so otherwise
                // nothing visible changed.
                if (IsDefaultPercentage)
                {
                    NotifyOfPropertyChange(() => Percentage);
                }
            }
        }

        public event EventHandler<ValueChangingEventArgs<double>> NonDefaultPercentageChanging;

        private double _nonDefaultPercentage;

        public double NonDefaultPercentage
        {
            get { return _nonDefaultPercentage; }
            set
            {
                SetNonDefaultPercentage(value, resetIsDefault: false);
            }
        }

        [Persistent]
        public double Percentage
        {
            get { return IsDefaultPercentage ? DefaultPercentage : NonDefaultPercentage; }
            set
            {
                SetNonDefaultPercentage(value, resetIsDefault: true);
            }
        }

        private void SetNonDefaultPercentage(double value, bool resetIsDefault)
        {
            // Returns early only if the value is unchanged and no mode switch is due; writing
            // Percentage = 40 when the override is already 40 but default mode is on still
            // switches to the override.
            if (_nonDefaultPercentage.Equals(value) && !(resetIsDefault && IsDefaultPercentage))
            {
                return;
            }

            // Raised before any state changes, so handlers still see the old override.
            NonDefaultPercentageChanging.Raise(this, value);

            if (resetIsDefault)
            {
                IsDefaultPercentage = false;
            }

            _nonDefaultPercentage = value;
            NotifyOfPropertyChange(() => NonDefaultPercentage);
            if (!IsDefaultPercentage)
            {
                NotifyOfPropertyChange(() => Percentage);
            }
        }

        /// <summary>
        /// Every port starts out showing the default.
        /// </summary>
        private bool _isDefaultPercentage = true;

        public bool IsDefaultPercentage
        {
            get { return _isDefaultPercentage; }
            set
            {
                if (_isDefaultPercentage == value)
                {
                    return;
                }
                _isDefaultPercentage = value;
                NotifyOfPropertyChange(() => IsDefaultPercentage);
                NotifyOfPropertyChange(() => Percentage);
            }
        }
        public int HumanReadablePortIndex { get; private set; }

        public void ResetToDefaults()
        {
            IsDefaultPercentage = true;
        }

        public ConnectorPortViewModel(int portIndex)
        {
            // Index 0 is shown as port 1.
            HumanReadablePortIndex = portIndex + 1;
        }

    }
}

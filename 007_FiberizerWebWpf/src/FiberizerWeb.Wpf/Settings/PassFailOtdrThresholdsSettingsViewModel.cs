/*
 * Exposes OTDR pass/fail thresholds one wavelength at a time. Every value is read and written
 * straight through UserCloudSettings, with nothing cached here. SelectedThresholdsWavelength is
 * the key: each of the seven numeric thresholds is fetched with it on get and stored under it on
 * set. Changing the key therefore only needs to re-announce those seven properties. The Active
 * flags, PassFailUseDefaults and EnablePassFail are single settings, not keyed by wavelength.
 * Toggling PassFailUseDefaults re-announces every value and flag so bindings re-read them after
 * the switch.
 */
using System.Collections.Generic;
using Caliburn.Micro;
using FiberizerWeb.Infrastructure;

namespace FiberizerWeb.Shared.ViewModels.Settings
{
    public class PassFailOtdrThresholdsSettingsViewModel : PropertyChangedBase
    {
        private readonly UserCloudSettings _userSettings;
        private int _selectedThresholdsWavelength;

        public PassFailOtdrThresholdsSettingsViewModel(UserCloudSettings userSettings)
        {
            _userSettings = userSettings;
            // The wavelengths offered are a fixed list of nine values. Any value chosen must be
            // one UserCloudSettings can look up.
            ThresholdsWavelengths = new List<int>()
                                                {
                                                    850,
                                                    1270,
                                                    1300,
                                                    1310,
                                                    1490,
                                                    1550,
                                                    1577,
                                                    1625,
                                                    1650,
                                                };
            // The backing field starts at 0, so assigning 850 passes the equality check and runs
            // the full setter.
            SelectedThresholdsWavelength = ThresholdsWavelengths[0];
        }

        public List<int> ThresholdsWavelengths { get; set; }

        public int SelectedThresholdsWavelength
        {
            get => _selectedThresholdsWavelength;
            set
            {
                // Selecting the same wavelength again does nothing, avoiding seven needless
                // re-reads.
                if (value == _selectedThresholdsWavelength)
                {
                    return;
                }

                _selectedThresholdsWavelength = value;
                NotifyOfPropertyChange(() => SelectedThresholdsWavelength);

                // These seven getters take the wavelength as a key, so each must be re-read. The
                // Active flags are not re-announced because they ignore the wavelength.
                NotifyOfPropertyChange(() => SpliceLoss);
                NotifyOfPropertyChange(() => ConnectorLoss);
                NotifyOfPropertyChange(() => Reflectance);
                NotifyOfPropertyChange(() => Attenuation);
                NotifyOfPropertyChange(() => TotalLoss);
                NotifyOfPropertyChange(() => TotalOrl);
                NotifyOfPropertyChange(() => FiberLength);
            }
        }

        public double SpliceLoss
        {
            // Re-read on every access. For example, after switching from 850 to 1310 the binding
            // gets GetSpliceLoss(1310).
            get => _userSettings.GetSpliceLoss(SelectedThresholdsWavelength);
            set
            {
                // No equality check here, so every assignment writes and notifies. The write goes
                // only to the currently selected wavelength.
                _userSettings.SetPassFailSpliceLoss(SelectedThresholdsWavelength, value);
                NotifyOfPropertyChange(() => SpliceLoss);
            }
        }

        public double ConnectorLoss
        {
            get => _userSettings.GetConnectorLoss(SelectedThresholdsWavelength);
            set
            {
                _userSettings.SetPassFailConnectorLoss(SelectedThresholdsWavelength, value);
                NotifyOfPropertyChange(() => ConnectorLoss);
            }
        }

        public double Reflectance
        {
            get => _userSettings.GetReflectance(SelectedThresholdsWavelength);
            set
            {
                _userSettings.SetPassFailReflectance(SelectedThresholdsWavelength, value);
                NotifyOfPropertyChange(() => Reflectance);
            }
        }

        public double Attenuation
        {
            get => _userSettings.GetAttenuation(SelectedThresholdsWavelength);
            set
            {
                _userSettings.SetPassFailAttenuation(SelectedThresholdsWavelength, value);
                NotifyOfPropertyChange(() => Attenuation);
            }
        }

        public double TotalLoss
        {
            get => _userSettings.GetTotalLoss(SelectedThresholdsWavelength);
            set
            {
                _userSettings.SetPassFailTotalLoss(SelectedThresholdsWavelength, value);
                NotifyOfPropertyChange(() => TotalLoss);
            }
        }

        public double TotalOrl
        {
            get => _userSettings.GetTotalOrl(SelectedThresholdsWavelength);
            set
            {
                _userSettings.SetPassFailTotalOrl(SelectedThresholdsWavelength, value);
                NotifyOfPropertyChange(() => TotalOrl);
            }
        }

        /// <summary>
        /// Like the others, this maps to a per-wavelength getter and setter pair on
        /// UserCloudSettings, called by their existing names.
        /// </summary>
        public double FiberLength
        {
            get => _userSettings.GetFiberLenght(SelectedThresholdsWavelength);
            set
            {
                _userSettings.SetPassFailFiberLenght(SelectedThresholdsWavelength, value);
                NotifyOfPropertyChange(() => FiberLength);
            }
        }

        /// <summary>
        /// One flag covers all wavelengths; switching wavelength leaves it unchanged.
        /// </summary>
        public bool SpliceLossActive
        {
            get => _userSettings.SpliceLossActive;
            set
            {
                _userSettings.SpliceLossActive = value;
                NotifyOfPropertyChange(() => SpliceLossActive);
            }
        }

        public bool ConnectorLossActive
        {
            get =>  _userSettings.ConnectorLossActive;
            set
            {
                _userSettings.ConnectorLossActive = value;
                NotifyOfPropertyChange(() => ConnectorLossActive);
            }
        }

        public bool ReflectanceActive
        {
            get
            {
                // While defaults are in use, reflectance always reports active, whatever the
                // stored flag holds. The setter still writes the stored flag, which shows again
                // once defaults are turned off. No other flag has this override.
                if (PassFailUseDefaults)
                {
                    return true;
                }

                return  _userSettings.ReflectanceActive;
            }
            set
            {
                _userSettings.ReflectanceActive = value;
                NotifyOfPropertyChange(() => ReflectanceActive);
            }
        }

        public bool AttenuationActive
        {
            get => _userSettings.AttenuationActive;
            set
            {
                _userSettings.AttenuationActive = value;
                NotifyOfPropertyChange(() => AttenuationActive);
            }
        }

        public bool TotalLossActive
        {
            get => _userSettings.TotalLossActive;
            set
            {
                _userSettings.TotalLossActive = value;
                NotifyOfPropertyChange(() => TotalLossActive);
            }
        }

        public bool TotalORLActive
        {
            get => _userSettings.TotalORLActive;
            set
            {
                _userSettings.TotalORLActive = value;
                NotifyOfPropertyChange(() => TotalORLActive);
            }
        }

        public bool FiberLengthActive
        {
            get => _userSettings.FiberLengthActive;
            set
            {
                _userSettings.FiberLengthActive = value;
                NotifyOfPropertyChange(() => FiberLengthActive);
            }
        }

        public bool PassFailUseDefaults
        {
            get => _userSettings.PassFailUseDefaults;
            set
            {
                // No equality check, so even an unchanged value causes a write and the full round
                // of notifications below.
                _userSettings.PassFailUseDefaults = value;

                NotifyOfPropertyChange(() => PassFailUseDefaults);

                // The numeric values are re-announced so bindings re-read them from
                // UserCloudSettings under the new defaults mode.
                NotifyOfPropertyChange(() => SpliceLoss);
                NotifyOfPropertyChange(() => ConnectorLoss);
                NotifyOfPropertyChange(() => Reflectance);
                NotifyOfPropertyChange(() => Attenuation);
                NotifyOfPropertyChange(() => TotalLoss);
                NotifyOfPropertyChange(() => TotalOrl);
                NotifyOfPropertyChange(() => FiberLength);

                // The flags are re-announced too, in particular ReflectanceActive, whose getter
                // depends on this setting.
                NotifyOfPropertyChange(() => SpliceLossActive);
                NotifyOfPropertyChange(() => ConnectorLossActive);
                NotifyOfPropertyChange(() => ReflectanceActive);
                NotifyOfPropertyChange(() => AttenuationActive);
                NotifyOfPropertyChange(() => TotalLossActive);
                NotifyOfPropertyChange(() => TotalORLActive);
                NotifyOfPropertyChange(() => FiberLengthActive);
            }
        }

        public bool EnablePassFail
        {
            // This is the master switch for OTDR pass/fail, stored independently of the defaults
            // mode and the per-threshold flags.
            get => _userSettings.EnableOtdrPassFail;
            set
            {
                _userSettings.EnableOtdrPassFail = value;
                NotifyOfPropertyChange(() => EnablePassFail);
            }
        }
    }
}

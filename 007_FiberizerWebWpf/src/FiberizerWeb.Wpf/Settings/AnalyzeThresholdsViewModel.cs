/*
 * Edits one AnalyzeThresholds value stored on UserCloudSettings, reached through reflection by
 * property name. The constructor only stores the name. InitFromView must run first: it resolves
 * the accessor, copies the stored values into the backing fields and loads the matching default
 * from UserSettingsData.Default. Each effective setter change builds a new AnalyzeThresholds from
 * the backing fields and writes it back. While UseDefaults is on, the getters show the defaults,
 * but the user's own values stay in the fields and are still saved.
 */
using System;
using Caliburn.Micro;
using FiberizerWeb.Infrastructure;
using System.Reflection;
using FiberizerShared;

namespace FiberizerWeb.Shared.ViewModels.Settings
{
    public class AnalyzeThresholdsViewModel : PropertyChangedBase
    {
        private readonly UserCloudSettings _userSettings;
        private readonly string _analyzeThresholdName;
        /// <summary>
        /// Null until InitFromView resolves it, or after that if the name matches no property;
        /// while null, RefreshUserSettings writes nothing.
        /// </summary>
        private PropertyInfo _userSettingsPropertyAccessor;
        private AnalyzeThresholds _defaultValue;
        private bool _useDefaults;
        private double _eventLoss;
        private double _reflectance;
        private double _endOfFiber;

        public string Label { get; set; }

        public bool UseDefaults
        {
            get => _useDefaults;
            set
            {
                if (_useDefaults == value)
                {
                    return;
                }
                _useDefaults = value;
                // Settings are written before notifying, so the stored flag already matches what
                // bindings are told.
                RefreshUserSettings();
                NotifyOfPropertyChange(nameof(UseDefaults));
                // All three values are re-announced because their getters switch between the
                // default and the user's value on this flag.
                NotifyOfPropertyChange(nameof(EventLoss));
                NotifyOfPropertyChange(nameof(Reflectance));
                NotifyOfPropertyChange(nameof(EndOfFiber));
            }
        }

        public double EventLoss
        {
            get => _useDefaults ? _defaultValue.EventLoss : _eventLoss;
            set
            {
                // Differences under 1e-10 count as no change, so 0.2 versus 0.2000000000001 causes
                // no write and no notification. The comparison is against the user's field, not
                // the displayed default.
                if (Math.Abs(_eventLoss - value) < 1e-10)
                {
                    return;
                }
                _eventLoss = value;
                RefreshUserSettings();
                NotifyOfPropertyChange(nameof(EventLoss));
            }
        }

        public double Reflectance
        {
            get => _useDefaults ? _defaultValue.Reflectance : _reflectance;
            set
            {
                if (Math.Abs(_reflectance - value) < 1e-10)
                {
                    return;
                }
                _reflectance = value;
                RefreshUserSettings();
                NotifyOfPropertyChange(nameof(Reflectance));
            }
        }

        public double EndOfFiber
        {
            get => _useDefaults ? _defaultValue.EndOfFiber : _endOfFiber;
            set
            {
                if (Math.Abs(_endOfFiber - value) < 1e-10)
                {
                    return;
                }
                _endOfFiber = value;
                RefreshUserSettings();
                NotifyOfPropertyChange(nameof(EndOfFiber));
            }
        }

        public AnalyzeThresholdsViewModel(UserCloudSettings userSettings, string analyzeThresholdName, string label)
        {
            _userSettings = userSettings;
            _analyzeThresholdName = analyzeThresholdName;
            Label = label;
        }

        public void InitFromView()
        {
            _userSettingsPropertyAccessor = typeof(UserCloudSettings).GetProperty(_analyzeThresholdName);
            // The as-cast yields null for a missing property or an unexpected type; the fields
            // then keep false and zero.
            var origProperty = _userSettingsPropertyAccessor?.GetValue(_userSettings) as AnalyzeThresholds;
            if (origProperty != null)
            {
                // Fields are assigned directly, bypassing the setters, so loading does not write
                // the value straight back.
                _useDefaults = origProperty.UseDefaults;
                _eventLoss = origProperty.EventLoss;
                _reflectance = origProperty.Reflectance;
                _endOfFiber = origProperty.EndOfFiber;
            }

            var defaultPropertyAccessor = typeof(UserSettingsData).GetProperty(_analyzeThresholdName);
            var nullInstance = UserSettingsData.Default;
            // Defaults are read from the shared UserSettingsData.Default instance under the same
            // property name.
            _defaultValue = defaultPropertyAccessor?.GetValue(nullInstance) as AnalyzeThresholds;
            NotifyOfPropertyChange(nameof(UseDefaults));
            NotifyOfPropertyChange(nameof(EventLoss));
            NotifyOfPropertyChange(nameof(Reflectance));
            NotifyOfPropertyChange(nameof(EndOfFiber));
        }

        private void RefreshUserSettings()
        {
            var newValue = new AnalyzeThresholds()
                               {
                                   UseDefaults = UseDefaults,
                                   EventLoss = _eventLoss,
                                   Reflectance = _reflectance,
                                   EndOfFiber = _endOfFiber
                               };
            // A whole new object replaces the stored one rather than mutating it.
            _userSettingsPropertyAccessor?.SetValue(_userSettings, newValue);
        }
    }
}

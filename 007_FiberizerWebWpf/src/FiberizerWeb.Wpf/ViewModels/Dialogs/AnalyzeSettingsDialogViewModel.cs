/*
 * Builds the AnalyzeSettings used for trace analysis from a threshold mode plus optional limits on
 * where the analysed span begins and ends. Choosing a mode loads three thresholds from the user's
 * cloud settings, or from the built-in defaults when that user entry says to use them; FromSor
 * leaves the thresholds untouched. Child editors publish ChildValidationMessage through the event
 * aggregator. The dialog subscribes on construction, unsubscribes on deactivation, keeps the last
 * validity reported per property and recomputes CanOk from it. GetSettings reads the final result.
 */
using System;
using System.Collections.Generic;
using Fiberizer.Common;
using FiberizerWeb.Infrastructure;
using FiberizerShared;
using FiberizerShared.Abstract;
using Caliburn.Micro;
using FiberizerWeb.Utils;

namespace FiberizerWeb.ViewModels.Dialogs
{
    public class AnalyzeSettingsDialogViewModel : ScreenDialogViewModel, IHandle<ChildValidationMessage>
    {
        /// <summary>
        /// Last reported validity per property name, matched without regard to case, so
        /// "spanbeginindex" and "SpanBeginIndex" share one entry.
        /// </summary>
        private readonly Dictionary<string, bool> _childrenValidationStatus = new Dictionary<string, bool>(StringComparer.InvariantCultureIgnoreCase);

        public enum ThresholdMode
        {
            Default,
            DefaultTight,
            Custom,
            FromSor
        }

        private bool _setSpanBegin;
        private bool _setSpanEnd;

        private int _spanBeginIndex;
        private double _spanBeginLength;
        private int _spanEndReverseIndex;
        private double _spanEndReverseLength;
        private bool _hideSpan;
        /// <summary>
        /// By default each span limit is given as an index rather than a length.
        /// </summary>
        private bool _useSpanBeginIndex = true;
        private bool _useSpanEndReverseIndex = true;
        private readonly UserCloudSettings _userSettings;
        private ThresholdMode _mode;
        private double _eventLossThreshold;
        private double _refectanceThreshold;
        private double _endOfFiberThreshold;

        /// <summary>
        /// Mode starts at its default value Default, so assigning FromSor really runs the setter
        /// and ThresholdModeChanged. CanOk is set afterwards, so OK is enabled before any child
        /// reports.
        /// </summary>
        public AnalyzeSettingsDialogViewModel(UserCloudSettings userSettings, string note = null)
        {
            _userSettings = userSettings;
            Mode = ThresholdMode.FromSor;
            Note = note;
            CanOk = true;

            IoC.Get<IEventAggregator>().Subscribe(this);
        }

        /// <summary>
        /// Unsubscribing stops validation messages from reaching this dialog once it is
        /// deactivated.
        /// </summary>
        protected override void OnDeactivate(bool close)
        {
            base.OnDeactivate(close);

            IoC.Get<IEventAggregator>().Unsubscribe(this);
        }

        /// <summary>
        /// Default, DefaultTight and Custom differ only in which values were loaded into the three
        /// thresholds, so they share one constructor call. FromSor takes AnalyzeSettings.FromSor
        /// instead. A Mode value outside the enum, such as a cast integer, throws.
        /// </summary>
        public AnalyzeSettings GetSettings()
        {
            AnalyzeSettings settings = null;

            switch (Mode)
            {
                case ThresholdMode.Default:
                case ThresholdMode.DefaultTight:
                case ThresholdMode.Custom:
                    settings = new AnalyzeSettings(EventLossThreshold, ReflectanceThreshold, EndOfFiberThreshold);
                    break;

                case ThresholdMode.FromSor:
                    settings = AnalyzeSettings.FromSor;
                    break;

                default:
                    throw new InvalidOperationException("unknown threshold mode");
            }

            // Each enabled span limit is set either by index or by position, never both, chosen by
            // the matching Use flag.
            if (SetSpanBegin)
            {
                settings.SpanBegin = new AnalyseSetSpan();
                if (UseSpanBeginIndex)
                {
                    settings.SpanBegin.Index = SpanBeginIndex;
                }
                else
                {
                    settings.SpanBegin.Position = SpanBeginLength;
                }
            }
            if (SetSpanEnd)
            {
                settings.ReverseSpanEnd = new AnalyseSetSpan();
                if (UseSpanEndReverseIndex)
                {
                    settings.ReverseSpanEnd.Index = SpanEndReverseIndex;
                }
                else
                {
                    settings.ReverseSpanEnd.Position = SpanEndReverseLength;
                }
            }

            return settings;
        }

        public bool SetSpanBegin
        {
            get { return _setSpanBegin; }
            set
            {
                if (value == _setSpanBegin)
                {
                    return;
                }

                _setSpanBegin = value;
                NotifyOfPropertyChange(() => SetSpanBegin);
            }
        }

        public bool UseSpanBeginIndex
        {
            get { return _useSpanBeginIndex; }

            set
            {
                if (_useSpanBeginIndex == value)
                {
                    return;
                }

                _useSpanBeginIndex = value;
                NotifyOfPropertyChange("UseSpanBeginIndex");
            }
        }

        public bool SetSpanEnd
        {
            get { return _setSpanEnd; }

            set
            {
                if (value == _setSpanEnd)
                {
                    return;
                }

                _setSpanEnd = value;
                NotifyOfPropertyChange(() => SetSpanEnd);
            }
        }

        public bool UseSpanEndReverseIndex
        {
            get { return _useSpanEndReverseIndex; }

            set
            {
                if (_useSpanEndReverseIndex == value)
                {
                    return;
                }

                _useSpanEndReverseIndex = value;
                NotifyOfPropertyChange("UseSpanEndReverseIndex");
            }
        }

        /// <summary>
        /// Set without an equality check, so every assignment raises a change notification.
        /// </summary>
        public int SpanBeginIndex
        {
            get { return _spanBeginIndex; }
            set
            {
                _spanBeginIndex = value;
                NotifyOfPropertyChange(() => SpanBeginIndex);
            }
        }

        public double SpanBeginLength
        {
            get { return _spanBeginLength; }
            set
            {
                _spanBeginLength = value;
                NotifyOfPropertyChange("SpanBeginLength");
            }
        }

        public int SpanEndReverseIndex
        {
            get { return _spanEndReverseIndex; }
            set
            {
                _spanEndReverseIndex = value;
                NotifyOfPropertyChange(() => SpanEndReverseIndex);
            }
        }

        public double SpanEndReverseLength
        {
            get { return _spanEndReverseLength; }
            set
            {
                _spanEndReverseLength = value;
                NotifyOfPropertyChange("SpanEndReverseLength");
            }
        }

        public bool HideSpan
        {
            get { return _hideSpan; }
            set
            {
                if (_hideSpan == value)
                {
                    return;
                }

                _hideSpan = value;
                NotifyOfPropertyChange("HideSpan");
            }
        }

        public string Note { get; set; }

        /// <summary>
        /// ThresholdModeChanged runs before the notifications so the threshold fields already hold
        /// the new values. IsCustom, ShowAnalyzeThresholds and IsFromSor are announced too because
        /// they are derived from Mode.
        /// </summary>
        public ThresholdMode Mode
        {
            get { return _mode; }
            set
            {
                if (value == _mode)
                {
                    return;
                }

                _mode = value;
                ThresholdModeChanged();

                NotifyOfPropertyChange("Mode");
                NotifyOfPropertyChange("ShowAnalyzeThresholds");
                NotifyOfPropertyChange("IsCustom");
                NotifyOfPropertyChange("IsFromSor");
            }
        }

        public bool IsCustom
        {
            get { return Mode == ThresholdMode.Custom; }
        }

        public bool ShowAnalyzeThresholds
        {
            get { return Mode == ThresholdMode.Default || Mode == ThresholdMode.DefaultTight || Mode == ThresholdMode.Custom; }
        }

        public bool IsFromSor
        {
            get { return Mode == ThresholdMode.FromSor; }
        }

        public double EventLossThreshold
        {
            get { return _eventLossThreshold; }

            set
            {
                _eventLossThreshold = value;

                NotifyOfPropertyChange(() => EventLossThreshold);
            }
        }

        public double ReflectanceThreshold
        {
            get { return _refectanceThreshold; }

            set
            {
                _refectanceThreshold = value;

                NotifyOfPropertyChange(() => ReflectanceThreshold);
            }
        }

        public double EndOfFiberThreshold
        {
            get { return _endOfFiberThreshold; }

            set
            {
                _endOfFiberThreshold = value;

                NotifyOfPropertyChange(() => EndOfFiberThreshold);
            }
        }


        /// <summary>
        /// Picks the user's entry and the built-in default for the current mode. Example: in
        /// Default mode, if the user's DefaultAnalyzeThresholds has UseDefaults set, the values
        /// come from UserSettingsData.Default.DefaultAnalyzeThresholds. In FromSor mode both stay
        /// null and the thresholds keep their previous values.
        /// </summary>
        public void ThresholdModeChanged()
        {
            AnalyzeThresholds analyzeThresholds = null;
            AnalyzeThresholds analyzeDefaults = null;

            switch (Mode)
            {
                case ThresholdMode.Default:
                    analyzeThresholds = _userSettings.DefaultAnalyzeThresholds;
                    analyzeDefaults = UserSettingsData.Default.DefaultAnalyzeThresholds;
                    break;

                case ThresholdMode.DefaultTight:
                    analyzeThresholds = _userSettings.DefaultTightAnalyzeThresholds;
                    analyzeDefaults = UserSettingsData.Default.DefaultTightAnalyzeThresholds;
                    break;

                case ThresholdMode.Custom:
                    analyzeThresholds = _userSettings.CustomAnalyzeThresholds;
                    analyzeDefaults = UserSettingsData.Default.CustomAnalyzeThresholds;
                    break;
            }


            if (analyzeThresholds != null)
            {
                AnalyzeThresholds t = analyzeThresholds.UseDefaults ? analyzeDefaults : analyzeThresholds;

                EventLossThreshold = t.EventLoss;
                ReflectanceThreshold = t.Reflectance;
                EndOfFiberThreshold = t.EndOfFiber;
            }

            UpdateCanOk();
        }

        /// <summary>
        /// A later message for the same property replaces the earlier one.
        /// </summary>
        public void Handle(ChildValidationMessage message)
        {
            _childrenValidationStatus[message.PropertyName] = message.IsValid;
            UpdateCanOk();
        }

        /// <summary>
        /// Checks the span index properties and then the threshold properties, whatever the Mode.
        /// Each property with a recorded status writes CanOk, and the first invalid one stops the
        /// check with CanOk false. Otherwise CanOk ends true, or stays unchanged if none of these
        /// properties has reported. Example: SpanBeginIndex valid and EventLossThreshold invalid
        /// leaves CanOk false.
        /// </summary>
        private void UpdateCanOk()
        {
            string[] fromSorProperties = {"SpanBeginIndex", "SpanEndReverseIndex"};
            foreach (string fromSorProperty in fromSorProperties)
            {
                bool b;
                if (_childrenValidationStatus.TryGetValue(fromSorProperty, out b))
                {
                    CanOk = b;
                    if (false == b)
                    {
                        return;
                    }
                }
            }

            string[] customProperties = { "EventLossThreshold", "ReflectanceThreshold", "EndOfFiberThreshold"};
            foreach (string fromSorProperty in customProperties)
            {
                bool b;
                if (_childrenValidationStatus.TryGetValue(fromSorProperty, out b))
                {
                    CanOk = b;
                    if (false == b)
                    {
                        return;
                    }
                }
            }
        }
    }
}

/*
 * Edits one shared ApiSorCommonProperties object through a dialog: most properties read and write
 * its fields directly and raise change notifications, while fiber type, fiber status and trace
 * type are kept as enums parsed from its strings in the constructor and written back as strings in
 * OnDeactivate. The span begin index counts forward and the span end index counts back from the
 * last merged event, and changing either recomputes the choice list for the other. Between
 * construction and deactivation the dialog listens for child validation messages and keeps OK
 * enabled only while every reported status is valid.
 */
using Caliburn.Micro;
using FiberizerApi.Shared.Models;
using Fiberizer.Common;
using Brasazo.SorExaminer.DomainModel.Sor;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FiberizerWeb.ViewModels.Dialogs
{
    public class SorFilesBulkEditDialogViewModel : ScreenDialogViewModel, IHandle<ChildValidationMessage>
    {
        /// <summary>
        /// The instance passed to the constructor; setters write into it at once, so edits land
        /// there before the dialog closes, except the three enum values held in fields.
        /// </summary>
        private readonly ApiSorCommonProperties _sorCommonProperties;

        public double? RefractionIndex
        {
            get => _sorCommonProperties.RefractionIndex;
            set
            {
                // object.Equals on the boxed nullables treats two nulls as equal and compares
                // values otherwise, so assigning the current value raises no notification.
                if (Equals(value, _sorCommonProperties.RefractionIndex))
                {
                    return;
                }
                _sorCommonProperties.RefractionIndex = value;
                NotifyOfPropertyChange(nameof(RefractionIndex));
            }
        }

        public double? BackscatterCoefficient
        {
            get => _sorCommonProperties.BackscatterCoefficient;
            set
            {
                if (Equals(value, _sorCommonProperties.BackscatterCoefficient))
                {
                    return;
                }
                _sorCommonProperties.BackscatterCoefficient = value;
                NotifyOfPropertyChange(nameof(BackscatterCoefficient));
            }
        }

        /// <summary>
        /// Forward index of the merged event where the span begins; setting it narrows
        /// PossibleSpanEndIndexes to ends at or after it.
        /// </summary>
        public int? SpanBeginMergedEventIndex
        {
            get => _sorCommonProperties.MergedEventBeginIndex;
            set
            {
                if (Equals(_sorCommonProperties.MergedEventBeginIndex, value))
                {
                    return;
                }
                _sorCommonProperties.MergedEventBeginIndex = value;
                // The end list is recomputed and announced before this property's own change is
                // announced.
                UpdatePossibleSpanBeginEndIndexes();
                NotifyOfPropertyChange(nameof(SpanBeginMergedEventIndex));
            }
        }

        private int[] _possibleSpanBeginIndexes;
        public int[] PossibleSpanBeginIndexes
        {
            get => _possibleSpanBeginIndexes;
            set
            {
                if (_possibleSpanBeginIndexes == value)
                {
                    return;
                }
                _possibleSpanBeginIndexes = value;
                NotifyOfPropertyChange(nameof(PossibleSpanBeginIndexes));
            }
        }

        /// <summary>
        /// Exposes MergedEventReversedEndIndex, counted back from the last merged event: with 5
        /// events, 0 is the last event and 4 the first.
        /// </summary>
        public int? SpanEndMergedEventIndex
        {
            get => _sorCommonProperties.MergedEventReversedEndIndex;
            set
            {
                if (Equals(_sorCommonProperties.MergedEventReversedEndIndex, value))
                {
                    return;
                }
                _sorCommonProperties.MergedEventReversedEndIndex = value;
                UpdatePossibleSpanBeginEndIndexes();
                NotifyOfPropertyChange(nameof(SpanEndMergedEventIndex));
            }
        }

        /// <summary>
        /// Shows the nullable flag as the localized Yes or No text, with null meaning no value is
        /// set.
        /// </summary>
        public string SpanBeginIncludesEventLoss
        {
            get
            {
                if (_sorCommonProperties.SpanBeginIncludesEventLoss == null)
                {
                    return null;
                }
                return _sorCommonProperties.SpanBeginIncludesEventLoss.Value ? Languages.Strings.IDS_Yes : Languages.Strings.IDS_No;
            }
            set
            {
                // No equality guard here, so every assignment raises a notification, even of the
                // same value.
                if (value == null)
                {
                    _sorCommonProperties.SpanBeginIncludesEventLoss = null;
                }
                else
                {
                    // Any non-null text other than the localized Yes stores false, so only an
                    // exact match of that string counts as Yes.
                    _sorCommonProperties.SpanBeginIncludesEventLoss = value == Languages.Strings.IDS_Yes;
                }
                NotifyOfPropertyChange(nameof(SpanBeginIncludesEventLoss));
            }
        }

        public string SpanEndIncludesEventLoss
        {
            get
            {
                if (_sorCommonProperties.SpanEndIncludesEventLoss == null)
                {
                    return null;
                }
                return _sorCommonProperties.SpanEndIncludesEventLoss.Value ? Languages.Strings.IDS_Yes : Languages.Strings.IDS_No;
            }
            set
            {
                if (value == null)
                {
                    _sorCommonProperties.SpanEndIncludesEventLoss = null;
                }
                else
                {
                    _sorCommonProperties.SpanEndIncludesEventLoss = value == Languages.Strings.IDS_Yes;
                }
                NotifyOfPropertyChange(nameof(SpanEndIncludesEventLoss));
            }
        }

        /// <summary>
        /// Choices for the two event-loss selectors; they are the same strings the getters return
        /// and the setters compare against.
        /// </summary>
        public string[] PossibleIncludesEventLoss { get; set; } = { Languages.Strings.IDS_Yes, Languages.Strings.IDS_No };

        private int[] _possibleSpanEndIndexes;
        public int[] PossibleSpanEndIndexes
        {
            get => _possibleSpanEndIndexes;
            set
            {
                if (_possibleSpanEndIndexes == value)
                {
                    return;
                }
                _possibleSpanEndIndexes = value;
                NotifyOfPropertyChange(nameof(PossibleSpanEndIndexes));
            }
        }

        public string Job
        {
            get => _sorCommonProperties.Job;
            set
            {
                if (value == _sorCommonProperties.Job)
                {
                    return;
                }
                _sorCommonProperties.Job = value;
                NotifyOfPropertyChange(nameof(Job));
            }
        }

        public string Cable
        {
            get => _sorCommonProperties.Cable;
            set
            {
                if (value == _sorCommonProperties.Cable)
                {
                    return;
                }
                _sorCommonProperties.Cable = value;
                NotifyOfPropertyChange(nameof(Cable));
            }
        }

        public string Fiber
        {
            get => _sorCommonProperties.Fiber;
            set
            {
                if (value == _sorCommonProperties.Fiber)
                {
                    return;
                }
                _sorCommonProperties.Fiber = value;
                NotifyOfPropertyChange(nameof(Fiber));
            }
        }

        public string Trace
        {
            get => _sorCommonProperties.Trace;
            set
            {
                if (value == _sorCommonProperties.Trace)
                {
                    return;
                }
                _sorCommonProperties.Trace = value;
                NotifyOfPropertyChange(nameof(Trace));
            }
        }

        /// <summary>
        /// Held as an enum because the shared object stores this value as a string; it is copied
        /// back only in OnDeactivate.
        /// </summary>
        private FiberType _fiberType;
        public FiberType FiberType
        {
            get => _fiberType;
            set
            {
                if (value == _fiberType)
                {
                    return;
                }
                _fiberType = value;
                NotifyOfPropertyChange(nameof(FiberType));
            }
        }

        public string OriginatingLocation
        {
            get => _sorCommonProperties.OriginatingLocation;
            set
            {
                if (value == _sorCommonProperties.OriginatingLocation)
                {
                    return;
                }
                _sorCommonProperties.OriginatingLocation = value;
                NotifyOfPropertyChange(nameof(OriginatingLocation));
            }
        }

        public string TerminatingLocation
        {
            get => _sorCommonProperties.TerminatingLocation;
            set
            {
                if (value == _sorCommonProperties.TerminatingLocation)
                {
                    return;
                }
                _sorCommonProperties.TerminatingLocation = value;
                NotifyOfPropertyChange(nameof(TerminatingLocation));
            }
        }

        private LineStatus _fiberStatus;
        public LineStatus FiberStatus
        {
            get => _fiberStatus;
            set
            {
                if (value == _fiberStatus)
                {
                    return;
                }
                _fiberStatus = value;
                NotifyOfPropertyChange(nameof(FiberStatus));
            }
        }

        private TraceType _traceType;
        public TraceType TraceType
        {
            get => _traceType;
            set
            {
                if (value == _traceType)
                {
                    return;
                }
                _traceType = value;
                NotifyOfPropertyChange(nameof(TraceType));
            }
        }

        public string CableCode
        {
            get => _sorCommonProperties.CableCode;
            set
            {
                if (value == _sorCommonProperties.CableCode)
                {
                    return;
                }
                _sorCommonProperties.CableCode = value;
                NotifyOfPropertyChange(nameof(CableCode));
            }
        }

        public string Operator
        {
            get => _sorCommonProperties.Operator;
            set
            {
                if (value == _sorCommonProperties.Operator)
                {
                    return;
                }
                _sorCommonProperties.Operator = value;
                NotifyOfPropertyChange(nameof(Operator));
            }
        }

        public string Comment
        {
            get => _sorCommonProperties.Comment;
            set
            {
                if (value == _sorCommonProperties.Comment)
                {
                    return;
                }
                _sorCommonProperties.Comment = value;
                NotifyOfPropertyChange(nameof(Comment));
            }
        }

        public double? EventLossThreshold
        {
            get => _sorCommonProperties.EventLossThreshold;
            set
            {
                if (Equals(value, _sorCommonProperties.EventLossThreshold))
                {
                    return;
                }
                _sorCommonProperties.EventLossThreshold = value;
                NotifyOfPropertyChange(nameof(EventLossThreshold));
            }
        }

        public double? ReflectanceThreshold
        {
            get => _sorCommonProperties.ReflectanceThreshold;
            set
            {
                if (Equals(value, _sorCommonProperties.ReflectanceThreshold))
                {
                    return;
                }
                _sorCommonProperties.ReflectanceThreshold = value;
                NotifyOfPropertyChange(nameof(ReflectanceThreshold));
            }
        }

        public double? EndOfFiberThreshold
        {
            get => _sorCommonProperties.EndOfFiberThreshold;
            set
            {
                if (Equals(value, _sorCommonProperties.EndOfFiberThreshold))
                {
                    return;
                }
                _sorCommonProperties.EndOfFiberThreshold = value;
                NotifyOfPropertyChange(nameof(EndOfFiberThreshold));
            }
        }

        /// <summary>
        /// Fills the enum fields, builds the initial span choice lists, enables OK before any child
        /// has reported, and registers for ChildValidationMessage.
        /// </summary>
        public SorFilesBulkEditDialogViewModel(ApiSorCommonProperties sorCommonProperties)
        {
            _sorCommonProperties = sorCommonProperties;
            // A null string is replaced by the default's name; a string that fails to parse is
            // also reset to the default, since TryParse leaves the out value at the enum's zero
            // value on failure, which need not be the chosen default.
            if (!Enum.TryParse(_sorCommonProperties.FiberType ?? FiberType.Unknown.ToString(), out _fiberType))
            {
                _fiberType = FiberType.Unknown;
            }
            if (!Enum.TryParse(_sorCommonProperties.FiberStatus ?? LineStatus.AsBuilt.ToString(), out _fiberStatus))
            {
                _fiberStatus = LineStatus.AsBuilt;
            }
            if (!Enum.TryParse(_sorCommonProperties.TraceType ?? TraceType.StandardTraceSingleFiber.ToString(), out _traceType))
            {
                _traceType = TraceType.StandardTraceSingleFiber;
            }
            UpdatePossibleSpanBeginEndIndexes();
            CanOk = true;
            IoC.Get<IEventAggregator>().Subscribe(this);
        }

        /// <summary>
        /// Runs on every deactivation, whether closing or not, copying the three enums back as
        /// their names and ending the subscription made in the constructor.
        /// </summary>
        protected override void OnDeactivate(bool close)
        {
            base.OnDeactivate(close);
            _sorCommonProperties.FiberType = _fiberType.ToString();
            _sorCommonProperties.FiberStatus = _fiberStatus.ToString();
            _sorCommonProperties.TraceType = _traceType.ToString();
            IoC.Get<IEventAggregator>().Unsubscribe(this);
        }

        /// <summary>
        /// Recomputes both lists from MinMergedEventsLength so a begin never lies after the chosen
        /// end. With length 5: no end gives begins 0 to 4; reversed end 1 maps to forward 3, giving
        /// begins 0 to 3.
        /// </summary>
        private void UpdatePossibleSpanBeginEndIndexes()
        {
            if (SpanEndMergedEventIndex == null)
            {
                // Without an end, the last forward index is length minus 1; a length of 0 yields
                // an empty list.
                PossibleSpanBeginIndexes = SpanEditUtils.PossibleSpanBeginIndexes(_sorCommonProperties.MinMergedEventsLength - 1);
            }
            else
            {
                PossibleSpanBeginIndexes = SpanEditUtils.PossibleSpanBeginIndexes(
                    SpanEditUtils.ReverseIndex(_sorCommonProperties.MinMergedEventsLength, SpanEndMergedEventIndex.Value));
            }

            // With begin 2 and length 5 the ends offered are reversed 0, 1, 2, i.e. forward events
            // 4, 3 and 2, all at or after the begin; with no begin, reversed 0 to 4 are all
            // offered.
            if (SpanBeginMergedEventIndex == null)
            {
                PossibleSpanEndIndexes = SpanEditUtils.PossibleSpanEndIndexes(_sorCommonProperties.MinMergedEventsLength, 0);
            }
            else
            {
                PossibleSpanEndIndexes = SpanEditUtils.PossibleSpanEndIndexes(
                    _sorCommonProperties.MinMergedEventsLength, SpanBeginMergedEventIndex.Value);
            }
        }

        /// <summary>
        /// Latest validity per child property, keyed without regard to case so differently cased
        /// names share one entry.
        /// </summary>
        private readonly Dictionary<string, bool> _childrenValidationStatus = new Dictionary<string, bool>(StringComparer.InvariantCultureIgnoreCase);

        public void Handle(ChildValidationMessage message)
        {
            _childrenValidationStatus[message.PropertyName] = message.IsValid;
            // A child that later reports valid replaces its earlier failure; with no entries All
            // returns true, so OK stays enabled.
            CanOk = _childrenValidationStatus.Values.All(x => x);
        }

        /// <summary>
        /// Index helpers: begin indexes count from the first merged event, end indexes from the
        /// last.
        /// </summary>
        private static class SpanEditUtils
        {
            /// <summary>
            /// Converts between forward and reversed positions and is its own inverse, e.g. length
            /// 5 and index 1 gives 3, and 3 gives back 1.
            /// </summary>
            public static int ReverseIndex(int mergedKeyEventsLength, int index)
            {
                // A zero length returns 0 rather than -1 minus the index.
                if (mergedKeyEventsLength == 0)
                {
                    return 0;
                }
                return mergedKeyEventsLength - index - 1;
            }

            /// <summary>
            /// All forward indexes from 0 up to and including the given one; -1 gives an empty
            /// array.
            /// </summary>
            public static int[] PossibleSpanBeginIndexes(int spanEndMergedIndex)
            {
                return Enumerable.Range(0, spanEndMergedIndex + 1).ToArray();
            }

            /// <summary>
            /// Takes forward indexes from the begin to the last event, reverses them, then converts
            /// each to a reversed index, so the result runs upward from 0. The begin is expected to
            /// be at most the length, since Enumerable.Range rejects a negative count.
            /// </summary>
            public static int[] PossibleSpanEndIndexes(int mergedKeyEventsLength, int spanBeginMergedIndex)
            {
                return Enumerable.Range(spanBeginMergedIndex, mergedKeyEventsLength - spanBeginMergedIndex)
                    .Reverse()
                    .Select(x => ReverseIndex(mergedKeyEventsLength, x))
                    .ToArray();
            }
        }
    }
}

/*
 * Turns a provider's key events into the rows of an OTDR events table. EventsTableData groups the
 * events by merged-event index, wraps each event in an EventViewModel and emits each group's first
 * one as the group's row. Every row after the first is preceded by a SegmentViewModel running from
 * the last event of the previous group to that row. Event rows read loss and reflectance from the
 * event, turn its propagation time into a distance through the provider's transform, and get their
 * pass flags from the threshold checker.
 */
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Brasazo.PortableGeometry;
using Brasazo.PortableGeometry.Extensions;
using Brasazo.SorExaminer.DomainModel.Sor;

namespace Brasazo.SorExaminer.EventsTable
{
    // A key event as a row of the events table, with its pass/fail against the user's thresholds. The first event of
    // a merged group holds the group (MergedEvents) and which of its events is selected.
    public class EventViewModel : PropertyChangedBase, IEventsTableRow
    {
        /// <summary>
        /// May be null; then every pass flag is true.
        /// </summary>
        private readonly IOtdrThresholdChecker _thresholdChecker;
        /// <summary>
        /// Position of the selected event within MergedEvents.
        /// </summary>
        private int _currentIndexMergedInTable;
        private bool _wasSelected;

        public EventViewModel(IKeyEventsProvider owner, MyEvent evnt, IOtdrThresholdChecker thresholdChecker)
        {
            Owner = owner;
            Evnt = evnt;
            _thresholdChecker = thresholdChecker;
        }

        public MyEvent Evnt { get; }

        public IKeyEventsProvider Owner { get; }

        public int? Index => Evnt.MergedEventIndex + 1;

        public string Code => Evnt.EventCode;

        public Db? SpliceLoss => Evnt.ViewModelEventLoss;

        public Db? Reflectance => Evnt.ViewModelReflectance;

        public Db? CumulativeLoss => Evnt.CumulativeLoss;

        /// <summary>
        /// Maps the event's one-way time from raw space to distance space with the owner's
        /// transform.
        /// </summary>
        public Len Distance => Owner.GetTransform(Space.RawOwt, Space.Distance).TransformX(Evnt.EventPropagationTime.Value);

        // The attenuation of the fibre that leads to the event.
        public DbByKm? FiberLoss => Evnt.Index == 0 ? (DbByKm?)null : Evnt.LeadInFiberAttenuationCoefficient.Value / KmPerOwt(Owner);

        public List<EventViewModel> MergedEvents { get; set; }

        public int CurrentIndexMergedInTable
        {
            get { return _currentIndexMergedInTable; }
            set
            {
                if (_currentIndexMergedInTable == value)
                    return;
                _currentIndexMergedInTable = value;
                NotifyOfPropertyChange(() => CurrentIndexMergedInTable);
            }
        }

        public bool WasSelected
        {
            get { return _wasSelected; }
            set
            {
                if (_wasSelected == value)
                    return;
                _wasSelected = value;
                NotifyOfPropertyChange(() => WasSelected);
            }
        }

        public void UnselectAllMerged()
        {
            // Unlike the setter, this notifies even when the index is already 0.
            _currentIndexMergedInTable = 0;
            NotifyOfPropertyChange(() => CurrentIndexMergedInTable);
        }

        public bool SpliceLossPass => IsPass(OtdrThresholdMode.Event, SpliceLoss);

        /// <summary>
        /// A non-reflective event passes without asking the checker.
        /// </summary>
        public bool ReflectancePass => !Evnt.IsReflective || IsPass(OtdrThresholdMode.Reflectance, Reflectance);

        /// <summary>
        /// For the first event FiberLoss is null, so the checker gets a null value.
        /// </summary>
        public bool SlopePass => IsPass(OtdrThresholdMode.Attenuation, FiberLoss);

        public bool TotalLossPass => IsPass(OtdrThresholdMode.TotalLoss, CumulativeLoss);

        private bool IsPass(OtdrThresholdMode mode, double? value)
        {
            var span = Owner.Span;
            // Null when the owner has no span; otherwise an inclusive range test, so with a span
            // from 2 to 5, index 5 is in and index 6 is out.
            bool? inSpan = span == null ? (bool?)null : Evnt.Index >= span.BeginIndex && Evnt.Index <= span.EndIndex;
            return _thresholdChecker == null ||
                   _thresholdChecker.IsPass(mode, inSpan, value, Owner.NominalWavelength, Evnt.IsEndOfFiber, Evnt.IsReflective);
        }

        internal static double KmPerOwt(IKeyEventsProvider owner)
        {
            var toKm = owner.GetTransform(Space.RawOwt, Space.Distance);
            // The distance covered by one raw time unit, read from the transform at 0 and 1; this
            // is a per-unit scale only for a transform linear in X. For example, TransformX(0) =
            // 0.1 and TransformX(1) = 0.3 give 0.2. FiberLoss divides by this value to turn
            // attenuation per time unit into attenuation per distance.
            return toKm.TransformX(1) - toKm.TransformX(0);
        }
    }

    // The fibre between two key events as a row of the events table: its length and attenuation.
    public class SegmentViewModel : PropertyChangedBase, IEventsTableRow
    {
        private readonly EventViewModel _begin;
        private readonly EventViewModel _end;

        public SegmentViewModel(EventViewModel begin, EventViewModel end)
        {
            _begin = begin;
            _end = end;
        }

        public MyEvent Evnt => _end.Evnt;

        public IKeyEventsProvider Owner => _end.Owner;

        public int? Index => null;

        public string Code => string.Empty;

        public Db? SpliceLoss => null;

        public Db? Reflectance => null;

        public Db? CumulativeLoss => null;

        public Len Distance => _end.Distance - _begin.Distance;

        public DbByKm? FiberLoss => _end.FiberLoss;
    }

    // The rows of the events table: the events, a merged group as one row, with the fibre segments between them.
    public static class EventsTableData
    {
        public static IEnumerable<IEventsTableRow> GetValue(IKeyEventsProvider keyEventsProvider, IOtdrThresholdChecker thresholdChecker)
        {
            EventViewModel previous = null;
            // GroupBy keeps the order in which each index first appears and the order inside each
            // group, so rows follow KeyEvents; events with the same index still form one group
            // even when they are not adjacent.
            foreach (var group in keyEventsProvider.KeyEvents.GroupBy(x => x.MergedEventIndex))
            {
                // The method is a lazy iterator, so every enumeration builds new view models and
                // loses their selection state.
                var events = group.Select(x => new EventViewModel(keyEventsProvider, x, thresholdChecker)).ToList();
                var row = events[0];
                if (events.Count > 1)
                    row.MergedEvents = events;
                if (previous != null)
                    yield return new SegmentViewModel(previous, row);
                yield return row;
                // Example: groups {E0}, {E1, E2}, {E3} give the rows E0, segment E0 to E1, E1
                // (holding E1 and E2), segment E2 to E3, E3.
                previous = events[events.Count - 1];
            }
        }
    }
}

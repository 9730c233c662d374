/*
 * Shows one trace event in a report row: its index, distance, loss, reflectance and pass state.
 * DistanceKm comes from the owning trace's transform from raw one-way time to distance, applied at
 * the event's propagation time. The unit-aware Distance is virtual, and nothing here sets it.
 */
namespace FiberizerReport
{
    using Brasazo.PortableGeometry.Extensions;
    using Brasazo.SorExaminer.DomainModel.Sor;
    using Brasazo.SorExaminer.EventsTable;
    using FiberizerReport.Interception;

    public class EventReportView
    {
        private readonly MyEvent _myEvent;
        private readonly SorData _owner;
        private readonly IOtdrThresholdChecker _thresholdChecker;
        private readonly bool _isNextMergedEvent;

        public EventReportView(MyEvent myEvent, SorData owner, IOtdrThresholdChecker thresholdChecker, bool isNextMergedEvent)
        {
            _myEvent = myEvent;
            _owner = owner;
            _thresholdChecker = thresholdChecker;
            _isNextMergedEvent = isNextMergedEvent;
        }

        // The first event of a merged group shows the group's number, the next ones "group.sub".
        public string Index => _isNextMergedEvent ? _myEvent.GetFullEventIndex() : (_myEvent.MergedEventIndex + 1).ToString();

        [RespectDistanceUnit]
        public virtual double Distance { get; }

        public virtual string DistanceUnit { get; set; }

        public double DistanceKm => _owner.GetTransform(Space.RawOwt, Space.Distance).TransformX(_myEvent.EventPropagationTime.Value);

        public double? Loss => _myEvent.ViewModelEventLoss?.Value;

        public double? Reflectance => _myEvent.ViewModelReflectance?.Value;

        public string Comment => _myEvent.Comment;

        public bool IsBeginOfFiber => _myEvent.IsBeginOfFiber;

        public bool IsEndOfFiber => _myEvent.IsEndOfFiber;

        /// <summary>
        /// An event passes whenever no checker is given. Otherwise its loss must pass the event
        /// threshold, and a reflective event must also pass the reflectance threshold. The
        /// reflectance check is skipped for non-reflective events. Because &amp;&amp; binds tighter
        /// than ||, a null checker short-circuits both checks.
        /// </summary>
        public bool IsPass =>
            _thresholdChecker == null ||
            _thresholdChecker.IsPass(OtdrThresholdMode.Event, null, Loss, _owner.NominalWavelength, IsEndOfFiber, _myEvent.IsReflective) &&
            (!_myEvent.IsReflective || _thresholdChecker.IsPass(OtdrThresholdMode.Reflectance, null, Reflectance, _owner.NominalWavelength, IsEndOfFiber, true));
    }

    // An event of a trace (A) with the same event of the trace measured from the other end (B).
    public class PairedEventReportView
    {
        public EventReportView A { get; set; }

        public EventReportView B { get; set; }
    }
}

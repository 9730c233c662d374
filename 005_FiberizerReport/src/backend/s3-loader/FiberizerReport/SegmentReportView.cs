/*
 * Shows the fiber segment leading into an event for reports. The length and attenuation
 * coefficient are converted using the owning trace's refraction index, and their product is
 * exposed as the segment's loss.
 */
namespace FiberizerReport
{
    using Brasazo.SorExaminer.DomainModel.Sor;
    using Brasazo.SorExaminer.EventsTable;

    public class SegmentReportView
    {
        private readonly MyEvent _myEvent;
        private readonly SorData _owner;
        private readonly IOtdrThresholdChecker _thresholdChecker;

        public SegmentReportView(MyEvent myEvent, SorData owner, IOtdrThresholdChecker thresholdChecker)
        {
            _myEvent = myEvent;
            _owner = owner;
            _thresholdChecker = thresholdChecker;
        }

        public Len Distance
        {
            get { return _myEvent.LeadInSegmentLength.ToLen(_owner.RefractionIndex); }
        }

        public DbByKm? FiberLoss
        {
            get
            {
                return _myEvent.LeadInFiberAttenuationCoefficient.ToDbByKm(_owner.RefractionIndex);
            }
        }

        public double? SpliceLoss
        {
            get
            {
                var fiberLoss = FiberLoss;
                var distance = Distance;
                // The loss is the coefficient multiplied by the distance through the types'
                // multiplication operator. It is null whenever the coefficient has no value.
                return fiberLoss.HasValue ? (double) (fiberLoss.GetValueOrDefault() * distance) : (double?) null;
            }
        }
    }
}

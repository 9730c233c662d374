using System;

namespace FiberizerShared
{
    /// <summary>
    /// The parameters proposed for simulating a SOR of a scheme: the scheme's end-to-end figures and the measurement's.
    /// </summary>
    public class SorGenParameters
    {
        public SchemeSorGenParameters SchemeParameters { get; set; }

        public MeasurementSorGenParameters MeasurementParameters { get; set; }
    }

    public class MeasurementSorGenParameters
    {
        public double PulseWidth { get; set; }

        public double DistanceRange { get; set; }

        public TimeSpan AveragingTime { get; set; }
    }
}

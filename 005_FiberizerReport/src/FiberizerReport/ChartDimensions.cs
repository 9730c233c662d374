/*
 * Holds the axis ranges of a trace image: the level axis as plain decimals, and the distance axis
 * as kilometre values alongside virtual unit-aware Min, Max and Step.
 */
namespace FiberizerReport
{
    using FiberizerReport.Interception;

    // The axes of a trace image: distance (in the report's unit) and level (dB).
    public class ChartDimensions
    {
        public AxisRespectingDistanceUnit X { get; set; }

        public Axis Y { get; set; }
    }

    public class Axis
    {
        public decimal Min { get; set; }
        public decimal Max { get; set; }
        public decimal Step { get; set; }
    }

    public class AxisRespectingDistanceUnit
    {
        /// <summary>
        /// Arguments are kilometres. The constructor sets only the Km properties, so in this class
        /// the marked Min, Max and Step read 0 unless a subclass overrides them.
        /// </summary>
        public AxisRespectingDistanceUnit(double min, double max, double step)
        {
            MinKm = min;
            MaxKm = max;
            StepKm = step;
        }

        [RespectDistanceUnit]
        public virtual double Min { get; }

        public virtual string MinUnit { get; set; }

        public double MinKm { get; }

        [RespectDistanceUnit]
        public virtual double Max { get; }

        public double MaxKm { get; }

        [RespectDistanceUnit]
        public virtual double Step { get; }

        public double StepKm { get; }
    }
}

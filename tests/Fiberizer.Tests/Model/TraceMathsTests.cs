/*
 * Builds synthetic SOR traces straight from points, without a file. Each trace falls from -20 dB
 * by a 0.2 dB/km slope and can have a step and a 10-point peak from point 10000. On these traces
 * the tests check the event calculator's least-squares loss, lead-in attenuation and reflectance,
 * the view's noise floor level, and LossAttenuationCalculator between two markers.
 */
using System.Linq;
using Brasazo.OtdrDataFormat.OtdrDataFormat;
using Brasazo.SorExaminer.DomainModel.Sor;
using Xunit;

namespace Fiberizer.Tests.Model
{
    /// <summary>The trace maths on synthetic traces of 20 000 points, 1 owt apart: -20 dB, then a slope of 0.2 dB/km with an event at 10 000.</summary>
    public class TraceMathsTests
    {
        private const double RefractionIndex = 1.468;
        /// <summary>
        /// This is the 0.2 dB/km slope expressed per owt at index 1.468, so point i lies Slope × i
        /// below -20 dB.
        /// </summary>
        private static readonly double Slope = SorMath.DbByKmToDbByOwt(0.2, RefractionIndex);

        private static SorData Trace(double stepAt10000, double peakAt10000 = 0)
        {
            var points = Enumerable.Range(0, 20000)
                .Select(i => new DataPoint(i, -20 - Slope * i - (i >= 10000 ? stepAt10000 : 0) + (i >= 10000 && i < 10010 ? peakAt10000 : 0)))
                .ToList();
            // The backscatter coefficient feeds the reflectance formula checked below. The noise
            // floor fields are overridden in the reflectance test.
            var sor = new SorData { RefractionIndex = RefractionIndex, BackscatterCoefficient = -81, NoiseFloorLevel = -40, NoiseFloorScaleFactor = 1000 };
            // A single spacing section covers all the points.
            sor.SetOriginalsAndResetFilter(new DataPointsCollection(new DataSpacing(new[] { 10.0 }, new[] { points.Count }, new[] { 1.0 }), points));
            return sor;
        }

        [Fact]
        public void EventCalculatorMeasuresTheStepOfASpliceByLeastSquares()
        {
            // The markers lie 3000 and 100 owt on each side of the event at 10000, and the step
            // starts exactly at 10000.
            var splice = Trace(0.5).CreateEvent(new Owt[] { 7000, 9900, 10000, 10100, 13000 });

            Assert.Equal(0.5, splice.EventLoss.Value, 6);
            Assert.Equal(0.2, splice.LeadInFiberAttenuationCoefficient.ToDbByKm(RefractionIndex).Value, 6);
            Assert.False(splice.IsReflective);
            Assert.Equal(LossMeasurementTechnique.LeastSquares, splice.LossMeasurementTechnique);
        }

        [Fact]
        public void EventCalculatorFindsTheReflectancePeakOfAConnector()
        {
            var connector = Trace(0.3, peakAt10000: 4).CreateEvent(new Owt[] { 7000, 9900, 10000, 10100, 13000 });

            // Only the 0.3 dB step counts as loss. The peak adds to the reflectance and not to the
            // loss.
            Assert.Equal(0.3, connector.EventLoss.Value, 6);
            Assert.True(connector.IsReflective);
            // The peak is found within the 10 points where it was added.
            Assert.InRange(connector.M5.Value, 10000, 10009);
            // R = BC + 10 log10((10^(H/5) - 1) * pulse width in ns), H = peak height over the fibre before it
            double height = 4 - 0.3;
            // The pulse width is taken as 10 ns here. For example, H = 3.7 gives -81 + 10
            // log10((10^0.74 - 1) × 10).
            Assert.Equal(-81 + 10 * System.Math.Log10((System.Math.Pow(10, height / 5) - 1) * 10), connector.EventReflectance.Value, 2);
            // The noise floor that the peak is weighed against: its level times its scale factor in thousandths.
            var sor = Trace(0);
            sor.NoiseFloorLevel = -20;
            sor.NoiseFloorScaleFactor = 2000;
            // With these values the level is -20 × 2000 / 1000 = -40 dB.
            Assert.Equal(-40, SorView.GetView(sor, sor.GetTransform(Space.RawOwt, Space.Owt)).GetNoiseFloorLevel().Value, 9);
        }

        [Fact]
        public void LossAndAttenuationBetweenTwoMarkersFollowTheSlope()
        {
            var sor = Trace(0);
            // The markers at 2000 and 7000 are 5000 owt apart, converted here to a length at the
            // trace's index.
            var len = new Owt(5000).ToLen(RefractionIndex).Value;

            // The two-point method and least squares should agree exactly on a straight slope with
            // no step.
            foreach (bool leastSquares in new[] { false, true })
            {
                var calculator = new LossAttenuationCalculator(sor, sor.DataPoints, leastSquares, 2000, 7000);

                Assert.Equal(len, calculator.M2MinusM1Len, 9);
                // Loss is 0.2 per unit of length times the marker distance. It follows the slope
                // because the trace has no event.
                Assert.Equal(0.2 * len, calculator.Loss, 6);
                Assert.Equal(0.2, calculator.Attenuation.Value, 6);
            }
        }
    }
}

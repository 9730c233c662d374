/*
 * Loads the simulated SOR and checks its two key events (positions, losses, flags and attenuation)
 * along with its span, end-to-end loss and point count. It then moves the end event, changes the
 * cable id, saves and reloads, and checks that the new time, markers, flags, cable id and trace
 * values all survive. Km converts a one-way time to km through the SOR's own transform. Tolerance
 * lets sequences of doubles be compared within a fixed margin.
 */
using System.IO;
using System.Linq;
using Brasazo.FiberizerModel.Utils;
using Brasazo.SorExaminer;
using Brasazo.SorExaminer.DomainModel.Sor;
using Xunit;

namespace Fiberizer.Tests.Model
{
    public class SorDataTests
    {
        private static SorData LoadSimulated()
        {
            return SorPersist.Load(SimulatedSor.ToBytes(SimulatedSor.Blocks()));
        }

        private static double Km(SorData sor, Owt owt)
        {
            return sor.GetTransform(Space.Owt, Space.Distance).TransformX(owt).Value;
        }

        [Fact]
        public void SimulatedSorShowsItsEventsAtTheirDistancesWithTheirLosses()
        {
            var sor = LoadSimulated();

            // A tolerance of 0.002 km allows 2 m of rounding in the events' whole-unit times.
            Assert.Equal(new[] { 0.0, 10.0 }, sor.KeyEvents.Select(e => Km(sor, e.EventPropagationTime)), new Tolerance(0.002));
            Assert.Equal(0.3, sor.KeyEvents[0].EventLoss.Value, 3);
            Assert.True(sor.KeyEvents[0].IsReflective);
            Assert.True(sor.KeyEvents[1].IsEndOfFiber);
            Assert.Equal(0.2, sor.KeyEvents[1].LeadInFiberAttenuationCoefficient.ToDbByKm(sor.RefractionIndex).Value, 3);
            // The span covers both events: 10 km at 0.2 dB/km (the loss of the first event is the begin of the fibre's).
            Assert.Equal(2.0, sor.EndToEndLoss.Value, 2);
            Assert.Equal(10.0, sor.Span.GetDistance(), 3);
            // Every source point appears in the loaded trace's data points.
            Assert.Equal(sor.DataPoints.Count, sor.Source.DataPoints.TotalPointsCount);
        }

        [Fact]
        public void MovedEventAndEditedFieldsSurviveSaveAndLoad()
        {
            var sor = LoadSimulated();
            var end = sor.KeyEvents[1];
            var moved = end.EventPropagationTime - 1000;
            // The end event moves 1000 owt earlier, and the markers sit 2000 and 500 owt on each
            // side of it.
            sor.KeyEvents[1] = end.Modify(sor, new Owt[] { moved - 2000, moved - 500, moved, moved + 500, moved + 2000 });
            sor.CableId = "Cable 7";

            var reloaded = SorPersist.Load(sor.ToBytes());

            Assert.Equal(moved.Value, reloaded.KeyEvents[1].EventPropagationTime.Value, 0);
            // After reloading, M3 is the marker 500 owt after the moved event.
            Assert.Equal((moved + 500).Value, reloaded.KeyEvents[1].M3.Value, 0);
            Assert.True(reloaded.KeyEvents[1].IsRelocatedByUser);
            Assert.True(reloaded.KeyEvents[1].IsEndOfFiber);
            Assert.Equal("Cable 7", reloaded.CableId);
            // The reloaded trace has exactly the same Y values, so saving does not alter the
            // points.
            Assert.Equal(sor.DataPoints.Select(p => p.Y.Value), reloaded.DataPoints.Select(p => p.Y.Value));
        }

        private sealed class Tolerance : System.Collections.Generic.IEqualityComparer<double>
        {
            private readonly double _tolerance;
            public Tolerance(double tolerance) { _tolerance = tolerance; }
            /// <summary>
            /// Two values are equal when they differ by no more than the tolerance, boundary
            /// included. For example, 10.002 matches 10.0 at 0.002.
            /// </summary>
            public bool Equals(double x, double y) { return System.Math.Abs(x - y) <= _tolerance; }
            /// <summary>
            /// The hash is constant, so values that Equals treats as equal never get different
            /// hashes. A hash of the value itself would break that.
            /// </summary>
            public int GetHashCode(double obj) { return 0; }
        }
    }
}

/*
 * Measures the simulated line and checks its trace against the built network. It checks the point
 * count, a 0.2 dB/km slope, an end near 10 km, the Dfs length and loss totals, and events found at
 * 0 and 10 km.
 */
using System.Linq;
using TraceGen;
using TraceGen.Utils;
using Xunit;

namespace Fiberizer.Tests.TraceGen
{
    public class TraceGenTests
    {
        [Fact]
        public void Ten_kilometre_fibre_shows_its_length_and_attenuation()
        {
            var otdr = SimulatedSor.Network(out var parameters);

            var trace = otdr.Measure(parameters);

            // Point i is taken at time (i + 1) * Resolution, turned into km. IndexOf returns the
            // first point at or past a given km.
            double KmOf(int i) => Physics.DelayTimeToDistance((i + 1) * trace.Resolution, SimulatedSor.RefractiveIndex) / 1000;
            int IndexOf(double km) => Enumerable.Range(0, trace.Points.Length).First(i => KmOf(i) >= km);
            Assert.Equal(10000, trace.Points.Length);
            Assert.Equal(0.2, (trace.Points[IndexOf(2)] - trace.Points[IndexOf(8)]) / 6, 2);
            // The end is the first point past 2 km that lies more than 10 dB below the level at
            // 9.9 km.
            var end = Enumerable.Range(IndexOf(2), trace.Points.Length - IndexOf(2)).First(i => trace.Points[i] < trace.Points[IndexOf(9.9)] - 10);
            Assert.InRange(KmOf(end), 10.0, 10.05);

            var dfs = otdr.Dfs(new DfsResult { SchemeSorGenParameters = new FiberizerShared.SchemeSorGenParameters() });
            Assert.Equal(10.002, dfs.SchemeSorGenParameters.EndToEndLengthInKm, 6);
            // Expected loss is 0.2 dB/km over 10.002 km plus the 0.3 dB connector: 2.0004 + 0.3 =
            // 2.3004. The 10.002 km is the 2 m lead plus the 10000 m fibre.
            Assert.Equal(2.3004, dfs.SchemeSorGenParameters.EndToEndLoss, 4);

            var events = new EptGetter { Otdr = otdr, MaxDistance = 20, M3Delta = 0.1 }.Run().EventLocations;
            Assert.Equal(new[] { 0.0, 10.0 }, events);
        }
    }
}

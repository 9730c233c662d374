using System.Linq;
using TraceGen;
using TraceGen.Utils;
using Xunit;

namespace Fiberizer.Tests.TraceGen
{
    public class TraceGenTests
    {
        private const double RefractiveIndex = 1.468;

        // OTDR -> 2 m inner fibre -> connector (0.3 dB, -45 dB reflection) -> 10 km fibre at 0.2 dB/km
        private static Otdr OtdrOnTenKilometres()
        {
            var inner = new Fiber { Length = 2, RefractiveIndex = RefractiveIndex, AttenuationCoefficient = 0.0002, BackscatterCoefficient = -81 };
            var connector = new Coupler(2);
            connector.TransferRatios[0, 0] = connector.TransferRatios[1, 1] = Physics.DecibelsToRatio(-45);
            connector.TransferRatios[0, 1] = connector.TransferRatios[1, 0] = Physics.DecibelsToRatio(-0.3);
            var line = new Fiber { Length = 10000, RefractiveIndex = RefractiveIndex, AttenuationCoefficient = 0.0002, BackscatterCoefficient = -81 };
            var otdr = new Otdr { NoiseGenerator = new ZeroNoiseGenerator() };
            NetworkBuilder.ConnectSequentially(new IComponent[] { otdr, inner, connector, line });
            return otdr;
        }

        [Fact]
        public void Ten_kilometre_fibre_shows_its_length_and_attenuation()
        {
            var otdr = OtdrOnTenKilometres();
            var configurator = new OtdrConfigurator
            {
                MeasurementDistanceRange = 20000, MeasurementDistanceResolution = 2, MeasurementPulseWidth = 100e-9,
                MeasurementAveragingTime = 15, MeasurementWavelength = 1550e-9, MeasurementRefractiveIndex = RefractiveIndex
            };
            configurator.ConfigureOtdr(otdr);

            var trace = otdr.Measure(configurator.CreateMeasurementParameters());

            double KmOf(int i) => Physics.DelayTimeToDistance((i + 1) * trace.Resolution, RefractiveIndex) / 1000;
            int IndexOf(double km) => Enumerable.Range(0, trace.Points.Length).First(i => KmOf(i) >= km);
            Assert.Equal(10000, trace.Points.Length);
            Assert.Equal(0.2, (trace.Points[IndexOf(2)] - trace.Points[IndexOf(8)]) / 6, 2);
            var end = Enumerable.Range(IndexOf(2), trace.Points.Length - IndexOf(2)).First(i => trace.Points[i] < trace.Points[IndexOf(9.9)] - 10);
            Assert.InRange(KmOf(end), 10.0, 10.05);

            var dfs = otdr.Dfs(new DfsResult { SchemeSorGenParameters = new FiberizerShared.SchemeSorGenParameters() });
            Assert.Equal(10.002, dfs.SchemeSorGenParameters.EndToEndLengthInKm, 6);
            Assert.Equal(2.3004, dfs.SchemeSorGenParameters.EndToEndLoss, 4);

            var events = new EptGetter { Otdr = otdr, MaxDistance = 20, M3Delta = 0.1 }.Run().EventLocations;
            Assert.Equal(new[] { 0.0, 10.0 }, events);
        }
    }
}

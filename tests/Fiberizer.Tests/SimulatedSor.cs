/*
 * Builds a noiseless line in TraceGen, measures it, and turns the trace into SOR blocks with
 * supplier, IIT and key-event blocks added. Network is used both here and directly by the TraceGen
 * tests. Blocks then passes the same configured OTDR to KeyEvents, which finds event positions on
 * it and takes its end-to-end loss. ToBytes saves any block set to a byte array.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brasazo.OtdrDataFormat.OtdrDataFormat;
using Brasazo.SorExaminer.OtdrDataFormat;
using Brasazo.SorExaminer.OtdrDataFormat.Structures;
using FiberizerShared;
using TraceGen;
using TraceGen.Utils;

namespace Fiberizer.Tests
{
    /// <summary>
    /// A SOR made by TraceGen, without noise: OTDR, 2 m inner fibre, connector (0.3 dB loss, 45 dB return loss), 10 km fibre
    /// (0.2 dB/km, -81 dB); 1550 nm, 100 ns, 2 m resolution, 20 km range, 15 s. Key events at 0 and 10 km.
    /// </summary>
    public static class SimulatedSor
    {
        /// <summary>
        /// This one value sets the fibres' index and every time-to-distance conversion, so trace
        /// distances and event times agree.
        /// </summary>
        public const double RefractiveIndex = 1.468;

        /// <summary>The OTDR at the head of the simulated line, configured</summary>
        public static Otdr Network(out Otdr.MeasurementParameters parameters)
        {
            // Without noise, repeated measurements give the same points, which the SOR tests'
            // byte-for-byte comparisons depend on.
            var otdr = new Otdr { NoiseGenerator = new ZeroNoiseGenerator() };
            var connector = new Coupler(2);
            // The two-port coupler stands for the connector. Entry [0,0] is its reflection, set to
            // the -45 dB return loss, and [0,1] and [1,0] are its transmission of -0.3 dB in both
            // directions.
            connector.TransferRatios[0, 0] = Physics.DecibelsToRatio(-45);
            connector.TransferRatios[0, 1] = connector.TransferRatios[1, 0] = Physics.DecibelsToRatio(-0.3);
            // Sequence order sets the positions: OTDR, 2 m lead fibre, connector, then the 10 km
            // fibre.
            NetworkBuilder.ConnectSequentially(new List<IComponent> { otdr, Fibre(2), connector, Fibre(10000) });

            // Settings are in SI units: 20000 m range, 2 m resolution, 100e-9 s pulse, 1550e-9 m
            // wavelength.
            var configurator = new OtdrConfigurator
            {
                MeasurementDistanceRange = 20000,
                MeasurementDistanceResolution = 2,
                MeasurementPulseWidth = 100e-9,
                MeasurementAveragingTime = 15,
                MeasurementWavelength = 1550e-9,
                MeasurementRefractiveIndex = RefractiveIndex
            };
            configurator.ConfigureOtdr(otdr);
            parameters = configurator.CreateMeasurementParameters();
            return otdr;
        }

        public static OtdrDataKnownBlocks Blocks()
        {
            var otdr = Network(out var parameters);

            var blocks = TraceToSorConverter.Convert(otdr.Measure(parameters), otdr, parameters, RefractiveIndex, 15);
            blocks.SupplierParameters = new SupplierParametersBlock { SupplierName = "TraceGen" };
            // The IIT block starts empty, so a test can fill its DataPointsHash.
            blocks.IitParameters = new IitParametersBlock();
            blocks.KeyEvents = KeyEvents(otdr);
            return blocks;
        }

        public static byte[] ToBytes(OtdrDataKnownBlocks blocks)
        {
            // Save writes into memory, and ToArray returns all of it even after the stream is
            // disposed.
            using (var stream = new MemoryStream())
            {
                blocks.Save(stream);
                return stream.ToArray();
            }
        }

        private static Fiber Fibre(double length)
        {
            return new Fiber
            {
                Length = length,
                AttenuationCoefficient = 0.2e-3,
                BackscatterCoefficient = -81,
                RefractiveIndex = RefractiveIndex
            };
        }

        private static KeyEventsBlock KeyEvents(Otdr otdr)
        {
            // Event locations arrive in km and are converted to one-way times, which the int cast
            // truncates.
            var owts = new EptGetter { Otdr = otdr, MaxDistance = 20 }.Run().EventLocations
                .Select(km => (int)SorMath.LenToOwt(km, RefractiveIndex))
                .ToArray();
            var end = otdr.Dfs(new DfsResult { SchemeSorGenParameters = new SchemeSorGenParameters() }).SchemeSorGenParameters;
            return new KeyEventsBlock
            {
                KeyEvents = owts.Select((owt, i) => new KeyEvent
                {
                    Index = i + 1,
                    EventPropagationTime = owt,
                    LeadInFiberAttenuationCoefficient = SorMath.DbByKmToDbByOwt(0.2, RefractiveIndex),
                    EventLoss = i == 0 ? 0.3 : 0,
                    EventReflectance = i == 0 ? -45 : 0,
                    EventCode = i == 0 ? "1F9999" : "0E9999",
                    LossMeasurementTechnique = LossMeasurementTechnique.LeastSquaresApproximation
                }).ToArray(),
                EndToEndLoss = end.EndToEndLoss,
                EndToEndMarkerPositions = new[] { owts.First(), owts.Last() }
            };
        }
    }
}

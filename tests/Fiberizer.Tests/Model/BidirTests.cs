/*
 * Simulates a 10 km line from both ends with a noise-free OTDR model, turns each trace into a
 * loaded SOR, and hands the pair to BidirAnalysis to average their events. Measure connects the
 * OTDR to the components that Fibre and Splice build and converts the trace to SOR blocks. It
 * places key events at the simulated event locations plus the 10 km end, then re-measures each
 * event from markers placed around it. The test checks three things: the two one-way splice losses
 * disagree, the averaged splice sits at 5 km, and its loss is the 0.1 dB that was built in.
 */
using System.Collections.Generic;
using System.Linq;
using Brasazo.FiberizerModel.Utils;
using Brasazo.SorExaminer;
using Brasazo.SorExaminer.ChartViewModelFactory;
using Brasazo.SorExaminer.DomainModel;
using Brasazo.SorExaminer.DomainModel.Sor;
using Brasazo.SorExaminer.OtdrDataFormat;
using Brasazo.SorExaminer.OtdrDataFormat.Structures;
using FiberizerShared;
using TraceGen;
using TraceGen.Utils;
using Xunit;
using Owt = Brasazo.SorExaminer.DomainModel.Sor.Owt;

namespace Fiberizer.Tests.Model
{
    public class BidirTests
    {
        /// <summary>
        /// A 0.1 dB splice between 5 km of fibre of backscatter -81 dB and 5 km of -80 dB: from A the splice looks like a
        /// gain, from B like a greater loss; their average is the splice loss.
        /// </summary>
        [Fact]
        public void SpliceLossOfAnAToBAndBToAPairAveragesToTheSpliceLoss()
        {
            // The backscatter coefficients swap between the two directions. From A the step goes
            // from -81 to -80 dB, and from B from -80 to -81 dB. This difference is what skews
            // each one-way loss away from the true 0.1 dB.
            var ab = Measure(Fibre(-81), Splice(0.1), Fibre(-80));
            var ba = Measure(Fibre(-80), Splice(0.1), Fibre(-81));
            // Each redefined block copies its own trace's refraction index and its user offset
            // divided by 1000, so each direction keeps its own settings.
            var bidir = new BidirData
            {
                EventsMatchingThreshold = ab.GetEventsMatchingThresholdInKm(),
                First = ab,
                RedefinedFirst = new RedefinedSorData { RefractionIndex = ab.RefractionIndex, UserOffsetDistance = ab.UserOffsetDistance / 1000 },
                Second = ba,
                RedefinedSecond = new RedefinedSorData { RefractionIndex = ba.RefractionIndex, UserOffsetDistance = ba.UserOffsetDistance / 1000 }
            };

            var averaged = new BidirAnalysis(bidir).GetAveragedEvents();

            // The appended 10 km end is the last event, so with three events in all the splice
            // comes second.
            Assert.Equal(3, averaged.Count);
            var splice = averaged[1];
            // The splice's averaged time is converted to km through the first trace's provider. 5
            // km is the length of the first fibre.
            Assert.Equal(5.0, bidir.FirstProvider.GetTransform(Space.Owt, Space.Distance).TransformX(splice.EventPropagationTime).Value, 2);
            // From A the splice shows a negative loss (a gain), and from B a loss over 0.2 dB.
            // Their average is the 0.1 dB checked next.
            Assert.True(ab.KeyEvents[1].EventLoss < 0 && ba.KeyEvents[1].EventLoss > 0.2);
            Assert.Equal(0.1, splice.EventLoss.Value, 2);
        }

        private static IComponent Fibre(double backscatter)
        {
            // A length of 5000 gives each of the two fibres its 5 km share of the line. Only the
            // backscatter differs between the fibres.
            return new Fiber { Length = 5000, AttenuationCoefficient = 0.2e-3, BackscatterCoefficient = backscatter, RefractiveIndex = SimulatedSor.RefractiveIndex };
        }

        private static IComponent Splice(double loss)
        {
            var splice = new Coupler(2);
            // Both directions through the two-port coupler, 0 to 1 and 1 to 0, get the same ratio.
            // The splice therefore loses the same from either end.
            splice.TransferRatios[0, 1] = splice.TransferRatios[1, 0] = Physics.DecibelsToRatio(-loss);
            return splice;
        }

        /// <summary>The trace of the line from its OTDR, its events (and the end at 10 km) measured by EventCalculator from markers 100 m and 1 km around them.</summary>
        private static SorData Measure(params IComponent[] line)
        {
            // The zero noise generator keeps the trace free of random noise, so the two-decimal
            // checks are repeatable.
            var otdr = new Otdr { NoiseGenerator = new ZeroNoiseGenerator() };
            // The OTDR comes first, followed by the line's components in the order given, each
            // connected to the next.
            NetworkBuilder.ConnectSequentially(new List<IComponent> { otdr }.Concat(line).ToList());
            var configurator = new OtdrConfigurator { MeasurementDistanceRange = 20000, MeasurementDistanceResolution = 2, MeasurementPulseWidth = 100e-9, MeasurementAveragingTime = 15, MeasurementWavelength = 1550e-9, MeasurementRefractiveIndex = SimulatedSor.RefractiveIndex };
            configurator.ConfigureOtdr(otdr);
            var parameters = configurator.CreateMeasurementParameters();
            var blocks = TraceToSorConverter.Convert(otdr.Measure(parameters), otdr, parameters, SimulatedSor.RefractiveIndex, 15);
            // An empty supplier parameters block is set before the blocks are written.
            blocks.SupplierParameters = new SupplierParametersBlock();
            // EptGetter's event locations in km, plus 10.0 for the line's end, are each converted
            // to a whole one-way time at the simulated refractive index.
            var owts = new EptGetter { Otdr = otdr, MaxDistance = 20 }.Run().EventLocations.Concat(new[] { 10.0 }).Select(km => (int)new Len(km).ToOwt(SimulatedSor.RefractiveIndex).Value).ToArray();
            blocks.KeyEvents = new KeyEventsBlock
            {
                KeyEvents = owts.Select((owt, i) => new KeyEvent { EventPropagationTime = owt, EventCode = i == owts.Length - 1 ? "0E9999" : "0F9999" }).ToArray()
            };
            // Writing the blocks to bytes and loading them back gives a SorData whose key events
            // can be modified.
            var sor = SorPersist.Load(SimulatedSor.ToBytes(blocks));

            // The two marker offsets are 100 m (near) and 1 km (far), expressed as one-way times
            // at the loaded trace's index.
            Owt near = new Len(0.1).ToOwt(sor.RefractionIndex), far = new Len(1).ToOwt(sor.RefractionIndex);
            var view = sor.GetView(sor.GetTransform(Space.RawOwt, Space.Owt));
            for (int i = 0; i < sor.KeyEvents.Count; i++)
            {
                Owt e = sor.KeyEvents[i].EventPropagationTime;
                // Five markers sit symmetrically around the event: 1 km before, 100 m before, the
                // event itself, 100 m after and 1 km after.
                Owt[] markers = { e - far, e - near, e, e + near, e + far };
                // Each marker is clamped into the view's range, so events near the start or at the
                // 10 km end keep their markers on the trace. Modify then re-measures the event
                // from these markers.
                sor.KeyEvents[i] = sor.KeyEvents[i].Modify(sor, markers.Select(m => SorMath.Clamp((Owt)view.Min, (Owt)view.Max, m)).ToArray());
            }
            return sor;
        }
    }
}

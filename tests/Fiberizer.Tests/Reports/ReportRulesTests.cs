/*
 * Checks report rules. One-way splice traces are paged into batches of event columns and traces. A
 * three-connector link map span is totalled for length, latency, loss and ORL. Connectors are
 * checked against pass/fail limits inside the span and per wavelength. A link map is drawn as
 * fixed-size PNG pictures. Sor builds simulated SOR bytes with a given number of events. Connector
 * and Total build connector view models and run LinkMapSummaryCalculator over them.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Brasazo.OtdrDataFormat.OtdrDataFormat;
using Brasazo.SorExaminer.OtdrDataFormat;
using Brasazo.SorExaminer.OtdrDataFormat.Structures;
using FiberizerApi.Shared.Models.LinkMap;
using FiberizerReport;
using FiberizerReport.P2POneWaySplice;
using FiberizerReport.VScout;
using FiberizerReport.VScout.ViewModels;
using FiberizerShared.ReportGenerator;
using FiberizerWeb.DocumentManagement.Documents.VScout;
using FiberizerWeb.ViewModels.VScout;
using Xunit;

namespace Fiberizer.Tests.Reports
{
    public class ReportRulesTests
    {
        // The simulated trace with eventCount key events, 0.45 km apart, the last at the fibre's end (10 km).
        private static byte[] Sor(int eventCount)
        {
            var blocks = SimulatedSor.Blocks();
            // Events are numbered from 1 and placed at 0.002 + 0.45 × i km, except the last, which
            // sits at 10.002 km. Event i loses 0.01 × (i + 1) dB, so the second event lies at
            // 0.452 km with 0.02 dB.
            blocks.KeyEvents.KeyEvents = Enumerable.Range(0, eventCount).Select(i => new KeyEvent
            {
                Index = i + 1,
                EventPropagationTime = (int)SorMath.LenToOwt(i == eventCount - 1 ? 10.002 : 0.002 + 0.45 * i, SimulatedSor.RefractiveIndex),
                EventLoss = 0.01 * (i + 1),
                EventCode = i == eventCount - 1 ? "1E9999" : "0F9999",
                LossMeasurementTechnique = LossMeasurementTechnique.LeastSquaresApproximation
            }).ToArray();
            return SimulatedSor.ToBytes(blocks);
        }

        [Fact]
        public void OneWaySpliceTracesArePagedBy18EventColumns()
        {
            var generator = new ReportGenerator(null, ReportMedia.Excel, 0, null, null, null);
            // That makes twelve traces: eleven with 20 events each and a last one with 15.
            var sors = Enumerable.Repeat(Sor(20), 11).Concat(new[] { Sor(15) });
            var views = sors.Select((data, i) => generator.CreateSorDataReportView(new ReportInput { FileName = i + ".sor", Data = data }, null)).ToArray();

            // The traces are first evened out to the same event count, then split into pages of
            // columns and traces.
            var batches = new TraceBatchHelper(views).MakeSureEachTraceHasSameEventCount().DivideIntoBatches();

            // 20 event columns: 17 and an ellipsis column, then the last 3; 11 traces a page, so the 12th gets a page of its own.
            Assert.Equal(4, batches.Count);
            Assert.Equal(Enumerable.Range(1, 17), batches[0].Indices.Take(17).Select(c => c.Index));
            Assert.True(batches[0].Indices[17].ShowEllipsis);
            // Every trace on the first page has 18 event cells, the last of which is the ellipsis.
            Assert.True(batches[0].Traces.All(t => t.Events.Count == 18 && t.Events[17].ShowEllipsis));
            Assert.Equal(new[] { 18, 19, 20 }, batches[1].Indices.Select(c => c.Index));
            Assert.Equal(11, batches[1].Traces.Length);
            // File names come from the trace index, so "11.sor" is the twelfth trace, alone on its
            // page.
            Assert.Equal("11.sor", batches[3].Traces.Single().FileName);
            // The second event has a loss of 0.01 × 2 dB.
            Assert.Equal(0.02, batches[0].Traces[0].Events[1].Loss.Value, 6);
            // The shorter trace is padded with empty events.
            Assert.Null(batches[3].Traces[0].Events[2].Loss);
        }

        private static ReportVScoutConnectorViewModel Connector(int index, double km, double loss, double reflectance, ApiLinkMapReflectanceType type, double? sectionLoss, LinkMapSpan span)
        {
            var e = new ReportVScoutEventViewModel { Wavelength = 1550, Position = km, Loss = loss, Reflectance = reflectance, ReflectanceType = type, SectionLoss = sectionLoss, Merged = new ReportVScoutMergedEventViewModel[0] };
            // Init is called once the event list is set, and it returns the connector itself.
            return new ReportVScoutConnectorViewModel { Index = index, Span = span, Type = ConnectorType.Connector, Events = new ObservableCollection<ReportVScoutEventViewModel> { e } }.Init();
        }

        private static SpanTotalItem Total(double firstReflectance, ApiLinkMapReflectanceType firstType, bool includeBeginEvent = true)
        {
            // The span runs from node 0 to node 2, takes the end event in and compensates 0.1 dB
            // at the end. The begin event is included unless the caller says otherwise.
            var span = new LinkMapSpan { BeginIndex = 0, EndIndex = 2, IncludeBeginEvent = includeBeginEvent, IncludeEndEvent = true, EndCompensatedLoss = 0.1 };
            var elements = new List<IVScoutElement>
            {
                Connector(0, 0, 0.5, firstReflectance, firstType, null, span),
                Connector(1, 5, 0.3, 0, ApiLinkMapReflectanceType.None, 1.0, span),
                Connector(2, 10, 0.2, 0, ApiLinkMapReflectanceType.None, 1.0, span)
            };
            var traces = new[] { new ApiLinkMapSourceTrace { Wavelength = 1550, RefractiveIndex = 1.468, BackscatteringCoeff = -81 } };
            // One source trace at 1550 nm, so exactly one total comes back.
            return new LinkMapSummaryCalculator<ReportVScoutConnectorViewModel, ReportVScoutEventViewModel>(span, elements, traces).Calculate().Single();
        }

        [Fact]
        public void LinkMapSpanTotals()
        {
            var total = Total(-30, ApiLinkMapReflectanceType.Normal);

            Assert.Equal(1550, total.Wavelength);
            Assert.Equal(10, total.Length, 9);
            // 10 km at index 1.468 over the speed of light in km/s, times 1000, comes to about
            // 0.049.
            Assert.Equal(10 * 1.468 / 299792.458 * 1000, total.Latency, 9);
            // Events 0.5 + 0.3 + 0.2 dB, fibre sections 1 + 1 dB, 0.1 dB compensated at the end.
            Assert.Equal(3.1, total.Loss, 9);
            // A -30 dB reflection over the fibre's backscatter (about 35 dB for 10 km): a little under 30 dB.
            Assert.InRange(total.Orl, 28, 30);
            // With no reflection only the fibre's backscatter counts, giving an ORL between 33 and
            // 37 dB.
            Assert.InRange(Total(0, ApiLinkMapReflectanceType.None).Orl, 33, 37);
            // Without the begin event its 0.5 dB is left out, and not taken for the end's.
            Assert.Equal(2.6, Total(-30, ApiLinkMapReflectanceType.Normal, includeBeginEvent: false).Loss, 9);

            // A wavelength measured outside the span only: its totals are empty.
            var span = new LinkMapSpan { BeginIndex = 0, EndIndex = 1 };
            // This connector has index 2, past the span's end at index 1, and it is the only event
            // at 1310 nm.
            var outside = Connector(2, 10, 0.2, 0, ApiLinkMapReflectanceType.None, 1.0, span);
            outside.Events[0].Wavelength = 1310;
            var elements = new List<IVScoutElement> { Connector(0, 0, 0.5, -30, ApiLinkMapReflectanceType.Normal, null, span), Connector(1, 5, 0.3, 0, ApiLinkMapReflectanceType.None, 1.0, span), outside };
            // No source traces are passed here.
            var totals = new LinkMapSummaryCalculator<ReportVScoutConnectorViewModel, ReportVScoutEventViewModel>(span, elements, null).Calculate();
            // The 1310 nm total exists but has zero length.
            Assert.Equal(0, totals.Single(t => t.Wavelength == 1310).Length);
        }

        [Fact]
        public void ConnectorsAreCheckedInsideTheSpanOnly()
        {
            // The span runs from index 1 to index 3.
            var span = new LinkMapSpan { BeginIndex = 1, EndIndex = 3 };
            var data = new FiberizerShared.UserSettingsData { EnableOtdrPassFail = true, PassFailConnectorLossActive = true, PassFailReflectanceActive = true };
            // At 1550 nm the limits are 0.5 dB loss and -40 dB reflectance. At 1310 nm the
            // reflectance limit is -30 dB.
            data.PassFailOtdrThresholds[1550] = new FiberizerShared.PassFailOtdrThresholds { ConnectorLoss = 0.5, Reflectance = -40 };
            data.PassFailOtdrThresholds[1310] = new FiberizerShared.PassFailOtdrThresholds { ConnectorLoss = 0.5, Reflectance = -30 };
            var settings = new Brasazo.SorExaminer.EventsTable.OtdrThresholdChekerSettings(data);
            // Connector 2 lies inside the span, and its 0.8 dB loss and -30 dB reflectance are
            // over both 1550 nm limits.
            var inside = Connector(2, 5, 0.8, -30, ApiLinkMapReflectanceType.Normal, 1.0, span);
            // Connector 0 lies before the span's begin. It has the same values but passes as out
            // of span.
            var outside = Connector(0, 0, 0.8, -30, ApiLinkMapReflectanceType.Normal, null, span);

            inside.Validate(settings);
            outside.Validate(settings);

            Assert.False(inside.IsValid);
            Assert.False(inside.LossIsValid);
            Assert.True(outside.IsValid);
            Assert.True(outside.OutOfSpan);

            // Each wavelength against its own limit: -38 dB fails at 1550 nm, though the connector's worst, -35 dB at 1310 nm, passes.
            var twoWavelengths = Connector(2, 5, 0.1, -38, ApiLinkMapReflectanceType.Normal, 1.0, span);
            // A 1310 nm event is added, and Init is called again so that the connector takes it
            // in.
            twoWavelengths.Events.Add(new ReportVScoutEventViewModel { Wavelength = 1310, Position = 5, Loss = 0.1, Reflectance = -35, ReflectanceType = ApiLinkMapReflectanceType.Normal, Merged = new ReportVScoutMergedEventViewModel[0] });
            twoWavelengths.Init().Validate(settings);
            Assert.False(twoWavelengths.IsValid);
            // -38 dB is over the -40 dB limit at 1550 nm. The -35 dB at 1310 nm is under its -30
            // dB limit, so only the 1550 nm event fails.
            Assert.False(twoWavelengths.ReflectanceIsValid);
        }

        [Fact]
        public void ALinkMapIsDrawnAsPicturesOfTheTemplatesSizes()
        {
            // Builds a node with one 1550 nm event: 0.2 dB loss and a 5 km, 1 dB section.
            ApiLinkMapNode Node(string type, double km) => new ApiLinkMapNode
            {
                Type = type,
                Events = new List<ApiLinkMapEvent> { new ApiLinkMapEvent { Wavelength = 1550, Position = km, Loss = 0.2, SectionLength = 5, SectionLoss = 1, ReflectanceType = ApiLinkMapReflectanceType.None } }
            };
            var linkMap = new ApiLinkMap
            {
                Nodes = new List<ApiLinkMapNode> { Node("linkStart", 0), Node("Welding", 5), Node("linkEnd", 10) },
                SpanParameters = new ApiLinkMapSpanParameters { EndIndex = 0 },
                SourceTraces = new List<ApiLinkMapSourceTrace> { new ApiLinkMapSourceTrace { Wavelength = 1550, RefractiveIndex = 1.468, BackscatteringCoeff = -81 } }
            };

            // 3 connectors, 2 fibres and 1 total row of 20 px: 3 rows fit under the header, then 5 a picture.
            var images = new ImageComposer(new ParamsCompose(60, 100, 400, 20), Brasazo.SorExaminer.DomainModel.Sor.UnitOfDistance.Meters, null).ComposeImage(linkMap);

            // Both pictures are 60 px high: the first holds the header and three rows, the second
            // the remaining rows.
            Assert.Equal(new[] { 60, 60 }, images.Select(i => i.Height));
            // Each picture starts with the PNG signature bytes.
            Assert.All(images, i => Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, i.Image.Take(4)));
            // DistanceUnit is static, so the unit is read from ImageComposer itself.
            Assert.Equal(Brasazo.SorExaminer.DomainModel.Sor.UnitOfDistance.Meters, ImageComposer.DistanceUnit);
        }
    }
}

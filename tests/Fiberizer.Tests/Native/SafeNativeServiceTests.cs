/*
 * Runs the out-of-process native features against a simulated SOR whose optical return loss is set
 * to 37.5. The tests cover the total loss and ORL calculation, analysis and filtering, building a
 * link map of two directions and changing its span, and splitting SOR attachments out of a PDF.
 * Every test goes through the same client field, and Dispose releases it after each test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using FiberizerApi.Shared.Models.LinkMap;
using FiberizerShared;
using FiberizerShared.Abstract;
using Newtonsoft.Json;
using FiberizerWeb.Infrastructure;
using Xunit;

namespace Fiberizer.Tests.Native
{
    // Through the program's client: NativeFeaturesOutOfProc starts SafeNativeService.Host.exe and calls it over net.pipe.
    public class SafeNativeServiceTests : IDisposable
    {
        /// <summary>
        /// Built once for the whole class. It differs from the simulated blocks only in its ORL.
        /// </summary>
        private static readonly byte[] Sor = SimulatedSorWithOrl(37.5);
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test gets its own client,
        /// which Dispose releases.
        /// </summary>
        private readonly NativeFeaturesOutOfProc _native = new NativeFeaturesOutOfProc(new WpfApplicationLogger());

        public void Dispose() => _native.Dispose();

        [Fact]
        public void SorCalculate_returns_the_sors_end_to_end_loss_and_orl()
        {
            var result = _native.SorCalculate(Sor);

            // 2.3 dB is 0.3 dB more than the span's 2.0 dB end-to-end loss in SorDataTests. The
            // difference equals the first event's loss.
            Assert.Equal(2.3, result.TotalLoss, 3);
            Assert.Equal(37.5, result.Orl, 9);
        }

        [Fact]
        public void Analyze_and_filter_give_the_sor_back()
        {
            // Custom thresholds, with the span's begin set at position 0.5.
            var custom = new AnalyzeSettings(0.05, -60, 3) { SpanBegin = new AnalyseSetSpan { Position = 0.5 } };

            // The same bytes come back with the file's own settings, with custom settings, and
            // from the filter.
            Assert.Equal(Sor, _native.Analyze(Sor, AnalyzeSettings.FromSor));
            Assert.Equal(Sor, _native.Analyze(Sor, custom));
            Assert.Equal(Sor, _native.Filter(Sor));
        }

        [Fact]
        public void Link_map_of_both_directions_names_both_traces_and_takes_span_changes()
        {
            var ab = new SorTraceInfo { Name = "A→B", Direction = SorTraceInfo.TraceDirection.Forward, Data = Sor };
            // The reverse trace differs only in its ORL of 36.
            var ba = new SorTraceInfo
            {
                Name = "B→A", Direction = SorTraceInfo.TraceDirection.Backward,
                Data = SimulatedSorWithOrl(36)
            };

            var json = _native.BuildLinkMap(new List<SorTraceInfo> { ab, ba }, 0.2);
            var linkMap = JsonConvert.DeserializeObject<ApiLinkMap>(json);

            Assert.Equal(new[] { "A→B", "B→A" }, linkMap.SourceTraces.Select(t => t.Name));
            // The link map has two nodes, start and end, each holding a single event.
            Assert.Equal(new[] { "linkStart", "linkEnd" }, linkMap.Nodes.Select(n => n.Type));
            Assert.All(linkMap.Nodes, n => Assert.Single(n.Events));
            // The end node's event sits at the fibre's 10 km end.
            Assert.Equal(10.0, linkMap.Nodes[1].Events[0].Position, 2);
            // One wavelength's parameters from the traces.
            var parameters = Assert.Single(linkMap.Parameters);
            Assert.Equal((1550, SimulatedSor.RefractiveIndex, -81.0), (parameters.Wavelength, parameters.RefractiveIndex, parameters.BackscatteringCoeff));
            Assert.Equal(10.0, linkMap.SpanTotals.Single().Length, 2);

            var changed = JsonConvert.DeserializeObject<ApiLinkMap>(_native.ChangeLinkMapSpan(json,
                new ChangedLinkMapSpanParameters { BeginIncludesEventLoss = true, EndIndex = -2 }));

            Assert.True(changed.SpanParameters.BeginIncludesEventLoss);
            // The -2 comes back as 1, the index of the second and last node.
            Assert.Equal(1, changed.SpanParameters.EndIndex);
            // The span is the first node alone, its event loss included: 0 km, the 0.3 dB connector.
            Assert.Equal((0.0, 0.3), (changed.SpanTotals.Single().Length, Math.Round(changed.SpanTotals.Single().Loss, 3)));
            Assert.Equal(new[] { "A→B", "B→A" }, changed.SourceTraces.Select(t => t.Name));
        }

        [Fact]
        public void Pdf_gives_its_sor_attachment_and_itself_without_it()
        {
            // A PDF with the SOR bytes attached under the name trace.sor.
            var pdf = TestFiles.PdfWithAttachment("trace.sor", Sor);

            var output = _native.GetPdfEmbeddedSorsAndPdfWithoutAttachments(pdf);

            var sor = Assert.Single(output.EmbededSors);
            Assert.Equal("trace.sor", sor.Name);
            Assert.Equal(Sor, sor.Data);
            // ISO-8859-1 maps each byte to exactly one character, so the binary PDF can be
            // searched as text.
            var text = Encoding.GetEncoding("ISO-8859-1").GetString(output.PdfData);
            Assert.StartsWith("%PDF-1.4", text);
            // The file spec of the attachment is gone, while the page remains.
            Assert.DoesNotContain("/Filespec", text);
            Assert.Contains("/Type /Page ", text);
            // Running the stripped PDF through again finds no SOR.
            Assert.Empty(_native.GetPdfEmbeddedSorsAndPdfWithoutAttachments(output.PdfData).EmbededSors);
        }

        private static byte[] SimulatedSorWithOrl(double orl)
        {
            var blocks = SimulatedSor.Blocks();
            blocks.KeyEvents.OpticalReturnLoss = orl;
            return SimulatedSor.ToBytes(blocks);
        }
    }
}

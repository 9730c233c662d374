/*
 * Turns a link map into the text pictures of a VScout report. ComposeImage builds the span from
 * the map's span parameters and alternates connector and fibre elements from the nodes. It
 * validates every element and writes each as a text row marked by its validity, then appends the
 * per-wavelength totals. Finally it splits the rows into PNG pictures whose heights fit the
 * ParamsCompose budgets.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Brasazo.SorExaminer.DomainModel.Sor;
using Fiberizer.Common;
using FiberizerApi.Shared.Models.LinkMap;
using FiberizerReport.VScout.ViewModels;
using FiberizerWeb.DocumentManagement.Documents.VScout;
using FiberizerWeb.Infrastructure;
using FiberizerWeb.Shared.MarkupExt;
using FiberizerWeb.ViewModels.VScout;

namespace FiberizerReport.VScout
{
    // Sizes (pixels) of a VScout report's link-map pictures: the first fits under the sheet's header.
    public class ParamsCompose
    {
        public ParamsCompose(int imageMaxHeightAfterHeader, int imageMaxHeight, int imageWidth, int heightEmptyRow)
        {
            ImageMaxHeightAfterHeader = imageMaxHeightAfterHeader;
            ImageMaxHeight = imageMaxHeight;
            ImageWidth = imageWidth;
            HeightEmptyRow = heightEmptyRow;
        }

        public int ImageMaxHeightAfterHeader { get; }
        public int ImageMaxHeight { get; }
        public int ImageWidth { get; }
        /// <summary>
        /// The pixel height of one text row, and the unit from which rows per picture and picture
        /// heights are computed.
        /// </summary>
        public int HeightEmptyRow { get; }
    }

    /// <summary>
    /// One PNG picture of rows. Its Height is the row count times HeightEmptyRow.
    /// </summary>
    public class VScoutImage
    {
        public byte[] Image { get; set; }

        public int Height { get; set; }
    }

    // Lays a link map out as the report's element list (connectors and the fibres between them, checked against the
    // pass/fail settings), one row each, then the span totals per wavelength, and draws the rows as PNG pictures that
    // fit the template's sizes. Failing elements are red.
    public class ImageComposer
    {
        private readonly ParamsCompose _params;
        private readonly IVscoutValidationSettings _settings;

        public ImageComposer(ParamsCompose paramsCompose, UnitOfDistance distanceUnit, IVscoutValidationSettings settings)
        {
            _params = paramsCompose;
            _settings = settings;
            // This assigns a static property, so building another composer changes the unit that
            // all of them format distances with.
            DistanceUnit = distanceUnit;
        }

        // The unit the report's distances are shown in (also read by the report views' converters).
        public static UnitOfDistance DistanceUnit { get; private set; }

        public List<VScoutImage> ComposeImage(ApiLinkMap linkMap)
        {
            var span = CreateSpan(linkMap);
            var elements = CreateElements(linkMap.FixWeldingToSplice(), span);
            // Validate runs on every element before IsValid is read to choose each row's colour.
            elements.ForEach(e => e.Validate(_settings));

            var rows = elements.Select(e => new KeyValuePair<string, bool>(Describe(e), e.IsValid)).ToList();
            var totals = new LinkMapSummaryCalculator<ReportVScoutConnectorViewModel, ReportVScoutEventViewModel>(span, elements, linkMap.SourceTraces).Calculate();
            // Total rows are always marked valid, so they are drawn black.
            rows.AddRange(totals.Select(t => new KeyValuePair<string, bool>(
                $"{t.Wavelength} nm: {FormatDistance(t.Length)}, {t.Loss:F3} dB, ORL {t.Orl:F1} dB, {t.Latency:F4} ms", true)));

            var images = new List<VScoutImage>();
            // Each picture takes as many rows as fit its height budget divided by the row height.
            // Take HeightEmptyRow 30, ImageMaxHeightAfterHeader 60 and ImageMaxHeight 100: seven
            // rows become pictures of 2, 3 and 2 rows. No rows give no pictures.
            for (var first = 0; first < rows.Count;)
            {
                var maxHeight = images.Count == 0 ? _params.ImageMaxHeightAfterHeader : _params.ImageMaxHeight;
                // Max(1, …) keeps the loop moving when a budget is smaller than one row. Such a
                // picture holds one row and is taller than its budget.
                var count = System.Math.Max(1, System.Math.Min(rows.Count - first, maxHeight / _params.HeightEmptyRow));
                images.Add(Draw(rows.Skip(first).Take(count).ToList()));
                first += count;
            }
            return images;
        }

        private static LinkMapSpan CreateSpan(ApiLinkMap linkMap)
        {
            // Without span parameters, a default set is used that includes both end events'
            // losses.
            var parameters = linkMap.SpanParameters ?? new ApiLinkMapSpanParameters { BeginIncludesEventLoss = true, EndIncludesEventLoss = true };
            // EndIndex is counted from the last node. With 10 nodes and a parameter EndIndex of 1,
            // the span ends at node 8.
            return new LinkMapSpan
            {
                BeginIndex = parameters.BeginIndex,
                EndIndex = linkMap.Nodes.Count - 1 - parameters.EndIndex,
                IncludeBeginEvent = parameters.BeginIncludesEventLoss,
                IncludeEndEvent = parameters.EndIncludesEventLoss,
                BeginCompensatedLoss = parameters.BeginCompensatedLoss,
                EndCompensatedLoss = parameters.EndCompensatedLoss
            };
        }

        /// <summary>
        /// Walks the nodes in order and adds a fibre before every connector except the first,
        /// giving connector, fibre, connector, and so on. n nodes give 2n−1 elements.
        /// </summary>
        private static List<IVScoutElement> CreateElements(ApiLinkMap linkMap, LinkMapSpan span)
        {
            var elements = new List<IVScoutElement>();
            ReportVScoutConnectorViewModel previous = null;
            for (var i = 0; i < linkMap.Nodes.Count; i++)
            {
                var node = linkMap.Nodes[i];
                // A node without events still yields a connector, and its preceding fibre gets no
                // parameters.
                var events = node.Events ?? new List<ApiLinkMapEvent>();
                // A missing type becomes Unknown and a missing wavelength becomes 0. Init runs
                // only after all properties, events included, are set.
                var connector = new ReportVScoutConnectorViewModel
                {
                    Index = i,
                    Span = span,
                    Type = node.Type == null ? ConnectorType.Unknown : node.Type.ParseString(),
                    SplitterInRatio = node.SplitterInRatio,
                    SplitterOutRatio = node.SplitterOutRatio,
                    Events = new ObservableCollection<ReportVScoutEventViewModel>(events.Select(e => new ReportVScoutEventViewModel
                    {
                        Wavelength = e.Wavelength ?? 0,
                        PreciseWavelength = e.PreciseWavelength,
                        Position = e.Position,
                        Loss = e.Loss,
                        ReflectanceType = e.ReflectanceType,
                        Reflectance = e.Reflectance,
                        SectionLoss = e.SectionLoss,
                        Dwdm = e.Dwdm,
                        Merged = (e.Merged ?? new List<ApiLinkMapMergedEvent>()).Select(m => new ReportVScoutMergedEventViewModel
                        {
                            Wavelength = m.Wavelength ?? 0,
                            Position = m.Position,
                            Loss = m.Loss,
                            ReflectanceType = m.ReflectanceType,
                            Reflectance = m.Reflectance
                        }).ToArray()
                    }))
                }.Init();

                if (previous != null)
                {
                    // The fibre length is the difference between neighbouring connectors'
                    // distances: 1.2 km and 3.5 km give 2.3. Its per-wavelength parameters come
                    // from the later connector's events.
                    var fiber = new ReportVScoutFiberViewModel { Index = i - 1, Span = span, DistanceKm = connector.DistanceKm - previous.DistanceKm };
                    fiber.FiberParameters.AddRange(events.Select(e => new ReportVScoutFiberParameterViewModel
                    {
                        Wavelength = e.Wavelength ?? 0,
                        SectionLength = e.SectionLength,
                        SectionLoss = e.SectionLoss
                    }.Init()));
                    elements.Add(fiber);
                }

                elements.Add(connector);
                previous = connector;
            }
            return elements;
        }

        /// <summary>
        /// Fibre rows are indented and show length and attenuation per wavelength. Connector rows
        /// are numbered from 1 and show type, distance, loss and reflectance. Every element that is
        /// not a fibre must be a connector, or the cast throws.
        /// </summary>
        private static string Describe(IVScoutElement element)
        {
            var outOfSpan = element.OutOfSpan ? " (out of span)" : "";
            if (element is ReportVScoutFiberViewModel fiber)
                return "      " + FormatDistance(fiber.DistanceKm) + "  " +
                       string.Join("  ", fiber.FiberParameters.Select(p => $"{p.Wavelength} nm: {p.SectionAttenuation:F3} dB/km")) + outOfSpan;

            var connector = (ReportVScoutConnectorViewModel)element;
            return $"{connector.Index + 1}. {connector.Type.GetDisplayNameValue()}  {FormatDistance(connector.DistanceKm)}  " +
                   $"{connector.Loss:F3} dB  {connector.Reflectance:F1} dB" + outOfSpan;
        }

        /// <summary>
        /// Converts kilometres by the unit's factor in the default mode. It formats with "N" and
        /// the unit's accuracy, so digit grouping and the decimal mark follow the current culture.
        /// </summary>
        private static string FormatDistance(double km)
        {
            var mode = default(DistanceUnitSettings.DistanceUnitMode);
            var value = km * DistanceUnitSettings.GetFromKmCoeff(DistanceUnit, mode);
            return value.ToString("N" + DistanceUnitSettings.GetAccuracy(DistanceUnit, mode)) + " " + DistanceUnitSettings.GetText(DistanceUnit, mode);
        }

        /// <summary>
        /// The picture's height is the row count times the row height. Text is 60% of the row
        /// height in pixels and starts 4 pixels from the left, black for valid rows and red
        /// otherwise. The PNG bytes are copied out before the stream is disposed.
        /// </summary>
        private VScoutImage Draw(List<KeyValuePair<string, bool>> rows)
        {
            var height = rows.Count * _params.HeightEmptyRow;
            using (var bitmap = new Bitmap(_params.ImageWidth, height))
            using (var graphics = Graphics.FromImage(bitmap))
            using (var font = new Font(FontFamily.GenericSansSerif, _params.HeightEmptyRow * 0.6f, GraphicsUnit.Pixel))
            using (var stream = new MemoryStream())
            {
                graphics.Clear(Color.White);
                for (var i = 0; i < rows.Count; i++)
                    graphics.DrawString(rows[i].Key, font, rows[i].Value ? Brushes.Black : Brushes.Red, 4, i * _params.HeightEmptyRow);
                bitmap.Save(stream, ImageFormat.Png);
                return new VScoutImage { Image = stream.ToArray(), Height = height };
            }
        }
    }
}

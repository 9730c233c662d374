/*
 * Renders fiber trace reports as images at a fixed 600 by 450 size and returns the image bytes.
 * Each request loads SOR data from the input bytes, running it through the native filter first
 * when the input asks for it. Single, span and compare requests share GetImage, which lines the
 * traces up vertically, finds common bounds in event space and builds per-trace draw data with
 * markers, events and a legend. Bidirectional requests align two traces, with the second one
 * mirrored, and the geo-map request draws OpenStreetMap tiles around a GPS point. Which
 * constructor is used decides which settings fields are filled; the other fields keep their
 * default values.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Media.Imaging;
using AbstractUi.Traces;
using AbstractUi.Wpf.Traces.Wpf;
using BruTile;
using BruTile.Predefined;
using Brasazo.FiberizerModel.Utils;
using FiberizerReport.Properties;
using FiberizerShared.Abstract;
using FiberizerWeb.AbstractUi.Traces;
using FiberizerWeb.AbstractUi.Traces.Wpf;
using FiberizerWeb.AbstractUi.Utils;
using FiberizerWeb.Shared.MarkupExt;
using Brasazo.PortableGeometry;
using Brasazo.PortableGeometry.Extensions;
using Brasazo.PortableGeometry.Utils;
using Brasazo.SorExaminer;
using Brasazo.SorExaminer.ChartViewModelFactory;
using Brasazo.SorExaminer.DomainModel.Sor;
using Image = System.Drawing.Image;
using Size = Brasazo.PortableGeometry.Size;
using SysPoint = Brasazo.PortableGeometry.Point;
using SysSize = System.Windows.Size;
using WptPoint = System.Windows.Point;
using WptColor = System.Windows.Media.Color;

namespace FiberizerReport
{
    internal class ImageGetter : IImageGetter
    {
        /// <summary>
        /// Distance zoom for single-trace images; null shows the whole normalized area. GetImage
        /// ignores it when more than one trace is drawn.
        /// </summary>
        private readonly Rect? _distanceZoomArea;
        /// <summary>
        /// Semicolon-separated text whose first token is an integer marker mode and whose remaining
        /// tokens are mode-specific coefficients and legend pairs. Null or empty selects mode 1,
        /// which falls to the default branch in GetTraceDrawData.
        /// </summary>
        private readonly string _markersModeAndSettings;
        private readonly Rect? _bidirZoomArea;
        /// <summary>
        /// Vertical offsets for the two bidirectional traces, indexed 0 and 1; a null array gives
        /// both traces an offset of 0.
        /// </summary>
        private readonly double[] _bidirVerticalOffsets;
        private readonly UnitOfDistance _distanceUnit;

        private readonly TraceDrawer _traceDrawer;
        private readonly TraceMetaDataDrawer _traceMetaDataDrawer;

        internal const int ScreenImageWidth = 600;
        internal const int ScreenImageHeight = 450;
        /// <summary>
        /// Its rendered text width sets how much room StripNoise and ExpandBorder reserve beside
        /// the trace for labels.
        /// </summary>
        internal const string StringExpand = "99999";
        /// <summary>
        /// Step in dB added for each further trace in a compare image, so that overlaid traces are
        /// stacked apart.
        /// </summary>
        internal const double DefaultVerticalOffset = 3;

        private readonly INativeFeatures _native;

        /// <summary>
        /// Both public constructors chain here so the drawers and native features are always set
        /// up.
        /// </summary>
        private ImageGetter(INativeFeatures native)
        {
            _native = native;
            _traceDrawer = new TraceDrawer();
            _traceMetaDataDrawer = new TraceMetaDataDrawer();
        }

        public ImageGetter(INativeFeatures native, Rect? distanceZoomArea, string markersModeAndSettings, int distanceUnit) : this(native)
        {
            _distanceZoomArea = distanceZoomArea;
            _markersModeAndSettings = markersModeAndSettings;
            // The integer is cast straight to the enum; it sets the unit for grid scaling, axis
            // text and legend distances.
            _distanceUnit = (UnitOfDistance)distanceUnit;
        }

        public ImageGetter(INativeFeatures native, Rect? bidirZoomArea, double[] bidirVerticalOffsets) : this(native)
        {
            _bidirZoomArea = bidirZoomArea;
            _bidirVerticalOffsets = bidirVerticalOffsets;
        }

        public byte[] Get(ImageGetterInput input)
        {
            return GetImage(new List<ImageGetterInput> { input });
        }

        public byte[] GetSpan(ImageGetterInput input)
        {
            return GetImage(new List<ImageGetterInput> { input });
        }

        public byte[] GetBidir(ImageGetterInput ab, ImageGetterInput ba)
        {
            return GetImageBidir(ab, ba);
        }

        public byte[] GetCompare(List<ImageGetterInput> inputs)
        {
            return GetImage(inputs);
        }

        public byte[] GetGeoMap(ImageGetterInput input)
        {
            return GetGeoMapData(input);
        }

        /// <summary>
        /// Both traces are loaded, normalized into one shared space by CalculateAreas and then
        /// mapped to the screen. The grid and distance labels take their scale from the first
        /// trace.
        /// </summary>
        private byte[] GetImageBidir(ImageGetterInput firstInput, ImageGetterInput secondInput)
        {
            if (firstInput == null || secondInput == null)
            {
                throw new ArgumentException("ImageGetterInput");
            }

            var datas = new[] { firstInput, secondInput }
                .Select(input => SorPersist.Load(GetDataForReport(input))).ToArray();

            var matrices = CalculateAreas(datas)
                .Select(
                    a =>
                    {
                        // Index 0 and index 1 pick the two transformation stages that
                        // CalculateAreas composes for each trace: one for the trace points and one
                        // for the event space.
                        Matrix tracePointsToNorm = a[0].Transformation;
                        Matrix normToMatrix = tracePointsToNorm;
                        normToMatrix.Invert();

                        return new
                        {
                            TraceToNorm = tracePointsToNorm,
                            PointsToNorm = tracePointsToNorm.To4X4(),
                            NormToTraceXna = normToMatrix.To4X4(),
                            EvetsToNorm = a[1].Transformation
                        };
                    }).ToArray();

            Rect imageRect = new Rect(new Size(ScreenImageWidth, ScreenImageHeight));
            // With no bidirectional zoom, the unit square is used, which shows the whole
            // normalized area.
            Rect dist = _bidirZoomArea ?? new Rect(new SysPoint(), new SysPoint(1, 1));
            var displayMatrices = matrices.Select(m => m.TraceToNorm * (dist.ToRect(imageRect))).ToArray();

            var rawOwtPoints = new List<WptPoint>[2];

            for (int i = 0; i < 2; ++i)
            {
                rawOwtPoints[i] = PointUtils2.NormalizePoints(datas[i].DataPoints, dist, matrices[i].PointsToNorm,
                    matrices[i].TraceToNorm).ToList();
            }

            var displayPoints = new List<WptPoint>[2];

            for (int i = 0; i < 2; ++i)
            {
                displayPoints[i] = new List<WptPoint>();
                var alfas = new List<double>();
                // The per-trace offset is applied here; the alfas list is only there to satisfy
                // the ref parameter.
                PointUtils1.FilterAndFill(rawOwtPoints[i], displayPoints[i], displayMatrices[i],
                    _bidirVerticalOffsets?[i] ?? 0, ScreenImageWidth, ref alfas);
            }

            var metas = new List<ITraceDrawMetaData> { new TraceDrawMetadata(displayPoints[0], firstInput.TraceColor), new TraceDrawMetadata(displayPoints[1], secondInput.TraceColor) };

            // The chain goes from events to OWT and then through the first trace's events-to-norm
            // stage. Its inverse maps normalized X back to distance for the grid.
            Matrix normToDistance = (datas[0].GetTransform(Space.EvetsUnitRef, Space.OwtUnitRef) * matrices[0].EvetsToNorm).DoInvert();
            normToDistance.Scale(GetFromKmCoeff(), 1);

            SysSize traceSize = new SysSize(ScreenImageWidth, ScreenImageHeight);
            WriteableBitmap image = _traceDrawer.CreateBitmap(traceSize);
            _traceMetaDataDrawer.DrawGrid(normToDistance, traceSize, image, dist);
            image = _traceDrawer.DrawScene(image, traceSize, metas);
            _traceMetaDataDrawer.DrawMeta(traceSize, image, metas, dist, true, null, GetUnits());

            return image.ConvertWriteableBitmapToByteArray();
        }

        /// <summary>
        /// Uses only the first two entries. Both envelopes are given the vertical extent of their
        /// union, so the two traces share one dB scale.
        /// </summary>
        private static AreaComposer[] CalculateAreas(SorData[] sorDatas)
        {
            var envs = sorDatas.Select(sd => sd.GetEnvelope(Space.OwtUnitRef)).ToArray();

            var unionByLevel = Rect.Union(envs[0], envs[1]);
            envs = envs.Select(e => new Rect(e.X, unionByLevel.Y, e.Width, unionByLevel.Height)).ToArray();

            var areas = new AreaComposer[2];
            for (int i = 0; i < 2; ++i)
            {
                areas[i] = new AreaComposer(envs[i], sorDatas[i].GetTransform(Space.RawOwtUnitRef, Space.OwtUnitRef))
                    .DuplicateLast()
                    .SetLastTransformation(Matrix.Identity)
                    .Transform(sorDatas[i].GetTransform(Space.OwtUnitRef, Space.EvetsUnitRef))
                    .FlipVertical();
            }

            var fromEnd = sorDatas[0].Span.GetEndLen();
            // The second trace is mirrored about the end of the first span, so a B-to-A trace runs
            // in the same direction as the A-to-B trace.
            areas[1].FlipHorizontal(fromEnd);

            var unionSa = Rect.Union(areas[0].Bounds, areas[1].Bounds);

            foreach (var area in areas)
            {
                // Normalizing both against the union of their bounds puts them in one common
                // normalized space.
                area.FromRectToNorm(unionSa);
            }

            return areas;
        }

        /// <summary>
        /// Maps one trace into screen coordinates, and then converts its marker positions and key
        /// events into screen points. It also builds the legend text that the marker mode asks for.
        /// </summary>
        private ITraceDrawMetaData GetTraceDrawData(
            Matrix rawOwtToNorm,
            SorData sorData, Rect? zoomArea, Rect tracesBound, double verticalOffset, out Rect viewPort,
            WptColor traceColor, bool isBidir = false)
        {
            viewPort = zoomArea ?? new Rect(0, 0, 1, 1);
            var dummy = new List<double>();

            if (zoomArea != null)
            {
                // With a zoom area, the viewport is worked out from that area relative to the
                // overall trace bounds rather than being used as given.
                viewPort = OwtUtils.GetViewPortFromDistanceZoomArea(zoomArea, tracesBound);
            }

            Matrix rawOwtToScreen = rawOwtToNorm * viewPort.ToRect(new Rect(new SysPoint(), new SysPoint(ScreenImageWidth, ScreenImageHeight)));
            var owtPoints = PointUtils2.NormalizePoints(sorData.DataPoints, viewPort, rawOwtToNorm.To4X4(), rawOwtToNorm);
            var filtered = new List<WptPoint>();

            PointUtils1.FilterAndFill(owtPoints, filtered, rawOwtToScreen, verticalOffset, ScreenImageWidth, ref dummy);

            Matrix owtToRawOwt = sorData.GetTransform(Space.OwtUnitRef, Space.RawOwtUnitRef);

            string markerLegend = null;

            int markerMode = string.IsNullOrEmpty(_markersModeAndSettings) ? 1 : int.Parse(_markersModeAndSettings.Split(';').First(), CultureInfo.InvariantCulture);
            DataPoint[] markerPoints;

            // Mode 2 reads two marker X positions and six legend pairs. Mode 3 reads five
            // positions and four legend pairs. Any other mode puts markers at the span's begin and
            // end.
            switch (markerMode)
            {
                case 2:
                    var markerCoefficents = _markersModeAndSettings.Split(';').Skip(1).ToArray();

                    // The legend tokens start after the two marker positions and have the form
                    // key:value. If there are fewer than six of them, the indexing below throws.
                    var legendValues = markerCoefficents.Skip(2).Take(6).Select(kv =>
                    {
                        var i = kv.Split(':');
                        return new KeyValue<string, double>(i[0], double.Parse(i[1], CultureInfo.InvariantCulture));
                    }).ToArray();

                    var format = GetFormattingFunc();

                    var texts = new[]
                    {
                        format(legendValues[0].value),
                        format(legendValues[1].value),
                        format(legendValues[2].value),
                        $"{legendValues[3].value:F3} dB/km",
                        $"{legendValues[4].value:F3} dB",
                        $"{legendValues[5].value:F1} dB"
                    };

                    markerLegend = string.Join(
                        Environment.NewLine,
                        legendValues.Select(kv => kv.key).Zip(
                            texts,
                            (key, value) => key + ": " + value));

                    // Marker positions are normalized X values. For example, "2;0.25;0.75;..."
                    // gives 0.25 and 0.75; each is mapped back to raw OWT and looked up with a
                    // stair-step approximation.
                    var mm = markerCoefficents.Take(2).Select(m => double.Parse(m, CultureInfo.InvariantCulture))
                        .ToArray();

                    Matrix normToRawOwt = OwtUtils.GetOwtToNorm(sorData).DoInvert() * owtToRawOwt;

                    markerPoints = mm.Select(x =>
                        sorData.DataPoints[(Owt)normToRawOwt.TransformX(x), ApproximationMode.StairStep]).ToArray();

                    break;

                case 3:
                    var markerCoefficientsSp = _markersModeAndSettings.Split(';').Skip(1).ToArray();

                    // The legend pairs follow the five marker positions, and four of them are
                    // expected.
                    var legendValuesSp = markerCoefficientsSp.Skip(5).Take(4).Select(kv =>
                    {
                        var i = kv.Split(':');
                        return new KeyValue<string, double>(i[0], double.Parse(i[1], CultureInfo.InvariantCulture));
                    }).ToArray();

                    var formatSp = GetFormattingFunc();

                    var textsSp = new[]
                    {
                        formatSp(legendValuesSp[0].value),
                        $"{legendValuesSp[1].value:F3} dB/km",
                        $"{legendValuesSp[2].value:F3} dB",
                        $"{legendValuesSp[3].value:F1} dB"
                    };

                    markerLegend = string.Join(
                        Environment.NewLine,
                        legendValuesSp.Select(kv => kv.key).Zip(
                            textsSp,
                            (key, value) => key + ": " + value));

                    var mmSp = markerCoefficientsSp.Take(5).Select(x => double.Parse(x, CultureInfo.InvariantCulture))
                        .ToArray();

                    Matrix normToRawOwtSp = OwtUtils.GetOwtToNorm(sorData).DoInvert() * owtToRawOwt;

                    markerPoints =
                        mmSp.Select(x => sorData.DataPoints[(Owt)normToRawOwtSp.TransformX(x), ApproximationMode.StairStep])
                            .ToArray();
                    break;

                default:

                    // These span bounds are in OWT, so they are converted to raw OWT before the
                    // point lookup.
                    var points = new[] { sorData.Span.GetBeginOwt(), sorData.Span.GetEndOwt() };
                    markerPoints = points.Select(dist => sorData.DataPoints[(Owt)owtToRawOwt.TransformX(dist), ApproximationMode.StairStep]).ToArray();
                    break;
            }

            // The OWT time of each key event is converted to raw OWT, looked up on the trace and
            // then projected to the screen, so event marks sit on the drawn curve.
            var wptEvents = sorData.KeyEvents.Select(e => e.EventPropagationTime)
                .Select(x => sorData.DataPoints[SorMath.TransformX(owtToRawOwt, x), ApproximationMode.StairStep])
                .Select(p => new SysPoint(rawOwtToScreen.TransformX(p.X.Value), rawOwtToScreen.TransformY(p.Y.Value)))
                .ToArray();

            var wptMarkers = markerPoints.Select(span => new SysPoint(rawOwtToScreen.TransformX(span.X.Value), rawOwtToScreen.TransformY(span.Y.Value))).ToArray();

            return new TraceDrawMetadata(filtered, traceColor, wptMarkers, wptEvents, markerLegend);
        }

        private double GetFromKmCoeff()
        {
            return DistanceUnitSettings.GetFromKmCoeff(_distanceUnit, DistanceUnitSettings.DistanceUnitMode.PreciseDistance);
        }

        private string GetUnits()
        {
            return DistanceUnitSettings.GetText(_distanceUnit, DistanceUnitSettings.DistanceUnitMode.PreciseDistance);
        }

        /// <summary>
        /// The formatter scales a km value into the current unit, rounds it to the unit's accuracy
        /// and then adds a space and the unit text. For example, with accuracy 2 and coefficient 1,
        /// the value 1.2345 gives the pattern {0:F2} and the text "1.23 " followed by the unit
        /// text.
        /// </summary>
        private Func<double, string> GetFormattingFunc()
        {
            var coefficient = DistanceUnitSettings.GetFromKmCoeff(_distanceUnit, DistanceUnitSettings.DistanceUnitMode.PreciseDistance);
            var accuracy = DistanceUnitSettings.GetAccuracy(_distanceUnit, DistanceUnitSettings.DistanceUnitMode.PreciseDistance);
            var units = DistanceUnitSettings.GetText(_distanceUnit, DistanceUnitSettings.DistanceUnitMode.PreciseDistance);

            var pattern = $"{{0:F{accuracy}}}";

            return x => string.Format(pattern, Math.Round(x * coefficient, accuracy)) + " " + units;
        }

        /// <summary>
        /// Returns null when there is no GPS data or when any step of fetching or drawing the tiles
        /// throws. Otherwise it returns PNG bytes.
        /// </summary>
        private byte[] GetGeoMapData(ImageGetterInput input)
        {
            const double defaultGeoMapZoomValue = 500; // in meters

            if (input.Gps == null)
            {
                return null;
            }

            double lon = input.Gps.Longitude;
            double lat = input.Gps.Latitude;

            // Degrees are turned into km and then into meters, so the map center, the viewport and
            // the tile query all work in meters.
            double x = FiberizerWeb.AbstractUi.Utils.Utils.LongitudeDegToKm(lon) * 1000;
            double y = FiberizerWeb.AbstractUi.Utils.Utils.LatitudeDegToKm(lat) * 1000;

            SorData sor = SorPersist.Load(input.Data);
            var rawOwtToEvets = sor.GetTransform(Space.RawOwtUnitRef, Space.EvetsUnitRef);

            // The last key event's position is converted into event units and multiplied by 1000.
            // A trace with no key events makes Last() throw here.
            double distanceScale =
            rawOwtToEvets
                .TransformX(sor.KeyEvents.Last().EventPropagationTime.Value) * 1000;

            if (distanceScale < defaultGeoMapZoomValue)
            {
                distanceScale = defaultGeoMapZoomValue;
            }

            var tileSource = KnownTileSources.Create(KnownTileSource.OpenStreetMap);
            var image = new Bitmap(ScreenImageWidth, ScreenImageHeight);
            var marker = new Bitmap(Resources.Marker_40);

            // The view spans twice the distance scale across the image width. For example, a 500 m
            // scale gives 1000 / 600 ≈ 1.67 m per pixel.
            var worldWidth = (distanceScale * 2) / image.Width;
            var viewport = new GeoViewport(new PointF((float)x, (float)y), (float)worldWidth, image.Width, image.Height);

            try
            {
                // Adds TLS 1.2 to the process-wide protocol set before the tiles are downloaded
                // over the network.
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
                IEnumerable<TileInfo> tileInfos = tileSource.Schema.GetTileInfos(viewport.Extent, worldWidth);

                using (Graphics graphics = Graphics.FromImage(image))
                {
                    foreach (var tileInfo in tileInfos)
                    {
                        Rectangle destRect = viewport.WorldToScreen(tileInfo.Extent);
                        var tileImage = new Bitmap(new MemoryStream(tileSource.GetTile(tileInfo)));
                        graphics.DrawImage(tileImage, destRect);
                    }

                    var markerPosition = viewport.WorldToScreen(x, y);
                    // The marker image is shifted so that its bottom-center point, rather than its
                    // top-left corner, sits on the GPS position.
                    markerPosition = new PointF(markerPosition.X - marker.Width / 2, markerPosition.Y - marker.Height);
                    graphics.DrawImage(marker, markerPosition);
                }
            }
            catch (Exception)
            {
                return null;
            }

            using (var ms = new MemoryStream())
            {
                image.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Pairs a loaded trace with its vertical shift. SetVerticalOffsets does not set
        /// TraceColor; GetImage takes colors from the inputs by index instead.
        /// </summary>
        internal class SorDataAndVerticalOffset
        {
            public SorData TraceSor { get; set; }
            public double VerticalOffset { get; set; }
            public WptColor TraceColor { get; set; }
        }

        /// <summary>
        /// Throws on a null or empty list. Every trace is drawn against one set of bounds in event
        /// space, so distances and levels line up across a compare image.
        /// </summary>
        private byte[] GetImage(List<ImageGetterInput> inputs)
        {
            if (inputs == null || inputs.Count == 0)
            {
                throw new ArgumentException("inputs");
            }

            var traceDrawDataList = new List<ITraceDrawMetaData>();

            var sorTraces = inputs.Select(x => SorPersist.Load(GetDataForReport(x))).ToList();

            var distZoom = _distanceZoomArea;

            if (sorTraces.Count > 1)
            {
                distZoom = null;
            }

            var tracesWithOffsets = SetVerticalOffsets(sorTraces, DefaultVerticalOffset);

            // The trace whose last key event is farthest away decides the right edge when no zoom
            // is used.
            var pickLastEventSor =
                tracesWithOffsets
                .OrderByDescending(x => x.TraceSor.KeyEvents.Last().EventPropagationTime.Value)
                .FirstOrDefault();

            // The chosen trace is matched again in the loop below by GetHashCode rather than by
            // reference.
            var lastEventSorHashCode = pickLastEventSor.TraceSor?.GetHashCode();
            Rect evetsBoundsLastEvent = new Rect();

            if (distZoom == null)
            {
                // Without a zoom, the chosen trace's bounds end a label's width past its last
                // event, which leaves out the noisy tail after the fiber end.
                evetsBoundsLastEvent =
                    StripNoise(
                        pickLastEventSor.TraceSor,
                        pickLastEventSor.VerticalOffset,
                        Space.EvetsUnitRef);
            }

            Rect overallBoundsInEvets = new Rect();
            foreach (var traceSor in tracesWithOffsets)
            {
                var sorTraceInEventsSpace = traceSor.TraceSor.GetEnvelope(Space.EvetsUnitRef);
                // The envelope is moved down by the trace's vertical offset so that the bounds
                // cover the stacked position.
                sorTraceInEventsSpace = new Rect(sorTraceInEventsSpace.X, sorTraceInEventsSpace.Y - traceSor.VerticalOffset, sorTraceInEventsSpace.Width, sorTraceInEventsSpace.Height);

                var curSorHashCode = traceSor.TraceSor.GetHashCode();
                if (curSorHashCode == lastEventSorHashCode && distZoom == null)
                {
                    sorTraceInEventsSpace = evetsBoundsLastEvent;
                }

                overallBoundsInEvets.Union(sorTraceInEventsSpace);
            }

            if (distZoom == null)
            {
                // This widens the bounds to the left by a label's width, making room for the text
                // beside the start of the trace.
                overallBoundsInEvets.Union(ExpandBorder(pickLastEventSor.TraceSor, evetsBoundsLastEvent));
            }

            Rect viewPort = new Rect(0, 0, 1, 1);

            // The viewport comes out of each call; because every call gets the same zoom and
            // bounds, the value from the last one is passed to Draw.
            for (int i = 0; i < tracesWithOffsets.Count; i++)
            {
                var traceSorData = tracesWithOffsets[i];
                Matrix toNorm =
                    traceSorData.TraceSor.GetTransform(Space.RawOwtUnitRef, Space.OwtUnitRef)
                    * OwtUtils.GetOwtToNorm(traceSorData.TraceSor, overallBoundsInEvets);

                ITraceDrawMetaData traceDrawData =
                    GetTraceDrawData(toNorm, traceSorData.TraceSor, distZoom, overallBoundsInEvets, traceSorData.VerticalOffset, out viewPort, inputs[i].TraceColor);

                if (traceDrawData != null)
                {
                    traceDrawDataList.Add(traceDrawData);
                }
            }

            // The inverse of distance-to-norm gives the grid its normalized-to-distance mapping.
            return Draw(traceDrawDataList, OwtUtils.GetDistanceToNorm(overallBoundsInEvets).DoInvert(), viewPort, false);
        }

        /// <summary>
        /// Reflectance between two markers: both are clamped to [0, MaxOwt], the maximum between
        /// their indexes is found, and the peak height is taken relative to the level at the first
        /// marker. Pulse length at the peak and the target backscatter then go to SorCalculator.
        /// </summary>
        private static Db CalcReflectance(IKeyEventsProvider sor, Owt m1RawOwt, Owt m2RawOwt)
        {
            m1RawOwt = SorMath.Clamp((Owt)0d, sor.DataPoints.MaxOwt, m1RawOwt);
            m2RawOwt = SorMath.Clamp((Owt)0d, sor.DataPoints.MaxOwt, m2RawOwt);

            int firstIndex = sor.DataPoints.IndexOf(m1RawOwt);
            int secondIndex = sor.DataPoints.IndexOf(m2RawOwt);

            Db startLevel = sor.DataPoints[m1RawOwt, ApproximationMode.StairStep].Y;

            int fromIndex = Math.Min(firstIndex, secondIndex);
            int toIndex = Math.Max(firstIndex, secondIndex);
            MinMax minMax = sor.DataPoints.GetMinMax(fromIndex, toIndex);

            Matrix rawOwtToOwt = SpacesExt.GetTransform((ISpaceTrasnformationProvider)sor, Space.RawOwtUnitRef, Space.OwtUnitRef);
            ISorDataView view = SorView.GetView(sor as SorData, rawOwtToOwt);

            Db peakHeight = minMax.MaxY - startLevel;
            Ns pulseLength = view.GetPulseLenght(SorMath.TransformX(rawOwtToOwt, minMax.MaxX));
            Db backscatter = view.Target.BackscatterCoefficient;

            return SorCalculator.GetReflectance(peakHeight, pulseLength, backscatter);
        }

        /// <summary>
        /// Each offset is the trace's sync pin level minus the first trace's level, plus one step
        /// per index. For example, with levels −2 and −5 and a step of 3, the offsets are 0 and −5
        /// + 2 + 3 = 0. An empty list throws at First().
        /// </summary>
        internal static List<SorDataAndVerticalOffset> SetVerticalOffsets(List<SorData> sorTraces, double offsetDeltaDb)
        {
            double syncPinLevel = sorTraces.First().GetOwtSyncronizationPinLevel();

            var traceSorData = new List<SorDataAndVerticalOffset>(sorTraces.Count);
            int i = 0;
            foreach (var sorData in sorTraces)
            {
                double verticalOffset = sorData.GetOwtSyncronizationPinLevel() - syncPinLevel + offsetDeltaDb * i;
                traceSorData.Add(new SorDataAndVerticalOffset { TraceSor = sorData, VerticalOffset = verticalOffset });
                i++;
            }

            return traceSorData;
        }

        /// <summary>
        /// The left edge moves left by a label's width, converted from screen pixels into event
        /// units, while the width grows by the same amount, so the right edge stays where it was.
        /// </summary>
        internal static Rect ExpandBorder(SorData sor, Rect boundSor)
        {
            double end = sor.DataPoints.Last().X.Value;

            // The label width in pixels, taken as a fraction of the 600-pixel screen, scales the
            // trace length into the space reserved for the label.
            var textSize = TraceMetaDataDrawer.GetTextSize(StringExpand).Width;

            double expandView =
                sor.GetTransform(Space.OwtUnitRef, Space.EvetsUnitRef)
                    .TransformWidth(end * textSize / ScreenImageWidth);

            boundSor = new Rect(new SysPoint(boundSor.X - expandView, boundSor.Y), new Size(boundSor.Width + expandView, boundSor.Height));

            return boundSor;
        }

        internal static Rect StripNoise(SorData sor, double verticalOffset, Space space)
        {
            var end = sor.KeyEvents.Last().EventPropagationTime;
            var owtEnd = sor.DataPoints.Last().X;

            var textSize = TraceMetaDataDrawer.GetTextSize(StringExpand).Width;
            // The trace's last OWT is scaled by the label's share of the screen width, giving the
            // OWT span that a label takes up.
            var doubleOne = owtEnd * textSize / ScreenImageWidth;

            var sb = sor.GetEnvelope(Space.OwtUnitRef);
            // The width is the last event time plus that label span, and the level range is
            // shifted by the offset. The rectangle is converted only when another space is asked
            // for.
            var r = new Rect(sb.X, sb.Y - verticalOffset, end.Value + doubleOne.Value, sb.Height);

            if (space != Space.OwtUnitRef)
            {
                var matrix = sor.GetTransform(Space.OwtUnitRef, space);
                r.Transform(matrix);
            }

            return r;
        }

        /// <summary>
        /// The grid is always drawn; traces and metadata are drawn only when at least one draw
        /// entry exists. The distance mapping is scaled into the selected unit first.
        /// </summary>
        private byte[] Draw(List<ITraceDrawMetaData> traceDrawDataList, Matrix normToDistance, Rect viewPort, bool biDir)
        {
            normToDistance.Scale(GetFromKmCoeff(), 1);

            SysSize traceSize = new SysSize(ScreenImageWidth, ScreenImageHeight);
            WriteableBitmap image = _traceDrawer.CreateBitmap(traceSize);
            _traceMetaDataDrawer.DrawGrid(normToDistance, traceSize, image, viewPort);

            if (traceDrawDataList.Count > 0)
            {
                image = _traceDrawer.DrawScene(image, traceSize, traceDrawDataList);
                _traceMetaDataDrawer.DrawMeta(traceSize, image, traceDrawDataList, viewPort, biDir, _markersModeAndSettings, GetUnits());
            }

            return image.ConvertWriteableBitmapToByteArray();
        }

        /// <summary>
        /// Returns the input bytes unchanged unless filtering is enabled, in which case the native
        /// filter's output is used.
        /// </summary>
        private byte[] GetDataForReport(ImageGetterInput input)
        {
            if (!input.EnableFilter)
            {
                return input.Data;
            }

            return _native.Filter(input.Data);
        }
    }
}

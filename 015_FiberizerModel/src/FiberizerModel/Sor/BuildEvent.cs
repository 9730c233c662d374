/*
 * Builds and recalculates trace events from five markers in Owt space, accepted only in ascending
 * order: M1 and M2, then the event time, then M3 and M4. TryCreateEvent returns null on bad
 * markers while CreateEvent throws. Both hand the markers to CreateEventWithoutChecks, which
 * assigns them and runs Recalculate. Recalculate finds the peak M5 and fits least-squares lines
 * over M1–M2 and M3–M4. From those fits and the trace levels it derives splice loss, reflectance,
 * the clipped and reflective flags, and the fiber attenuation coefficient.
 */
using Brasazo.FiberizerModel;
using Brasazo.FiberizerModel.Utils;
using Brasazo.PortableGeometry;
using Brasazo.SharedCommons;
using Brasazo.SharedCommons.Lists;
using Brasazo.SharedCommons.Mvvm;

using System;
using System.Collections.Generic;
using System.Linq;

using AbstractUi.Sl.Ported;
using FiberizerShared;
using SorMath = Brasazo.FiberizerModel.Utils.SorMath;

namespace Brasazo.SorExaminer.DomainModel.Sor
{
    public static class EventCalculator
    {
        /// <summary>
        /// Only the first MarkersToBeVerified - 1 markers (M1, M2 and the event time) must lie
        /// inside the view; the rest need only start at or after view.Min.
        /// </summary>
        private const int MarkersToBeVerified = 4;
        /// <summary>
        /// A level above this at marker location index 4 marks the event as clipped, which skips
        /// the reflective test.
        /// </summary>
        private const double SaturationLevel = -0.2;

        /// <summary>
        /// Последние 3 элемента в коллекции markers - дистанции маркеров м3м4, это может позволить не заполнять митки M3 и M4 
        /// </summary>
        public static MyEvent TryCreateEvent(this SorData sor, IList<Owt> markers)
        {
            // Markers arrive in Owt space, so the view is built through the RawOwt-to-Owt
            // transform.
            var transform = sor.GetTransform(Space.RawOwt, Space.Owt);
            return TryCreateEvent(SorView.GetView(sor, transform), markers);
        }

        /// <summary>
        /// Последние 3 элемента в коллекции markers - дистанции маркеров м3м4, это может позволить не заполнять митки M3 и M4 
        /// </summary>
        public static MyEvent TryCreateEvent(this ISorDataView view, IList<Owt> markers)
        {
            // M1, M2 and the event time must fall within [view.Min, view.Max]; any marker outside
            // gives null rather than an exception.
            var someMarkersAreOutOfDataView = markers.Take(MarkersToBeVerified - 1).Any(
                m => m.Value.LessThan(view.Min) || m.Value.GreaterThan(view.Max));
            if (someMarkersAreOutOfDataView) return null;

            // The remaining markers are only checked against the view start; markers past the end
            // are accepted and capped below.
            var someM3M4AreOutOfDataViewStarter = markers.Skip(MarkersToBeVerified - 1).Any(
                    m => m.Value.LessThan(view.Min));
            if (someM3M4AreOutOfDataViewStarter) return null;

            // Markers after the third are capped at view.Max, so an M3 or M4 beyond the trace end
            // is moved onto the last point; e.g. with view.Max 50, an M4 of 60 becomes 50.
            var toBeOrdered = markers.Take(3).Concat(markers.Skip(3).Select(x => x.Min((Owt)view.Max))).ToArray();

            var isWrongOrder = !toBeOrdered.AreOrdered();

            if (isWrongOrder)
                return null;
            // A view whose range collapses to the single point 0 has no trace to measure.
            if (view.Max == view.Min && view.Max == 0)
                return null;
            var verifiedMarkers = toBeOrdered.OrderBy(m => m.Value).ToArray();

            // CreateEventWithoutChecks reads indexes 0 to 4, so at least five markers are needed.
            return CreateEventWithoutChecks(view, verifiedMarkers);
        }

        /// <summary>
        /// Последние 3 элемента в коллекции markers - дистанции маркеров м3м4, это может позволить не заполнять митки M3 и M4 
        /// </summary>
        public static MyEvent CreateEvent(this SorData sor, IList<Owt> markers)
        {
            var view = SorView.GetView(sor, sor.GetTransform(Space.RawOwt, Space.Owt));
            // Unlike TryCreateEvent, nothing is capped here: markers after the third pass through
            // unchanged once VerifyMarkers accepts them.
            VerifyMarkers(view, markers);
            return CreateEventWithoutChecks(view, markers);
        }

        private static void VerifyMarkers(ISorDataView view, IList<Owt> markers)
        {
            // This tolerance lets markers sitting on a view edge or on each other pass despite
            // rounding.
            const double absoluteError = 1E-8;
            // The counter is shared by both loops, so error messages number markers continuously
            // from M1 to the last one.
            var markerIndex = 0;
            foreach (var marker in markers.Take(MarkersToBeVerified - 1))
            {
                ++markerIndex;
                if (marker.Value.LessThan(view.Min, absoluteError) || marker.Value.GreaterThan(view.Max, absoluteError))
                {
                    throw new ArgumentOutOfRangeException("markers", string.Format("M{0} = {1} is out of range: [{2}, {3}]", markerIndex, marker, view.Min, view.Max));
                }
            }
            foreach (var marker in markers.Skip(MarkersToBeVerified - 1))
            {
                ++markerIndex;
                if (marker.Value.LessThan(view.Min, absoluteError))
                {
                    throw new ArgumentOutOfRangeException("markers", string.Format("M{0} = {1} is out of range: [{2}, ∞)", markerIndex, marker, view.Min));
                }
            }

            // The comparer treats values within 1E-8 as equal, so near-coincident markers are not
            // reported as out of order.
            if (!markers.AreOrdered((x, y) => x.Value.GreaterThan(y.Value, absoluteError) ? 1 : x.Value.AreClose(y.Value, absoluteError) ? 0 : -1))
            {
                throw new FiberizerLocException(FiberizerLocError.InconsistentMarkerLocations);
            }
        }

        private static MyEvent CreateEventWithoutChecks(this ISorDataView view, IList<Owt> markers)
        {
            // The event is keyed by the third marker, the event propagation time.
            var result = new MyEvent(markers[2]);
            CalculateAll(result, view, markers);
            return result;
        }

        /// <summary>
        /// Пересоздать существующее событие (старое событие игнорируется)
        /// Последние 3 элемента в markers - дистанции маркеров м3м4, это может позволить не заполнять митки M3 и M4 
        /// </summary>
        public static MyEvent Modify(this MyEvent e, SorData sor, Owt[] markers)
        {
            // All derived values come from the new markers; only the identifying and user-entered
            // state of the old event is copied over.
            var result = CreateEvent(sor, markers);
            result.Index = e.Index;
            result.MergedEventIndex = e.MergedEventIndex;
            result.SubMergedEventIndex = e.SubMergedEventIndex;
            result.IsEndOfFiber = e.IsEndOfFiber;
            result.IsAddedByUser = e.IsAddedByUser;
            result.IsRelocatedByUser = e.IsRelocatedByUser;
            result.IsValid = e.IsValid;
            result.Comment = e.Comment;
            result.CumulativeLoss = e.CumulativeLoss;
            result.LandmarkNumber = e.LandmarkNumber;
            result.LeadInSegmentLength = e.LeadInSegmentLength;
            result.LossMeasurementTechnique = e.LossMeasurementTechnique;
            result.HideLoss = e.HideLoss;
            // A recreated event is always marked relocated by the user and modified, whatever the
            // old flags were.
            result.IsRelocatedByUser = true;
            result.IsAdded = e.IsAdded;
            result.IsModified = true;
            return result;
        }

        public static bool IsM3M4AtTheEndOfFiber(this SorData sor, MyEvent e)
        {
            var transform = sor.GetTransform(Space.RawOwt, Space.Owt);
            var view = SorView.GetView(sor, transform);
            // Only a collapsed M3–M4 interval lying on the trace end counts; any other event
            // returns false.
            if (e.M3 == e.M4)
            {
                return e.M3.Value.AreClose(view.Max);
            }
            return false;
        }

        /// <summary>
        /// Рассчитывает потерю сварки конца волокна
        /// </summary>
        public static void SetEndOfFiberSpliceLoss(this SorData sor, List<MyEvent> lastEventMergedGroup)
        {
            var transform = sor.GetTransform(Space.RawOwt, Space.Owt);
            var view = SorView.GetView(sor, transform);
            foreach (var e in lastEventMergedGroup)
            {
                // Each event in the group gets M3 and M4 at the trace end, then only its fits and
                // splice loss are recomputed; reflectance and flags keep their previous values.
                e.M3 = (Owt)view.Max;
                e.M4 = (Owt)view.Max;

                PrecalculateLsa(e, view);

                e.EventLoss = GetSpliceLoss(e, view);
            }
        }

        private static void PrecalculateLsa(MyEvent e, ISorDataView sorData)
        {
            // GetSpliceLoss, GetReflectance, the reflective test and GetOpticalFiberLoss all read
            // these fits, so the fits must be refreshed before any of them runs.
            e.LsaM1M2 = sorData.Lsa(e.M1, e.M2);
            e.LsaM3M4 = sorData.Lsa(e.M3, e.M4);
        }

        public static void Recalculate(this MyEvent e, ISorDataView sorData)
        {
            // M5 is found first because GetReflectance evaluates the M1–M2 fit and the pulse
            // length at M5.
            e.M5 = GetReflectancePeak(sorData, e.MarkerLocations, e.EventPropagationTime);
            PrecalculateLsa(e, sorData);
            e.EventLoss = GetSpliceLoss(e, sorData);
            e.EventReflectance = GetReflectance(e, sorData, e.EventLoss);
            // The level at marker location index 4 feeds both the clipping check and the
            // reflective test.
            var reflectance = LevelAt(sorData, e, 4);
            e.IsReflective = false;
            e.IsClipped = reflectance > SaturationLevel;
            if (!e.IsClipped)
            {
                //
                // 3154:
                //
                // "Clear detection threshold for Fresnel reflections = 0.05 dB + DR dB + 2*m"
                //
                // where DR is dynamic range = Ppeak - Pnoise
                // and m is the slope between 2 levels where 1 level 1000 times greater than other. 
                // In our case difference is 3000 (30 dB), so m=10.
                // 
                // See also Overview! Reflective peaks paragraph.
                //
                double minReflection = GetMinReflection(sorData, reflectance, 0.05);

                Db reflectionLoss = e.LsaM1M2.F_Owt(e.EventPropagationTime, sorData);
                // The event counts as reflective when that level rises above the M1–M2 fit at the
                // event time by more than the noise-dependent threshold.
                e.IsReflective = reflectance - reflectionLoss > minReflection;
            }
            e.LossMeasurementTechnique = LossMeasurementTechnique.LeastSquares;
            e.LeadInFiberAttenuationCoefficient = GetOpticalFiberLoss(e);
        }

        private static double GetMinReflection(ISorDataView sorData, Db power, double plr = 0.05)
        {
            var noiseFloorLevel = sorData.GetNoiseFloorLevel();
            //
            // Для простоты нормируем уровень Power так, чтобы шум был равен 0. 
            // На уровне операций с линейной мощностью нет разницы (P = Powdb.PowW() * Noise):
            //      p = powdB.PowW() * noise;
            //      pn = (powdB - noise).PowW();
            //      pn = powdB.PowW() / noise;
            //      p = pn * noise.PowW() * noise
            //      p = pn * noise.PowW() * noise
            //      p = pn * noise
            var dB = (double)((power - noiseFloorLevel));
            var p = Brasazo.SharedCommons.SorMath.PowW(dB);
            // The threshold falls as the level rises above the noise floor: p grows and 2.2 / (p +
            // 0.5) shrinks, so for a strong peak the result tends towards plr + 0.02.
            return plr + 2 * (2.2 / (p + 0.5) + 0.01);
        }

        private static void CalculateAll(MyEvent e, ISorDataView sorData, IList<Owt> markers)
        {
            e.M1 = markers[0];
            e.M2 = markers[1];
            e.EventPropagationTime = markers[2];
            e.M3 = markers[3];
            e.M4 = markers[4];

            Recalculate(e, sorData);
        }

        /// <summary>
        /// The search covers the raw data points between the event time and marker location index
        /// 2. It returns the x of the point at MinMax's IndexMax, passed through the view's output
        /// transform.
        /// </summary>
        private static Owt GetReflectancePeak(ISorDataView data, FiveMarkersCollection ml, Owt ept)
        {
            Owt begin = ept;
            var end = ml[2];

            var beginIndex = data.IndexOf(begin);
            // When IsCloseToEnd holds, the search runs to the last point of the view instead of
            // stopping at the marker.
            var endIndex = IsCloseToEnd(ml, data) ? data.IndexOf((Owt) data.Max) : data.IndexOf(end);
            var transform = data.GetOutputTransform();
            // An empty or reversed range yields the interpolated point at marker location index 2
            // instead.
            if (endIndex <= beginIndex)
            {
                return SorMath.TransformX(transform, data.GetPoint(end, ApproximationMode.Linear).X);
            }
            
            MinMax minMax = data.Target.DataPoints.GetMinMax(beginIndex, endIndex);
            return SorMath.TransformX(transform, data.Target.DataPoints[minMax.IndexMax].X);
        }

        private static Db GetReflectance(MyEvent e, ISorDataView sorData, Db calculatedLoss)
        {
            Db lsaAtM5 = e.LsaM1M2.F_Owt(e.M5, sorData);

            // Reflectance calculation - page 38, part 9
            Db levelM4 = LevelAt(sorData, e, 4);

            // dB between the pulse when it first hits the reflector and the ‘other end’
            Db ldB = levelM4 - lsaAtM5;
            // A negative event loss is added to the level difference, lowering it; e.g. 3 dB with
            // a loss of -0.5 leaves 2.5.
            if (calculatedLoss < 0)
            {
                ldB += calculatedLoss;
            }
            // A non-positive difference falls back to DefaultLevelsDelta, the same floor
            // SorCalculator.GetReflectance applies.
            if (ldB <= 0)
            {
                ldB = SorCalculator.DefaultLevelsDelta;
            }
            Ns tauW = sorData.GetPulseLenght(e.M5);
            Db bcdB = sorData.Target.BackscatterCoefficient;
            return SorCalculator.GetReflectance(ldB, tauW, bcdB);
        }

        private static Db GetSpliceLoss(MyEvent e, ISorDataView sorData)
        {
            // An M3 at exactly 0 gives a splice loss of 0 without touching the fits.
            if (e.M3 == 0.0)
                return 0;
            bool closeToEnd = IsCloseToEnd(e.MarkerLocations, sorData);
            // Near the trace end, the M3–M4 fit is replaced by one built from 0 and the data's
            // minimum level.
            var m34 = closeToEnd ? new LsaCoeffsByOwt(0, sorData.Target.GetDataPointsMinLevel()) : e.LsaM3M4;
            // The loss is the M1–M2 fit minus the after-event fit, evaluated at the event
            // propagation time.
            return ((e.LsaM1M2 - m34).F_Owt(e.EventPropagationTime, sorData));
        }

        private static bool IsCloseToEnd(FiveMarkersCollection e, ISorDataView data)
        {
            // Both marker locations at indexes 2 and 3 must lie past view.Max - 10. With Max 100,
            // locations 95 and 98 count as close; 85 and 98 do not.
            bool marker3InLast10 = e[2] > data.Max - 10.0;
            bool marker4InLast10 = e[3] > data.Max - 10.0;
            return marker3InLast10 && marker4InLast10;
        }

        /// <summary>
        /// Коэффициент потерь на волокне
        /// </summary>
        private static DbByOwt GetOpticalFiberLoss(MyEvent e)
        {
            // A zero or reversed M1–M2 interval gives no usable slope, so the coefficient is 0.
            if (e.M2 - e.M1 <= 0) 
                return 0;
            // Negating the fit slope makes a falling trace give a positive loss coefficient.
            return -e.LsaM1M2.K;
        }

        private static Db LevelAt(this ISorDataView sorData, MyEvent e, int markerIndex)
        {
            // The level is linearly interpolated between data points at the chosen marker
            // location.
            return sorData.GetPoint(e.MarkerLocations[markerIndex], ApproximationMode.Linear).Y;
        }
    }
}

/*
 * Pairs the key events of two fiber traces measured from opposite ends and merges each pair into
 * one averaged event. Each Trace wraps one SorData and turns its event times into distances, and
 * positions are mirrored between traces around the end of the first trace. The constructor builds
 * both traces and gathers candidate pairs: real pairs within a threshold, plus virtual partners
 * built for events that may have none. It greedily keeps the closest pairs that share no event,
 * sorts them by first-trace position, then adjusts marker shoulders of real pairs that sit next to
 * virtual ones. GetAveragedEvents reads the resulting Matches, and the extension helpers search
 * position-sorted event lists by binary search.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Brasazo.FiberizerModel.Utils;
using Brasazo.PortableGeometry;
using Brasazo.PortableGeometry.Extensions;
using Brasazo.SharedCommons.Lists;
using Brasazo.SorExaminer.DomainModel;
using Brasazo.SorExaminer.DomainModel.Sor;

namespace Brasazo.SorExaminer.ChartViewModelFactory
{
    public class BidirAnalysis
    {
        /// <summary>
        /// Wraps one MyEvent together with the Trace it belongs to, so its position and markers can
        /// be expressed in that trace's distance space through the trace's OwtToDist.
        /// </summary>
        public class Event
        {
            public MyEvent Target { get; private set; }

            public Matrix OwtToDist => Trace.OwtToDist;

            public Len Position => (Len)OwtToDist.TransformX(Target.EventPropagationTime.Value);

            public Trace Trace { get; private set; }

            /// <summary>
            /// Captured once when the event is built. UpdateShoulders overwrites single entries of
            /// this same array, so it can drift from GetMarkers, which rebuilds the values from
            /// Target on every call.
            /// </summary>
            public Len[] FixedMarkers { get; private set; }

            public bool IsFixed { get; set; }

            public Event(Trace trace, MyEvent target)
            {
                Trace = trace;
                Target = target;
                FixedMarkers = GetMarkers();
            }

            /// <summary>
            /// Returns a new array on each call, so callers may read it without seeing or causing
            /// edits to FixedMarkers.
            /// </summary>
            public Len[] GetMarkers()
            {
                return Target
                    .GetMarkers()
                    .Select(x => (Len)OwtToDist.TransformX(x.Value))
                    .ToArray();
            }

            public Len[] GetMarkerLocations()
            {
                return Target
                    .MarkerLocations
                    .Select(x => new Len(OwtToDist.TransformX(x.Value)))
                    .ToArray();
            }

            /// <summary>
            /// Unfixed events are returned unchanged. Fixed ones are rebuilt through
            /// Trace.CreateEvent from the adjusted markers, giving a new Event whose IsFixed is
            /// false.
            /// </summary>
            public Event GetEventWithFixedShoulders()
            {   
                if (!IsFixed) return this;

                return Trace.CreateEvent(FixedMarkers);
            }
        }

        /// <summary>
        /// Holds one trace's events together with the transforms and distance bounds used to mirror
        /// and rebuild events on it.
        /// </summary>
        public class Trace : List<Event>
        {
            private readonly SorData _sorData;

            public Matrix OwtToDist { get; private set; }

            public Matrix DistToOwt { get; private set; }

            public Len MinDist { get; private set; }

            public Len MaxDist { get; private set; }

            public Trace(SorData sorData, ISpaceTrasnformationProvider trasnformationProvider)
            {
                _sorData = sorData;
                this.OwtToDist = trasnformationProvider.GetTransform(Space.Owt, Space.Distance);
                this.DistToOwt = trasnformationProvider.GetTransform(Space.Distance, Space.Owt);

                // The bounds come from a view built with the RawOwt-to-distance transform, whereas
                // event positions use the Owt-to-distance transform.
                var view = SorView.GetView(sorData, trasnformationProvider.GetTransform(Space.RawOwt, Space.Distance));
                MinDist = (Len)view.Min;
                MaxDist = (Len)view.Max;

                // Events keep KeyEvents order. GetEventsWithinThreshold and GetClosest
                // binary-search this list, so it must be ascending by Position.
                this.AddRange(sorData.KeyEvents.Select(k => new Event(this, k)));
            }

            /// <summary>
            /// Converts distance markers back to Owt and lets EventCalculator build an event from
            /// this trace's data. Used both for virtual partners and for rebuilding events with
            /// fixed shoulders.
            /// </summary>
            public Event CreateEvent(IEnumerable<Len> markers)
            {
                var evnt = EventCalculator.CreateEvent(_sorData, markers.Select(x => new Owt(DistToOwt.TransformX(x.Value))).ToArray());
                return new Event(this, evnt);
            }
        }

        public class Match
        {
            public bool FirstIsVirtual { get; private set; }

            public bool SecondIsVirtual { get; private set; }

            public Event Second { get; private set; }

            public Event First { get; private set; }

            /// <summary>
            /// Distance between the two positions. For example, 1200 and 1195 give 5. Any virtual
            /// pair scores double.MaxValue, so it sorts after every real pair.
            /// </summary>
            public double Metric
            {
                get
                {
                    if (FirstIsVirtual || SecondIsVirtual)
                        return double.MaxValue;

                    return (double)SorMath.Abs(First.Position - Second.Position);
                }
            }

            public static Match Create(Event first, Event second)
            {
                if (first == null) { throw new ArgumentNullException("first"); }
                if (second == null) { throw new ArgumentNullException("second"); }
                return new Match()
                {
                    First = first,
                    Second = second,
                };
            }

            public static Match CreateWithVirtualFirst(Event first, Event second)
            {
                if (first == null) { throw new ArgumentNullException("first"); }
                if (second == null) { throw new ArgumentNullException("second"); }
                return new Match()
                {
                    First = first,
                    Second = second,
                    FirstIsVirtual = true
                };
            }

            public static Match CreateWithVirtualSecond(Event first, Event second)
            {
                if (first == null) { throw new ArgumentNullException("first"); }
                if (second == null) { throw new ArgumentNullException("second"); }
                return new Match()
                {
                    First = first,
                    Second = second,
                    SecondIsVirtual = true
                };
            }

            /// <summary>
            /// Event has no Equals override here, so pairs compare by event identity and ignore the
            /// virtual flags. This lets the candidate HashSet drop a real pair that is found from
            /// both traces.
            /// </summary>
            protected bool Equals(Match other)
            {
                return Equals(Second, other.Second) && Equals(First, other.First);
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                if (ReferenceEquals(this, obj)) return true;
                if (obj.GetType() != GetType()) return false;
                return Equals((Match)obj);
            }

            /// <summary>
            /// Combines both event hashes with the usual odd multiplier. unchecked lets the
            /// multiplication wrap instead of throwing.
            /// </summary>
            public override int GetHashCode()
            {
                unchecked
                {
                    return (Second.GetHashCode() * 397) ^ First.GetHashCode();
                }
            }
        }

        private class CandidatesList : List<Match>
        {
            public CandidatesList(IEnumerable<Match> collection)
                : base(collection)
            {
            }

            /// <summary>
            /// Snapshots the matching entries with ToList first, because removing from the list
            /// while enumerating it would throw.
            /// </summary>
            public void RemoveAllRelatedWith(Event e)
            {
                foreach (var match in this.Where(m => m.First == e || m.Second == e).ToList())
                {
                    this.Remove(match);
                }
            }
        }

        private readonly BidirData _bidir;

        private readonly Len _reflectionPoint;

        private readonly Len _firstEnd;

        private readonly Len _secondEnd;

        private readonly Trace _first;

        private readonly Trace _second;

        public BidirAnalysis(BidirData bidir)
        {
            _bidir = bidir;
            // The first trace is required to have at least two key events before any analysis
            // starts.
            if (bidir.First.KeyEvents.Count < 2)
                throw new InvalidOperationException("There are less than 2 events on the first trace");

            _first = new Trace(bidir.First, bidir.FirstProvider);
            _second = new Trace(bidir.Second, bidir.SecondProvider);

            _firstEnd = (Len)bidir.FirstProvider.GetTransform(Space.Owt, Space.Distance).TransformX(_bidir.First.Span.GetEndOwt());
            _secondEnd = (Len)bidir.SecondProvider.GetTransform(Space.Owt, Space.Distance).TransformX(_bidir.Second.Span.GetEndOwt());

            // Mirror axis: a distance x on one trace corresponds to _reflectionPoint - x on the
            // other.
            _reflectionPoint = _firstEnd;

            // GetMatches is lazy, and OrderBy drains it completely before sorting by first-trace
            // position. UpdateShoulders depends on this ordering to find neighbours.
            Matches = new ReadOnlyCollection<Match>(
                GetMatches()
                    .OrderBy(x => x.First.Position)
                    .ToArray());

            UpdateShoulders();
        }

        /// <summary>
        /// For each real pair whose neighbour in Matches is virtual, mirrors one shoulder marker of
        /// one side onto the other side. It writes that value into FixedMarkers only if it falls
        /// strictly between that side's two corresponding markers. Marker arrays need at least five
        /// entries.
        /// </summary>
        private void UpdateShoulders()
        {
            for (int i = 0; i < Matches.Count; i++)
            {
                var match = Matches[i];
                if ((match.FirstIsVirtual) || (match.SecondIsVirtual)) continue;

                // These are fresh arrays, so the checks below compare against computed markers and
                // not against values already fixed earlier in the loop.
                var firstMarkers = match.First.GetMarkers();
                var secondMarkers = match.Second.GetMarkers();

                if (i > 0)
                {
                    var previousMatch = Matches[i - 1];
                    // Mirroring reverses direction, so the first event's leading marker 0 lines up
                    // with the second event's trailing marker 4.
                    if (previousMatch.SecondIsVirtual)
                    {
                        var overPos = ReflectFirstToSecond(firstMarkers[0]);
                        if (secondMarkers[4] > overPos && secondMarkers[3] < overPos)
                        {
                            match.Second.FixedMarkers[4] = overPos;
                            match.Second.IsFixed = true;
                        }
                    }

                    if (previousMatch.FirstIsVirtual)
                    {
                        var overPos = ReflectSecondToFirst(secondMarkers[4]);
                        if (firstMarkers[0] < overPos && firstMarkers[1] > overPos)
                        {
                            match.First.FixedMarkers[0] = overPos;
                            match.First.IsFixed = true;
                        }
                    }
                }

                // Same idea for the following neighbour: first's trailing marker 4 maps to
                // second's leading marker 0, and the reverse.
                if (i < Matches.Count - 1)
                {
                    var nextMatch = Matches[i + 1];
                    if (nextMatch.SecondIsVirtual)
                    {
                        var overPos = ReflectFirstToSecond(firstMarkers[4]);
                        if (secondMarkers[0] < overPos && secondMarkers[1] > overPos)
                        {
                            match.Second.FixedMarkers[0] = overPos;
                            match.Second.IsFixed = true;
                        }
                    }

                    if (nextMatch.FirstIsVirtual)
                    {
                        var overPos = ReflectSecondToFirst(secondMarkers[0]);
                        if (firstMarkers[4] > overPos && firstMarkers[3] < overPos)
                        {
                            match.First.FixedMarkers[4] = overPos;
                            match.First.IsFixed = true;
                        }
                    }
                }
            }
        }

        public ReadOnlyCollection<Match> Matches { get; private set; }

        private IEnumerable<Match> GetMatches()
        {
            var candidates = GetCandidates(_first, _second);

            // Greedy pairing: candidates are sorted by Metric, so the head is always the closest
            // remaining pair.
            while (candidates.Count > 0)
            {
                var match = candidates[0];

                // After a pair is yielded, every candidate sharing either event is dropped,
                // including the virtual partner of that event. A virtual pair therefore survives
                // only for an event left without any real match.
                yield return match;
                candidates.RemoveAllRelatedWith(match.First);
                candidates.RemoveAllRelatedWith(match.Second);
            }
        }

        private CandidatesList GetCandidates(IList<Event> first, IList<Event> second)
        {
            var candidates = new HashSet<Match>();

            Len threshold = _bidir.EventsMatchingThreshold;
            // First-trace events are skipped when their mirrored position lies outside the second
            // trace's range widened by the threshold. For example, R=1000, second end 1000,
            // MinDist 0 and threshold 5 keep positions from -5 to 1005.
            Len firstMaxDelta = _reflectionPoint - _secondEnd - threshold;
            Len firstMinDelta = _reflectionPoint - _second.MinDist + threshold;

            foreach (var firstEvent in first)
            {
                if ((firstEvent.Position < firstMaxDelta) || (firstEvent.Position > firstMinDelta)) { continue; }

                var reflected = this.ReflectFirstToSecond(firstEvent.Position);
                // Real candidates are second-trace events within the threshold of the mirrored
                // position.
                var nearest = second.GetEventsWithinThreshold(reflected, threshold);

                foreach (var secondEvent in nearest)
                {
                    candidates.Add(Match.Create(firstEvent, secondEvent));
                }

                // Each marker is mirrored and then the list is reversed, so the virtual event's
                // markers still ascend in the second trace's direction.
                var secondMarkers = firstEvent.GetMarkers().Select(this.ReflectFirstToSecond).Reverse().ToList();
                var virtualSecond = _second.CreateEvent(secondMarkers);

                // With IncludeOnlyMatchedEvents set, no virtual candidate is added and unmatched
                // events produce no Match.
                if (this._bidir.IncludeOnlyMatchedEvents) { continue; }

                candidates.Add(Match.CreateWithVirtualSecond(firstEvent, virtualSecond));
            }

            Len secondMaxDelta = _reflectionPoint - _firstEnd - threshold;
            Len secondMinDelta = _reflectionPoint - _first.MinDist + threshold;

            foreach (var secondEvent in second)
            {
                if ((secondEvent.Position < secondMaxDelta) || (secondEvent.Position > secondMinDelta)) { continue; }

                var reflected = this.ReflectSecondToFirst(secondEvent.Position);
                var nearest = first.GetEventsWithinThreshold(reflected, threshold);

                foreach (var nearestEvent in nearest)
                {
                    candidates.Add(Match.Create(nearestEvent, secondEvent));
                }

                var firstMarkers = secondEvent.GetMarkers().Select(this.ReflectSecondToFirst).Reverse();
                var virtualFirst = _first.CreateEvent(firstMarkers);

                if (this._bidir.IncludeOnlyMatchedEvents) { continue; }

                candidates.Add(Match.CreateWithVirtualFirst(virtualFirst, secondEvent));
            }

            // The HashSet removes duplicate real pairs. Sorting ascending by Metric feeds the
            // greedy selection in GetMatches.
            return new CandidatesList(candidates.OrderBy(c => c.Metric));
        }

        public EventsCollection GetAveragedEvents()
        {
            return new EventsCollection(Matches.Select(m => GetAveragedEvent(m.First, m.Second)));
        }

        public MyEvent GetAveragedEvent(Event a, Event b)
        {
            // Taken from a's trace before a is replaced, so results are expressed in the first
            // trace's Owt when a comes from the first trace, as in GetAveragedEvents.
            var distToOwt = a.OwtToDist.DoInvert();
            a = a.GetEventWithFixedShoulders();
            b = b.GetEventWithFixedShoulders();

            var aEvent = a.Target;
            var bEvent = b.Target;
            // Pairs each of a's marker locations with b's transposed locations and averages each
            // pair in a's distance frame.
            var locations = a.GetMarkerLocations()
                .Zip(b.GetMarkerLocations().Transpose(), AverageDistance)
                .ToList();

            var technique = LossMeasurementTechnique.LeastSquares;
            // When either side used two-point loss, the outer markers collapse onto the inner
            // ones: 0 takes 1's value and 3 takes 2's value.
            if (aEvent.LossMeasurementTechnique == LossMeasurementTechnique.TwoPoint ||
                bEvent.LossMeasurementTechnique == LossMeasurementTechnique.TwoPoint)
            {
                technique = LossMeasurementTechnique.TwoPoint;
                locations[0] = locations[1];
                locations[3] = locations[2];
            }

            // Numeric fields are plain means, flags are OR-ed, and a's comment is preferred
            // whenever it is not null.
            return new MyEvent((Owt)distToOwt.TransformX(AverageDistance(a.Position, b.Position).Value))
            {
                EventReflectance = (aEvent.EventReflectance + bEvent.EventReflectance) / 2,
                LeadInFiberAttenuationCoefficient = (aEvent.LeadInFiberAttenuationCoefficient + bEvent.LeadInFiberAttenuationCoefficient) / 2,
                EventLoss = (aEvent.EventLoss + bEvent.EventLoss) / 2,
                IsReflective = aEvent.IsReflective || bEvent.IsReflective,
                IsAddedByUser = aEvent.IsAddedByUser || bEvent.IsAddedByUser,
                IsRelocatedByUser = aEvent.IsRelocatedByUser || bEvent.IsRelocatedByUser,
                IsClipped = aEvent.IsClipped || bEvent.IsClipped,
                Comment = aEvent.Comment ?? bEvent.Comment,
                LossMeasurementTechnique = technique,
                MarkerLocations = locations.Select(x => new Owt(distToOwt.TransformX(x.Value))).ToFvm()
            };
        }

        private Len ReflectFirstToSecond(Len x)
        {
            // The mirrored value R - x is passed through SorMath.Clamp with the second trace's
            // MinDist and end as bounds, so out-of-range events still map into that trace.
            return SorMath.Clamp(_second.MinDist, _secondEnd, _reflectionPoint - x);
        }

        private Len ReflectSecondToFirst(Len x)
        {
            return SorMath.Clamp(_first.MinDist, _firstEnd, _reflectionPoint - x);
        }

        /// <summary>
        /// Mirrors the second position into the first frame and then averages. For example, R=1000,
        /// first 200 and second 790 give (200 + 210) / 2 = 205.
        /// </summary>
        private Len AverageDistance(Len first, Len second)
        {
            var reflectedSecond = _reflectionPoint - second;
            return (first + reflectedSecond) / 2;
        }
    }

    public static class BidirAnalysisExt
    {
        /// <summary>
        /// Gets the events presented in the list and within the given threshold range.
        /// </summary>
        public static IEnumerable<BidirAnalysis.Event> GetEventsWithinThreshold(this IList<BidirAnalysis.Event> list, Len position, Len threshold)
        {
            // Compares a searched distance with an event's Position. The list therefore has to be
            // ascending by Position.
            Func<Len, BidirAnalysis.Event, int> predicate = (len, evnt) => SorMath.Sign(len - evnt.Position);
            int firstIndexOrBitwiseComplement = list.BinarySearch(position - threshold, predicate);
            // A miss returns the complement of the insertion point. Stepping one further left and
            // flooring at 0 keeps a possible boundary candidate in range.
            int left = Math.Max(0, firstIndexOrBitwiseComplement >= 0 ? firstIndexOrBitwiseComplement : ~firstIndexOrBitwiseComplement - 1);

            int lastIndexOrBitwiseComplement = list.BinarySearch(position + threshold, predicate);
            // A miss uses the insertion point itself, capped at the last index. For an empty list
            // this is -1, so the loop does not run.
            int right = Math.Min(list.Count - 1, lastIndexOrBitwiseComplement >= 0 ? lastIndexOrBitwiseComplement : ~lastIndexOrBitwiseComplement);

            // The range can include extra neighbours, so each one is checked exactly. For example,
            // positions 100, 200 and 300 with position 205 and threshold 10 scan indexes 0 to 2
            // and yield only 200.
            for (int i = left; i <= right; i++)
            {
                if (SorMath.Abs(list[i].Position - position) <= threshold)
                {
                    yield return list[i];
                }
            }
        }

        /// <summary>
        /// Gets the closest event from given list to a given position. Returns null if none of the events
        /// in the list is within the given threshold.
        /// </summary>
        public static BidirAnalysis.Event GetClosest(this IList<BidirAnalysis.Event> list, Len position, Len threshold)
        {
            // Needs at least one event, because the inner lookup indexes the list directly.
            var result = list.GetClosest(position);
            if (!(SorMath.Abs(result.Position - position) <= threshold))
            {
                return null;
            }
            return result;
        }

        /// <summary>
        /// Gets the closest event from given list to a given position. List must contain at least one event.
        /// </summary>
        public static BidirAnalysis.Event GetClosest(this IList<BidirAnalysis.Event> list, Len position)
        {
            int index = list.BinarySearch(position, (len, evnt) => SorMath.Sign(len - evnt.Position));
            if (index >= 0)
            {
                return list[index];
            }

            // Turns the complement back into an insertion point. Points before the first or after
            // the last event return the nearest end.
            index = ~index;

            if (index == 0)
            {
                return list[0];
            }

            if (index == list.Count)
            {
                return list[index - 1];
            }

            var delta2 = SorMath.Abs(position - list[index].Position);
            var delta1 = SorMath.Abs(position - list[index - 1].Position);

            // Ties go to the lower neighbour. For example, with 100 and 200, position 150 returns
            // the event at 100.
            if (delta2 < delta1)
            {
                return list[index];
            }

            return list[index - 1];
        }
    }
}

/*
 * Copies the key events and span of a source trace onto another trace by turning each event's
 * markers from source Owt values into distances and then into the destination's own Owt values.
 * Apply resets per-call state, then runs an event pass and a span pass. The event pass is
 * straight, mirrored about the source span end, or one of two splitter modes that keep the
 * destination's own events on one side of a splitter. It fills a private list and records which
 * new events stand for the source span ends or splitter. The span pass turns those into indices
 * only after dest.KeyEvents has been replaced by that list.
 */
using System;
using System.Linq;
using FiberizerShared;
using Brasazo.FiberizerModel;
using Brasazo.FiberizerModel.Extensions;
using Brasazo.PortableGeometry;
using Brasazo.PortableGeometry.Extensions;
using Brasazo.SorExaminer.DomainModel.Sor;

namespace FiberizerWeb.Site.Tools
{
    public class EventsTemplate
    {
        /// <summary>
        /// The constructor guarantees at least one key event and a valid span, which
        /// GetLastEventDistance and the span lookups rely on.
        /// </summary>
        private readonly SorData _source;
        private readonly OtherEndInfo _otherEndInfo;
        private readonly PonInfo _ponInfo;
        /// <summary>
        /// Built anew by each Apply call and assigned to dest.KeyEvents only at the end of an event
        /// pass, so until then dest still exposes its original events.
        /// </summary>
        private EventsCollection _destEvents;
        /// <summary>
        /// Dest events standing for the source span begin, span end and splitter; ApplySpans looks
        /// them up in _destEvents and uses default indices when one is null or absent.
        /// </summary>
        private MyEvent _spanBeginEvent, _spanEndEvent, _splitter;
        /// <summary>
        /// Cached because every event pass converts every marker of every source event.
        /// </summary>
        private readonly Matrix _sourceOwtToDistance;

        public EventsTemplate(SorData source, OtherEndInfo otherEndInfo = null, PonInfo ponInfo = null)
        {
            if (source == null || source.KeyEvents == null || source.KeyEvents.Count == 0)
            {
                throw new ArgumentException("event template source");
            }
            // The splitter must lie inside the span, but this is checked only when PON info is
            // given.
            if (ponInfo != null && !source.Span.HasEvent(ponInfo.SplitterIndex))
            {
                throw new ArgumentException("splitter index need to be inside span");
            }
            if (!source.Span.IsValid)
            {
                throw new ArgumentException("span isn't valid");
            }

            this._source = source;
            _sourceOwtToDistance = _source.GetTransform(Space.Owt, Space.Distance);
            this._otherEndInfo = otherEndInfo;
            this._ponInfo = ponInfo;
        }

        public void Apply(SorData dest, bool invert = false)
        {
            // Clearing per-call state lets one template be applied to several traces; otherwise
            // span events from an earlier dest would be searched for in the new list.
            ResetDestEvents();
            if (_ponInfo != null)
            {
                if (_ponInfo.ToOnt)
                {
                    ApplyPonToOnt(dest, _ponInfo.SplitterIndex);
                    ApplySpanPonToOnt(dest);
                }
                else
                {
                    ApplyPonFromOnt(dest, _ponInfo.SplitterIndex);
                    ApplySpanPonFromOnt(dest);
                }
            }
            else
            {
                if (invert)
                {
                    ApplyInvert(dest);
                    ApplySpanInvert(dest);
                }
                else
                {
                    ApplyStrait(dest);
                    ApplySpanStrait(dest);
                }
            }
        }

        /// <summary>
        /// Distances are used unshifted in dest; events that dest cannot create are dropped and the
        /// rest keep source order.
        /// </summary>
        private void ApplyStrait(SorData dest)
        {
            for (var i = 0; i < _source.KeyEvents.Count; i++)
            {
                var sourceEvent = _source.KeyEvents[i];
                var distances = sourceEvent.GetMarkers().Select(x => _sourceOwtToDistance.TransformX(x.Value)).ToArray();
                TryAddEvent(dest, sourceEvent, distances, i);
            }
            dest.KeyEvents = _destEvents;
        }

        private MyEvent TryAddEvent(SorData dest, MyEvent sourceEvent, double[] distances, int keyEventIndex)
        {
            // End-of-fiber events get a second try with the right shoulder clamped to the dest
            // trace's extent.
            var newEvent = sourceEvent.IsEndOfFiber ? TryAddEndOfFiber(distances, dest) : TryAddDestEvent(distances, dest, sourceEvent);
            // A failed add leaves the span event null, so ApplySpans falls back to the default
            // index.
            if (keyEventIndex == _source.Span.BeginIndex && newEvent != null)
            {
                _spanBeginEvent = newEvent;
            }
            if (keyEventIndex == _source.Span.EndIndex && newEvent != null)
            {
                _spanEndEvent = newEvent;
            }
            return newEvent;
        }

        private void ApplyPonToOnt(SorData dest, int splitterIndex)
        {
            var splitter = _source.KeyEvents[splitterIndex];
            var splitterDistance = GetDistanceFromOwt(_source, splitter.EventPropagationTime.Value);
            // Source events up to the splitter keep their distances, while dest keeps only its own
            // events lying more than the M3 delta past the splitter, leaving that gap between the
            // two sets.
            ApplyEventsToTheLeftOfDivider(dest, splitterDistance, splitterIndex);
            CopyEventsToTheRightOfDivider(dest, splitterDistance + dest.GetM3Delta());
            dest.KeyEvents = _destEvents;
        }

        private void ApplyPonFromOnt(SorData dest, int splitterIndex)
        {
            var splitter = _source.KeyEvents[splitterIndex];
            var splitterDistance = GetDistanceFromOwt(_source, splitter.EventPropagationTime.Value);
            // Aligns the splitter by its distance from the last event, e.g. source last 12 km,
            // splitter 10 km gives 2 km; dest last 20 km puts the dest splitter at 18 km.
            var endOfFiberDistance = GetLastEventDistance(_source) - splitterDistance;
            var destSplitterDistance = GetLastEventDistance(dest) - endOfFiberDistance;
            // Dest events before 18 km minus the M3 delta are kept, and source events beyond the
            // splitter are placed after it.
            CopyEventsToTheLeftOfDivider(dest, destSplitterDistance - dest.GetM3Delta());
            ApplyEventsToTheRigthOfDividerFromTheEnd(dest, destSplitterDistance);
            dest.KeyEvents = _destEvents;
        }

        private void ApplyEventsToTheLeftOfDivider(SorData dest, double dividerDistance, double dividerSourceKeyEventIndex)
        {
            for (var i = 0; i < _source.KeyEvents.Count; i++)
            {
                var sourceEvent = _source.KeyEvents[i];
                var distances = sourceEvent.GetMarkers().Select(x => _sourceOwtToDistance.TransformX(x.Value)).ToArray();

                // The loop stops at the first event whose middle marker is past the divider, so
                // every later source event is skipped.
                if (distances[2] > dividerDistance)
                {
                    break;
                }
                var addedNewEvent = TryAddEvent(dest, sourceEvent, distances, i);
                // The index arrives as a double, but the equality still matches the integer loop
                // index exactly.
                if (i == dividerSourceKeyEventIndex && addedNewEvent != null)
                {
                    _splitter = addedNewEvent;
                }
            }
        }

        private void ApplyEventsToTheRigthOfDividerFromTheEnd(SorData dest, double dividerDistance)
        {
            for (var i = 0; i < _source.KeyEvents.Count; i++)
            {
                var sourceEvent = _source.KeyEvents[i];
                var sourceDistances = sourceEvent.GetMarkers().Select(x => _sourceOwtToDistance.TransformX(x.Value)).ToArray();
                var reversedDistance = sourceDistances.Select(x => GetLastEventDistance(_source) - x).ToArray();
                // Net effect is source distance plus (dest last − source last); with the numbers
                // above, a source event at 11 km lands at 19 km.
                var distances = reversedDistance.Select(x => GetLastEventDistance(dest) - x).ToArray();
                // Unlike the left pass this skips rather than stops, so every source event is
                // tested.
                if (distances[2] < dividerDistance)
                {
                    continue;
                }
                
                TryAddEvent(dest, sourceEvent, distances, i);
            }
        }

        private void CopyEventsToTheLeftOfDivider(SorData dest, double dividerDistance)
        {
            foreach (var destEvent in dest.KeyEvents)
            {
                // Reads dest.KeyEvents before it is replaced, so these are the original dest
                // events.
                if (GetDistanceFromOwt(dest, destEvent.EventPropagationTime.Value) < dividerDistance)
                {
                    _destEvents.Add(destEvent);
                }
            }
        }

        private void CopyEventsToTheRightOfDivider(SorData dest, double dividerDistance)
        {
            for (var i = 0; i < dest.KeyEvents.Count; i++)
            {
                var destEvent = dest.KeyEvents[i];
                if (GetDistanceFromOwt(dest, destEvent.EventPropagationTime.Value) > dividerDistance)
                {
                    _destEvents.Add(destEvent);
                    // The dest span end index refers to the original list, so the event itself is
                    // kept for ApplySpans; this overrides any span end taken from source events
                    // earlier.
                    if (i == dest.Span.EndIndex)
                    {
                        _spanEndEvent = destEvent;
                    }
                }
            }
        }

        private void ApplyInvert(SorData dest)
        {
            // With no other-end info the mirrored events are not shifted.
            var spandBeginOffset = _otherEndInfo != null ? _otherEndInfo.SpanBeginOffsetDistance : 0d;
            var reflectionPoint = _source.Span.GetEndLen();
            InvertEventResult previousResult = null;
            var destOwtToDistance = dest.GetTransform(Space.Owt, Space.Distance);
            var destM3Delta = dest.GetM3Delta();
            var mergedEvents = _source.KeyEvents.ToMergedEvents();
            // Groups are walked last to first, so for groups in ascending distance the reflections
            // are produced in ascending order, which the gap check in InvertEvent needs for
            // previousResult.
            for (var i = mergedEvents.Count - 1; i >= 0; i--)
            {
                var splittedEvent = mergedEvents[i];
                var merged = splittedEvent.Count > 1;
                var sourceMainEvent = splittedEvent[0];
                // Groups whose first event lies outside the source span are dropped entirely.
                if (sourceMainEvent.Index >= _source.Span.BeginIndex && sourceMainEvent.Index <= _source.Span.EndIndex)
                {
                    // A failed add returns null, so the next event's gap check measures from 0.
                    previousResult = InvertEvent(dest, sourceMainEvent,
                        reflectionPoint, destM3Delta, spandBeginOffset,
                        previousResult);
                    if (merged && previousResult != null)
                    {
                        for (var j = 1; j < splittedEvent.Count; j++)
                        {
                            // Merged companions are added only when their main event was added,
                            // since they reuse its markers.
                            InvertMergedEvent(dest, splittedEvent[j], previousResult, reflectionPoint, spandBeginOffset);
                        }
                    }
                }
            }
            // Other-end fiber begin and end are added only after all mirrored events exist, so
            // matching can see them.
            SetBeginAndEndOfFiberIfNeeded(dest, destOwtToDistance, destM3Delta);
            dest.KeyEvents = _destEvents;
        }

        private void InvertMergedEvent(SorData dest, MyEvent sourceMergedEvent, InvertEventResult mainEventResult, double reflectionPoint, double spandBeginOffset)
        {
            // Writes into the main event's array, so previousResult's middle marker becomes that
            // of the last merged event; the main event already created is unaffected because
            // TryAddDestEvent copied the values.
            mainEventResult.Distances[2] = reflectionPoint - _sourceOwtToDistance.TransformX(sourceMergedEvent.GetMarkers()[2].Value) + spandBeginOffset;
            TryAddDestEvent(mainEventResult.Distances, dest, sourceMergedEvent);
        }

        private InvertEventResult InvertEvent(SorData dest, MyEvent sourceEvent,
            double reflectionPoint, double destM3Delta, double spandBeginOffset,
            InvertEventResult previousResult)
        {
            var distances = sourceEvent.GetMarkers().Select(x => _sourceOwtToDistance.TransformX(x.Value)).ToArray();
            // Reversing swaps left and right shoulders, e.g. reflection 10, offset 0.5, markers
            // 2.0,2.1,2.2,2.4,2.6 become 7.9,8.1,8.3,8.4,8.5.
            distances = Enumerable.Reverse(distances).ToArray();
            distances[0] = reflectionPoint - distances[0] + spandBeginOffset;
            distances[1] = reflectionPoint - distances[1] + spandBeginOffset;
            distances[2] = reflectionPoint - distances[2] + spandBeginOffset;
            distances[3] = reflectionPoint - distances[3] + spandBeginOffset;
            distances[4] = reflectionPoint - distances[4] + spandBeginOffset;

            var sourceEventIndex = _source.KeyEvents.IndexOf(sourceEvent);
            // Widens the right gap to the M3 delta if room remains, e.g. delta 0.2: 8.4−8.3 < 0.2
            // and 8.5 ≤ 8.5, so marker 3 becomes 8.5.
            if (distances[3] - distances[2] < destM3Delta && distances[2] + destM3Delta <= distances[4])
            {
                distances[3] = distances[2] + destM3Delta;
            }
            var prevDistance = previousResult == null ? 0 :previousResult.Distances[2];
            // Same for the left marker against the previous middle, e.g. previous 7.8: 7.9−7.8 <
            // 0.2 and 8.0 ≤ 8.1, so marker 0 becomes 8.0.
            if (distances[0] - prevDistance < destM3Delta && prevDistance + destM3Delta <= distances[1])
            {
                distances[0] = prevDistance + destM3Delta;
            }
            
            // The source span end becomes the start of the mirrored trace, so it is added as a
            // begin of fiber and the span ends swap roles below.
            var newEvent = sourceEventIndex == _source.Span.EndIndex ? TryAddBeginOfFiber(distances, dest) : TryAddDestEvent(distances, dest, sourceEvent);
            if (sourceEventIndex == _source.Span.BeginIndex && newEvent != null)
            {
                _spanEndEvent = newEvent;
            }
            if (sourceEventIndex == _source.Span.EndIndex && newEvent != null)
            {
                _spanBeginEvent = newEvent;
            }

            if (newEvent != null)
            {
                return new InvertEventResult
                {
                    Distances = distances
                };
            }
            return null;
        }

        private void ApplySpanStrait(SorData sorData)
        {
            // Converts the source span begin Owt through distance into dest's Owt scale.
            sorData.UserOffset = FromSourceOwtToDestOwt(sorData, _source.Span.GetBeginOwt());
            ApplySpans(sorData);
        }

        private void ApplySpanInvert(SorData sorData)
        {
            ApplySpans(sorData);
            // Must follow ApplySpans, because the begin Owt is read from the newly set span begin
            // index.
            sorData.UserOffset = sorData.Span.GetBeginOwt();
        }

        private void ApplySpanPonToOnt(SorData sorData)
        {
            sorData.UserOffset = FromSourceOwtToDestOwt(sorData, _source.Span.GetBeginOwt());

            // If the source span end fell past the splitter and was not copied, the splitter event
            // closes the span.
            if (_spanEndEvent == null)
            {
                _spanEndEvent = _splitter;
            }
            ApplySpans(sorData, false);
        }

        private void ApplySpanPonFromOnt(SorData sorData)
        {
            // Only EndIndex is set; dest's existing BeginIndex is kept as it stands and now
            // indexes the new event list.
            ApplySpans(sorData, ignoreSpanBegin:true);
        }

        private void ApplySpans(SorData sorData, bool ignoreSpanEnd = false, bool ignoreSpanBegin = false)
        {
            if (!ignoreSpanBegin)
            {
                var spanBeginEventIndex = GetDestEventIndex(_spanBeginEvent);
                // GetDestEventIndex returns -1 for a null or unlisted event, which selects the
                // default.
                sorData.Span.BeginIndex = spanBeginEventIndex != -1 ? spanBeginEventIndex : sorData.Span.GetDefaultBeginIndex();
            }

            if (!ignoreSpanEnd)
            {
                var spanEndEventIndex = GetDestEventIndex(_spanEndEvent);
                sorData.Span.EndIndex = spanEndEventIndex != -1 ? spanEndEventIndex : sorData.Span.GetDefaultEndIndex();
            }
        }

        private Owt FromSourceOwtToDestOwt(SorData dest, Owt value)
        {
            // Both steps use TransformWidth rather than TransformX.
            var distance = _source.GetTransform(Space.Owt, Space.Distance).TransformWidth(value.Value);
            return (Owt)dest.GetTransform(Space.Distance, Space.Owt).TransformWidth(distance);
        }

        private void SetBeginAndEndOfFiberIfNeeded(SorData dest, Matrix destOwtToDistance, double destM3Delta)
        {
            var eventMatchingThreshold = dest.GetEventsMatchingThresholdInKm();
            if (_otherEndInfo != null && _otherEndInfo.BefingFiberDistances != null)
            {
                var distances = _otherEndInfo.BefingFiberDistances.ToArray();
                var fitEvent = FindMatchingEvent(distances[2], eventMatchingThreshold, destOwtToDistance);
                // The begin-of-fiber event is added only when no mirrored event already sits near
                // its middle marker.
                if (!fitEvent)
                {
                    TryAddBeginOfFiber(distances, dest);
                }
            }
            if (_otherEndInfo != null && _otherEndInfo.EndOfFiberDistances != null)
            {
                var distances = _otherEndInfo.EndOfFiberDistances.ToArray();
                var fitEvent = FindMatchingEvent(distances[2], eventMatchingThreshold, destOwtToDistance);
                if (!fitEvent)
                {
                    TryAddEndOfFiber(distances, dest);
                }
            }
        }

        private MyEvent TryAddBeginOfFiber(double[] distances, SorData dest)
        {
            // First try the given markers; if dest rejects them, retry with the left shoulder
            // clamped to the trace view's minimum.
            var newEvent = TryAddDestEvent(distances, dest);
            if (newEvent != null)
            {
                return newEvent;
            }
            // The adjustment overwrites the caller's array, so an InvertEvent result holds the
            // clamped values.
            distances = AdjustBeginOfFiberLeftShoulder(distances, dest);
            return TryAddDestEvent(distances, dest);
        }

        private MyEvent TryAddEndOfFiber(double[] distances, SorData dest)
        {
            var newEvent = TryAddDestEvent(distances, dest);
            if (newEvent != null)
            {
                return newEvent;
            }

            distances = AdjustEndOfFiberRightShoulder(distances, dest);
            return TryAddDestEvent(distances, dest);
        }

        private MyEvent TryAddDestEvent(double[] distances, SorData dest, MyEvent sourceEvent = null)
        {
            var destDistanceToOwt = dest.GetTransform(Space.Distance, Space.Owt);
            // Dest returns null when it rejects the markers; the Owt values are computed into a
            // new array, so later changes to distances do not reach the created event.
            var destEvent = dest.TryCreateEventFromMarkers(distances.Select(x => (Owt)destDistanceToOwt.TransformX(x)).ToArray());
            if (destEvent != null)
            {
                if (sourceEvent != null)
                {
                    destEvent.Comment = sourceEvent.Comment;
                }
                // Added to the working list, not to dest, which keeps its old events until the
                // pass ends.
                _destEvents.Add(destEvent);
                return destEvent;
            }
            return null;
        }

        private void ResetDestEvents()
        {
            this._destEvents = new EventsCollection();
            this._spanBeginEvent = null;
            this._spanEndEvent = null;
            this._splitter = null;
        }

        private int GetDestEventIndex(MyEvent ev)
        {
            return _destEvents.IndexOf(ev);
        }

        private double GetDistanceFromOwt(SorData sorData, double owt)
        {
            return sorData.GetTransform(Space.Owt, Space.Distance).TransformX(owt);
        }

        private double GetLastEventDistance(SorData sorData)
        {
            // Needs at least one key event; dest is not checked for this.
            return GetDistanceFromOwt(sorData, sorData.KeyEvents[sorData.KeyEvents.Count - 1].EventPropagationTime.Value);
        }

        private static double[] AdjustEndOfFiberRightShoulder(double[] distances, SorData sorData)
        {
            // Overwrites markers 3 and 4 in place with the largest distance the trace view covers.
            distances[3] = distances[4] = SorView.GetView(sorData, sorData.GetTransform(Space.PreciseOwt, Space.Distance)).Max;
            return distances;
        }

        private static double[] AdjustBeginOfFiberLeftShoulder(double[] distances, SorData dest)
        {
            distances[0] = distances[1] = SorView.GetView(dest, dest.GetTransform(Space.PreciseOwt, Space.Distance)).Min;
            return distances;
        }

        private bool FindMatchingEvent(double eptDistance,
            double eventMatchingThreshold, 
            Matrix destOwtToDistance)
        {
            // Matching is strictly inside a window centred on the point, e.g. threshold 0.1 around
            // 5.0 matches events in (4.95, 5.05).
            var minThreshold = eptDistance - (eventMatchingThreshold / 2);
            var maxThreshold = eptDistance + (eventMatchingThreshold / 2);
            return _destEvents.Any(x => destOwtToDistance.TransformX(x.EventPropagationTime.Value) > minThreshold &&
                                        destOwtToDistance.TransformX(x.EventPropagationTime.Value) < maxThreshold);
        }
    }

    /// <summary>
    /// Carries the markers of the last mirrored event that was added so the next one can keep its
    /// left shoulder at least the M3 delta away.
    /// </summary>
    internal class InvertEventResult
    {
        public double[] Distances { get; set; }
    }
}

/*
 * Moves the shoulder markers (M1–M2 and M3–M4) of least-squares events in a shared event
 * collection so that neighbouring events stay consistent after an insert, a marker edit, a delete
 * or a merge. Each correction step writes new marker values and records the events it touched in a
 * set. RecalculateAffected then recalculates those events against one view of the SOR data and
 * empties the set. The public methods return the instance, so callers chain one or more
 * corrections and end with RecalculateAffected. IsEptIndexWillChange is a separate check that
 * changes nothing.
 */
namespace FiberizerWeb.InputModes {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using global::AbstractUi.Sl.Ported;
    using Brasazo.PortableGeometry;
    using Brasazo.SorExaminer.DomainModel.Sor;

    public class MarkersCorrector {
        private readonly EventsCollection _keyEvents;
        /// <summary>
        /// Events whose markers changed since the last RecalculateAffected; being a set, an event
        /// touched by several steps is recalculated once.
        /// </summary>
        private readonly HashSet<MyEvent> _affectedEvents = new HashSet<MyEvent>();

        public MarkersCorrector(EventsCollection keyEvents) {
            if (keyEvents == null) {
                throw new ArgumentNullException("keyEvents");
            }

            _keyEvents = keyEvents;
        }

        public MarkersCorrector RecalculateAffected(SorData sorData) {
            // One view, built from the RawOwt-to-Owt transform, is shared by every affected event.
            Matrix matrix = sorData.GetTransform(Space.RawOwt, Space.Owt);
            ISorDataView view = sorData.GetView(matrix);
            foreach(MyEvent myEvent in _affectedEvents) {
                myEvent.Recalculate(view);
            }

            // Clearing here means a second call with no new corrections recalculates nothing.
            _affectedEvents.Clear();

            return this;
        }

        public MarkersCorrector CorrectShouldersForMergedEvents() {
            // The whole pass is skipped unless the collection reports a wrong shoulder among its
            // merged events.
            if (_keyEvents.HaveMergedEventsWrongShoulder()) {
                var mergedEvents = _keyEvents.ToMergedEvents();
                foreach(var mergeEvent in mergedEvents) {
                    if (mergeEvent.Count == 1) {
                        continue;
                    }

                    // The first event of each group is the reference, and every later member gets
                    // its four markers copied; unlike SetNewShoulder, this neither checks the loss
                    // technique nor sets IsModified or IsRelocatedByUser.
                    var initialMergedEvent = mergeEvent[0];
                    var eventsToChange = mergeEvent.Skip(1);
                    foreach(var eventToChange in eventsToChange) {
                        eventToChange.M1 = initialMergedEvent.M1;
                        eventToChange.M2 = initialMergedEvent.M2;
                        eventToChange.M3 = initialMergedEvent.M3;
                        eventToChange.M4 = initialMergedEvent.M4;
                        _affectedEvents.Add(eventToChange);
                    }
                }
            }

            return this;
        }

        public MarkersCorrector AfterInsert(int insertedEventIndex) {
            AfterChange(insertedEventIndex, isInsert: true);
            return this;
        }

        public MarkersCorrector AfterMarkersChanged(int changedEventIndex) {
            AfterChange(changedEventIndex);
            return this;
        }

        /// <summary>
        /// Must run while the event is still in the collection, since it reads the event and its
        /// neighbours by index.
        /// </summary>
        public MarkersCorrector BeforeDeleting(int deleteEventIndex) {
            MyEvent deletedMarker = _keyEvents[deleteEventIndex];
            MyEvent leftEvent = _keyEvents.GetLeftEvent(deleteEventIndex);
            MyEvent rightEvent = _keyEvents.GetRightEvent(deleteEventIndex);
            // Removing an end-of-fiber marker that has a left neighbour leaves all shoulders as
            // they are.
            if (deletedMarker.IsEndOfFiber && (leftEvent != null)) {
                return this;
            }

            // Example: if least-squares shoulders 10–20 and 25–40 lie between the neighbours, the
            // span is 10–40, and each such shoulder except the deleted event's is widened to
            // 10–40.
            var xMinMax = GetMinMaxX1X2(leftEvent, rightEvent);
            if (xMinMax != null) {
                CorrectShoulder(leftEvent, rightEvent, xMinMax.Item1, xMinMax.Item2, true, deletedMarker);
            }

            return this;
        }

        /// <summary>
        /// True when the proposed event point, the third entry of newMarkers, falls outside the
        /// event points of the left and right neighbours; a missing neighbour leaves that side
        /// open. newMarkers needs at least three entries.
        /// </summary>
        public bool IsEptIndexWillChange(int eventIndex, Owt[] newMarkers) {
            MyEvent leftEvent = _keyEvents.GetLeftEvent(eventIndex);
            MyEvent rightEvent = _keyEvents.GetRightEvent(eventIndex);
            Owt newEventPt = newMarkers[2];
            return ((newEventPt < leftEvent.LeftBound()) || (newEventPt > rightEvent.RightBound()));
        }

        /// <summary>
        /// Gathers the least-squares shoulders lying between the two event points (inclusive) and
        /// returns the smallest start and largest end, or null when none qualify. Both checks use
        /// the mode that skips a pair collapsed onto its own event point.
        /// </summary>
        private Tuple<Owt, Owt> GetMinMaxX1X2(MyEvent leftEvent, MyEvent rightEvent) {
            var xMinMax = new List<Tuple<Owt, Owt>>();
            foreach(MyEvent keyEvent in _keyEvents.Where(x => x.LossMeasurementTechnique == LossMeasurementTechnique.LeastSquares)) {
                if (keyEvent.M1M2InRange(leftEvent, rightEvent, true)) {
                    xMinMax.Add(new Tuple<Owt, Owt>(keyEvent.M1, keyEvent.M2));
                }

                if (keyEvent.M3M4InRange(leftEvent, rightEvent, false)) {
                    xMinMax.Add(new Tuple<Owt, Owt>(keyEvent.M3, keyEvent.M4));
                }
            }

            if (xMinMax.Count == 0) {
                return null;
            }

            return new Tuple<Owt, Owt>(xMinMax.Min(x => x.Item1), xMinMax.Max(x => x.Item2));
        }

        private void AfterChange(int changedEventIndex, bool isInsert = false) {
            MyEvent changedEvent = _keyEvents[changedEventIndex];
            MyEvent leftEvent = _keyEvents.GetLeftEvent(changedEventIndex);
            MyEvent rightEvent = _keyEvents.GetRightEvent(changedEventIndex);

            // A side is left alone when some event point lies strictly inside it or when its two
            // markers coincide within a tolerance.
            bool m1M2Equal = (HasAnyEptInTheMiddle(changedEvent.M1, changedEvent.M2) ||
                              DoubleUtil.AreClose(changedEvent.M1.Value, changedEvent.M2.Value, 2.220446049250313e-16));
            bool m3M4Equal = (HasAnyEptInTheMiddle(changedEvent.M3, changedEvent.M4) ||
                              DoubleUtil.AreClose(changedEvent.M3.Value, changedEvent.M4.Value, 2.220446049250313e-16));

            if (!m1M2Equal) {
                // When the changed M1–M2 lies between the left neighbour's point and the changed
                // event's own, other shoulders there are cut first. Then every other least-squares
                // pair between the events nearest M1 and M2 takes the changed M1–M2.
                if (RangeExt.M1M2InRange(changedEvent, leftEvent, changedEvent, true)) {
                    SplitShoulder(leftEvent, rightEvent, changedEvent, true);
                }

                CorrectShoulder(changedEvent.M1, changedEvent.M2, changedEvent, true);
            }

            if (!m3M4Equal) {
                // Mirror for the right side, checking M3–M4 against the stretch from the changed
                // event's point to the right neighbour's.
                if (RangeExt.M3M4InRange(changedEvent, changedEvent, rightEvent, false)) {
                    SplitShoulder(leftEvent, rightEvent, changedEvent, false);
                }

                CorrectShoulder(changedEvent.M3, changedEvent.M4, changedEvent, false);
            }
        }

        /// <summary>
        /// Replaces, with the divider's pair for the chosen side, each other least-squares shoulder
        /// that lies between the neighbours and still contains an event point. In M1–M2 mode an
        /// M1–M2 pair qualifies only if the event's M4 is at or before the divider's point, and an
        /// M3–M4 pair only if its M1 is before it. The other mode needs M4 after it and M1 at or
        /// after.
        /// </summary>
        private void SplitShoulder(MyEvent leftEvent, MyEvent rightEvent, MyEvent divider, bool m1M2Mode) {
            foreach(MyEvent keyEvent in _keyEvents.Where(x => x.LossMeasurementTechnique == LossMeasurementTechnique.LeastSquares)) {
                if (keyEvent == divider) {
                    continue;
                }

                Owt x1 = m1M2Mode ? divider.M1 : divider.M3;
                Owt x2 = m1M2Mode ? divider.M2 : divider.M4;

                bool leftMore = m1M2Mode
                                    ? (keyEvent.M1 < divider.EventPropagationTime)
                                    : (keyEvent.M1 >= divider.EventPropagationTime);

                bool rightMore = m1M2Mode
                                     ? (keyEvent.M4 <= divider.EventPropagationTime)
                                     : (keyEvent.M4 > divider.EventPropagationTime);


                if (keyEvent.M1M2InRange(leftEvent, rightEvent, m1M2Mode) && rightMore && (HasAnyEptInTheMiddle(keyEvent.M1, keyEvent.M2))) {
                    SetNewM1M2(keyEvent, x1, x2);
                }

                if (keyEvent.M3M4InRange(leftEvent, rightEvent, m1M2Mode) && leftMore && (HasAnyEptInTheMiddle(keyEvent.M3, keyEvent.M4))) {
                    SetNewM3M4(keyEvent, x1, x2);
                }
            }
        }

        /// <summary>
        /// Strict bounds: an event point exactly on x1 or x2 does not count. Every event is
        /// checked, whatever its technique.
        /// </summary>
        private bool HasAnyEptInTheMiddle(Owt x1, Owt x2) {
            return _keyEvents.Any(keyEvent => keyEvent.EventPropagationTime.InRange(x1, x2));
        }

        private void CorrectShoulder(Owt x1, Owt x2, MyEvent ignore, bool m1M2Mode) {
            MyEvent nearestEventOnTheLeft = _keyEvents.GetNearestLeftEvent(x1);
            MyEvent nearestOnEventOnTheRight = _keyEvents.GetNearestRightEvent(x2);
            // When both lookups give the same event, nothing is rewritten.
            if (nearestEventOnTheLeft == nearestOnEventOnTheRight) {
                return;
            }

            CorrectShoulder(nearestEventOnTheLeft, nearestOnEventOnTheRight, x1, x2, m1M2Mode, ignore);
        }

        /// <summary>
        /// Sets to x1–x2 every least-squares pair, except ignore's, that is not zero-width and lies
        /// between the two events' points; m1M2Mode decides which side's pair collapsed onto its
        /// event point is skipped.
        /// </summary>
        private void CorrectShoulder(MyEvent leftEvent, MyEvent rightEvent, Owt x1, Owt x2, bool m1M2Mode,
            MyEvent ignore = null) {
            foreach(MyEvent keyEvent in _keyEvents.Where(x => x.LossMeasurementTechnique == LossMeasurementTechnique.LeastSquares)) {
                if (keyEvent == ignore) {
                    continue;
                }

                if (keyEvent.M1 != keyEvent.M2 && RangeExt.M1M2InRange(keyEvent, leftEvent, rightEvent, m1M2Mode)) {
                    SetNewM1M2(keyEvent, x1, x2);
                }

                if (keyEvent.M3 != keyEvent.M4 && RangeExt.M3M4InRange(keyEvent, leftEvent, rightEvent, m1M2Mode)) {
                    SetNewM3M4(keyEvent, x1, x2);
                }
            }
        }

        private void SetNewM1M2(MyEvent myEvent, Owt x1, Owt x2) {
            SetNewShoulder(myEvent, x1, x2, isM3M4: false);
        }

        private void SetNewM3M4(MyEvent myEvent, Owt x1, Owt x2) {
            SetNewShoulder(myEvent, x1, x2, isM3M4: true);
        }

        /// <summary>
        /// Only least-squares events change, and only when a marker moves beyond the tolerance, so
        /// reapplying the same values neither flags nor queues the event again. A change marks it
        /// modified and relocated by the user and queues it for RecalculateAffected.
        /// </summary>
        private void SetNewShoulder(MyEvent myEvent, Owt x1, Owt x2, bool isM3M4) {
            if (myEvent.LossMeasurementTechnique != LossMeasurementTechnique.LeastSquares) {
                return;
            }

            if (isM3M4) {
                if (!DoubleUtil.AreClose(myEvent.M3.Value, x1.Value, 2.220446049250313e-16) || !DoubleUtil.AreClose(myEvent.M4.Value, x2.Value, 2.220446049250313e-16)) {
                    myEvent.M3 = x1;
                    myEvent.M4 = x2;
                    myEvent.IsModified = true;
                    myEvent.IsRelocatedByUser = true;
                    _affectedEvents.Add(myEvent);
                }
            } else {
                if (!DoubleUtil.AreClose(myEvent.M1.Value, x1.Value, 2.220446049250313e-16) || !DoubleUtil.AreClose(myEvent.M2.Value, x2.Value, 2.220446049250313e-16)) {
                    myEvent.M1 = x1;
                    myEvent.M2 = x2;
                    myEvent.IsModified = true;
                    myEvent.IsRelocatedByUser = true;
                    _affectedEvents.Add(myEvent);
                }
            }
        }
    }
}

/*
 * Extension helpers that decide whether a marker or a pair of markers lies between two
 * neighbouring events, measured by their event propagation times. A null neighbour means an open
 * side: left bounds fall back to double.MinValue and right bounds to double.MaxValue, so a missing
 * neighbour puts no limit on that side.
 */
namespace FiberizerWeb.InputModes {
    using Brasazo.SorExaminer.DomainModel.Sor;

    public static class RangeExt {
        /// <summary>
        /// Excludes both ends, unlike SectionInRange, which includes them.
        /// </summary>
        internal static bool InRange(this Owt numberToCheck, Owt bottom, Owt top) {
            return (numberToCheck > bottom) && (numberToCheck < top);
        }

        internal static Owt LeftBound(this MyEvent myEvent) {
            if (myEvent != null) {
                return myEvent.EventPropagationTime;
            }

            return (Owt)double.MinValue;
        }

        internal static Owt RightBound(this MyEvent myEvent) {
            if (myEvent != null) {
                return myEvent.EventPropagationTime;
            }

            return (Owt)double.MaxValue;
        }

        /// <summary>
        /// Same fallbacks as LeftBound and RightBound, but bounded by the event's M3 or M2 instead
        /// of its event point.
        /// </summary>
        public static Owt LeftM3Bound(this MyEvent myEvent) {
            if (myEvent != null) {
                return myEvent.M3;
            }

            return (Owt)double.MinValue;
        }

        public static Owt RightM2Bound(this MyEvent myEvent) {
            if (myEvent != null) {
                return myEvent.M2;
            }

            return (Owt)double.MaxValue;
        }

        /// <summary>
        /// Example: with the left event at 5 and the right at 30, section 5–30 passes and 4–10
        /// fails.
        /// </summary>
        public static bool SectionInRange(Owt sectionX1, Owt sectionX2, MyEvent leftEvent, MyEvent rightEvent) {
            return sectionX1 >= leftEvent.LeftBound()
                   && sectionX1 <= rightEvent.RightBound()
                   && sectionX2 >= leftEvent.LeftBound()
                   && sectionX2 <= rightEvent.RightBound();
        }

        /// <summary>
        /// Returns false when both neighbours are the same event. In M1–M2 mode, a pair collapsed
        /// onto the event's own point is also rejected.
        /// </summary>
        internal static bool M1M2InRange(this MyEvent myEvent, MyEvent leftEvent, MyEvent rightEvent, bool m1M2Mode) {
            if (leftEvent == rightEvent) {
                return false;
            }

            if (m1M2Mode && (myEvent.EventPropagationTime == myEvent.M1) && (myEvent.EventPropagationTime == myEvent.M2)) {
                return false;
            }

            return SectionInRange(myEvent.M1, myEvent.M2, leftEvent, rightEvent);
        }

        /// <summary>
        /// Same as M1M2InRange for M3–M4, except the collapsed-pair rejection applies when m1M2Mode
        /// is false.
        /// </summary>
        internal static bool M3M4InRange(this MyEvent myEvent, MyEvent leftEvent, MyEvent rightEvent, bool m1M2Mode) {
            if (leftEvent == rightEvent) {
                return false;
            }

            if (!m1M2Mode && (myEvent.EventPropagationTime == myEvent.M3) && (myEvent.EventPropagationTime == myEvent.M4)) {
                return false;
            }

            return SectionInRange(myEvent.M3, myEvent.M4, leftEvent, rightEvent);
        }
    }
}

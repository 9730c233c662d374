/*
 * Closed-range value types over doubles and ints: Interval holds a double pair with L ≤ R checked
 * at construction, and IntInterval does the same for ints and adds an Empty sentinel. Both split
 * themselves into consecutive step-sized pieces, order ranges by whether one lies wholly left or
 * right of another, and place a point against a range. Interval compares with a tolerance of one
 * thousandth of its length, while IntInterval compares exactly. Interval converts to IntInterval
 * through Outer, which widens to whole numbers, and Inner, which shrinks to them.
 */
using System;
using System.Collections.Generic;
using Brasazo.SharedCommons.Miscellanea;

namespace Brasazo.SharedCommons.Intervals
{
    /// <summary>
    /// Ordering gives 0 for any two intervals that overlap or touch, so the order operators express
    /// disjointness rather than a total order.
    /// </summary>
    public struct Interval : IEquatable<Interval>, IComparable<Interval>, IComparable<double>
    {
        private double _l;
        private double _r;

        public double L => _l;

        public double R => _r;

        public double Length => _r - _l;

        /// <summary>
        /// Reversed ends throw here, but a default-constructed value skips this check and is (0;
        /// 0).
        /// </summary>
        public Interval(double l, double r) : this()
        {
            if (l > r)
            {
                throw new ArgumentOutOfRangeException(nameof(l), "r must be greater or equal to l");
            }

            this._l = l;
            this._r = r;
        }

        /// <summary>
        /// Yields consecutive pieces of width step starting at L, with the last piece cut at R, and
        /// neighbouring pieces share a boundary. With a positive step, (0; 10) by 3 gives (0; 3),
        /// (3; 6), (6; 9) and a closing (9; 10), while (0; 9) by 3 stops at (6; 9).
        /// </summary>
        public IEnumerable<Interval> GetRanges(double step)
        {
            var l = _l;
            var r = _l + step;
            // delta absorbs rounding in r, so an end landing within step/1000 of R still counts as
            // reaching it and no sliver piece follows.
            var delta = step / 1000;

            while (r < _r + delta)
            {
                yield return new Interval(l, Math.Min(_r, r));
                l = r;
                r += step;
            }

            // The leftover tail is emitted only if it is at least delta wide; a zero-length (5; 5)
            // yields nothing because l is above R − delta.
            if (r >= _r + delta && l <= _r - delta)
            {
                yield return new Interval(l, _r);
            }
        }

        /// <summary>
        /// Open test, so the end points themselves are not contained, unlike IntInterval.Contains.
        /// </summary>
        public bool Contains(double x)
        {
            return _l < x && x < _r;
        }

        private static bool AlmostEqual(double x, double y, double delta)
        {
            return x == y || (Math.Abs(x - y) < delta);
        }

        public bool Equals(Interval other)
        {
            // The tolerance comes from this interval's length, not the other's; for a zero-length
            // interval d is 0, and the x == y test in AlmostEqual is what still lets it equal
            // itself.
            var d = Length / 1000;
            return AlmostEqual(other._l, _l, d) && AlmostEqual(other._r, _r, d);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            // The exact type check means a boxed IntInterval or MeshInterval never equals an
            // Interval.
            return obj.GetType() == typeof(Interval) && Equals((Interval) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // ReSharper disable once NonReadonlyMemberInGetHashCode
                return (_l.GetHashCode() * 397) ^ _r.GetHashCode();
            }
        }

        public static bool operator ==(Interval left, Interval right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(Interval left, Interval right)
        {
            return !left.Equals(right);
        }

        /// <summary>
        /// Returns -1 when this ends before other starts, 1 when it starts after other ends, and 0
        /// otherwise; d is 0, so there is no tolerance, and (0; 1) against (1; 2) gives 0 because
        /// touching ends count as overlap.
        /// </summary>
        public int CompareTo(Interval other)
        {
            const double d = 0;
            if (_r < other._l + d)
            {
                return -1;
            }

            if (_l + d > other._r)
            {
                return 1;
            }

            return 0;
        }

        public static bool operator <(Interval x, Interval y)
        {
            return x.CompareTo(y) == -1;
        }

        public static bool operator >(Interval x, Interval y)
        {
            return x.CompareTo(y) == 1;
        }

        public static bool operator <=(Interval x, Interval y)
        {
            return x.CompareTo(y) <= 0;
        }

        public static bool operator >=(Interval x, Interval y)
        {
            return x.CompareTo(y) >= 0;
        }

        /// <summary>
        /// Returns -1 when the whole interval lies below other, 1 when it lies above, and 0 when
        /// other falls in the closed range with both ends included.
        /// </summary>
        public int CompareTo(double other)
        {
            const double d = 0;
            if (_r < other + d)
            {
                return -1;
            }

            if (_l + d > other)
            {
                return 1;
            }

            return 0;
        }

        public override string ToString()
        {
            return $"({_l.ToString()}; {_r.ToString()})";
        }

        /// <summary>
        /// Accepts its ends in either order, so it does not throw for x &gt; y the way the
        /// constructor does for l &gt; r.
        /// </summary>
        public static Interval From(double x, double y)
        {
            return x > y ? new Interval(y, x) : new Interval(x, y);
        }

        /// <summary>
        /// Moves each end into [min; max], and an interval wholly outside collapses to a point:
        /// (12; 15).Clamp(0, 10) gives (10; 10). If min &gt; max, both ends become min.
        /// </summary>
        public Interval Clamp(double min, double max)
        {
            return new Interval(Math.Max(min, Math.Min(_l, max)), Math.Max(min, Math.Min(_r, max)));
        }

        /// <summary>
        /// Gives the smallest integer range covering this one, with its left end at least 0: (1.2;
        /// 3.7) gives (1; 4), and (-2.5; -1.2) gives (0; 0) because left is raised to 0 and right
        /// is then kept from falling below it.
        /// </summary>
        public IntInterval Outer()
        {
            var left = (int) Math.Floor(_l);
            var right = (int) Math.Ceiling(_r);

            left = Math.Max(0, left);
            right = Math.Max(left, right);

            return new IntInterval(left, right);
        }

        /// <summary>
        /// Gives the integer range inside this one, with its left end raised to at least 0: (1.2;
        /// 3.7) gives (2; 3).
        /// </summary>
        public IntInterval Inner()
        {
            var left = (int) Math.Ceiling(_l);
            var right = (int) Math.Floor(_r);

            left = Math.Max(0, left);
            right = Math.Max(left, right);

            // Raising right to left can push it past R when no integer fits, as with (1.2; 1.8),
            // where both ends become 2, or (-3; -1.5), where both become 0; these cases return
            // Empty.
            if (left < _l || right > _r)
            {
                return IntInterval.Empty;
            }

            return new IntInterval(left, right);
        }
    }

    public struct IntInterval : IEquatable<IntInterval>, IComparable<IntInterval>, IComparable<double>
    {
        private int _l;
        private int _r;

        /// <summary>
        /// The object initializer skips the constructor's L ≤ R check, so these reversed ends never
        /// come from the constructor, and IsEmpty relies on that.
        /// </summary>
        public static readonly IntInterval Empty = new IntInterval {_l = int.MaxValue, _r = int.MinValue};

        public int L => _l;

        public int R => _r;

        public bool IsEmpty => _l == int.MaxValue && _r == int.MinValue;

        /// <summary>
        /// Counts R − L, not the number of integers: (2; 5) has length 3, though Contains accepts
        /// 2, 3, 4 and 5.
        /// </summary>
        public int Length => IsEmpty ? 0 : _r - _l;

        public IntInterval(int l, int r) : this()
        {
            if (l > r)
            {
                throw new ArgumentOutOfRangeException(nameof(l), "r must be greater or equal to l");
            }

            this._l = l;
            this._r = r;
        }

        /// <summary>
        /// Splits the same way as Interval.GetRanges, but delta uses integer division and is 0 for
        /// any step below 1000, so the loop runs while r &lt; R and the tail test reduces to l ≤ R.
        /// (0; 9) by 3 gives (0; 3), (3; 6) and then the tail (6; 9), and a single-point (5; 5)
        /// yields (5; 5), which the double version does not.
        /// </summary>
        public IEnumerable<IntInterval> GetRanges(int step)
        {
            var l = _l;
            var r = _l + step;
            var delta = step / 1000;

            while (r < _r + delta)
            {
                yield return new IntInterval(l, Math.Min(_r, r));
                l = r;
                r += step;
            }

            if (r >= _r + delta && l <= _r - delta)
            {
                yield return new IntInterval(l, _r);
            }
        }

        /// <summary>
        /// Inclusive on both ends, and Empty contains nothing since no x satisfies MaxValue ≤ x ≤
        /// MinValue.
        /// </summary>
        public bool Contains(int x)
        {
            return _l <= x && x <= _r;
        }

        private static bool AlmostEqual(double x, double y, double delta)
        {
            return Math.Abs(x - y) < delta;
        }

        public bool Equals(IntInterval other)
        {
            return other._l == _l && other._r == _r;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            return obj.GetType() == typeof(IntInterval) && Equals((IntInterval) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (_l * 397) ^ _r;
            }
        }

        public static bool operator ==(IntInterval left, IntInterval right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(IntInterval left, IntInterval right)
        {
            return !left.Equals(right);
        }

        /// <summary>
        /// Uses the same disjointness ordering as Interval without any tolerance, so touching
        /// ranges such as (0; 1) and (1; 2) compare as 0.
        /// </summary>
        public int CompareTo(IntInterval other)
        {
            if (_r < other._l)
            {
                return -1;
            }

            if (_l > other._r)
            {
                return 1;
            }

            return 0;
        }

        public static bool operator <(IntInterval x, IntInterval y)
        {
            return x.CompareTo(y) == -1;
        }

        public static bool operator >(IntInterval x, IntInterval y)
        {
            return x.CompareTo(y) == 1;
        }

        public static bool operator <=(IntInterval x, IntInterval y)
        {
            return x.CompareTo(y) <= 0;
        }

        public static bool operator >=(IntInterval x, IntInterval y)
        {
            return x.CompareTo(y) >= 0;
        }

        public int CompareTo(double other)
        {
            const double d = 0;
            if (_r < other + d)
            {
                return -1;
            }

            if (_l + d > other)
            {
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Empty prints as &lt;empty&gt; rather than showing its sentinel ends.
        /// </summary>
        public override string ToString()
        {
            return IsEmpty ? "<empty>" : $"({_l.ToString()}; {_r.ToString()})";
        }
    }
}

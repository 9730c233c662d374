/*
 * A double range that matches Interval in its construction check, splitting, tolerant equality and
 * disjointness ordering, and adds a way to pick a tick spacing for itself. GetMesh starts from the
 * power of ten at or above the length and tries that power divided by 1, 2, 5, 10, 20, 50 and so
 * on. GetRoundDivisors and Cycle produce these divisors as an endless lazy sequence. Each spacing
 * that passes a filter becomes a MeshLevel, and the choice among them depends on the vertex count
 * each level reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brasazo.SharedCommons.Miscellanea;

namespace Brasazo.SharedCommons.Intervals
{
    public struct MeshInterval : IEquatable<MeshInterval>, IComparable<MeshInterval>, IComparable<double>
    {
        public double L { get; private set; }

        public double R { get; private set; }

        public double Length => R - L;

        public MeshInterval(double l, double r) : this()
        {
            if (l > r)
            {
                throw new ArgumentOutOfRangeException(nameof(r), "must be greater or equal to l");
            }

            L = l;
            R = r;
        }

        /// <summary>
        /// Splits the same way as Interval.GetRanges, including the step/1000 tolerance on the last
        /// piece.
        /// </summary>
        public IEnumerable<MeshInterval> GetRanges(double step)
        {
            var l = L;
            var r = L + step;
            var delta = step / 1000;

            while (r < R + delta)
            {
                yield return new MeshInterval(l, Math.Min(R, r));
                l = r;
                r += step;
            }

            if (r >= R + delta && l <= R - delta)
            {
                yield return new MeshInterval(l, R);
            }
        }

        /// <summary>
        /// Open test, with both ends excluded.
        /// </summary>
        public bool Contains(double x)
        {
            return L < x && x < R;
        }

        /// <summary>
        /// Keeps the last of the leading levels whose Interval reports exactly one vertex, and
        /// falls back to the first usable level when the very first one already reports a different
        /// count.
        /// </summary>
        public MeshLevel GetMesh()
        {
            // Lambdas in a struct instance method cannot capture this, so the bounds are read from
            // a local copy.
            var interval = this;
            // A length of 37 gives log10 ≈ 1.57, which rounds up to 2, so basePow is 100 and the
            // spacings tried are 100, 50, 20, 10, 5 and so on.
            var basePow = Math.Pow(10, (int)Math.Ceiling(Math.Log10(R - L)));

            // The Where keeps divisors for which DoubleUtils.Ceiling of L at that spacing does not
            // exceed DoubleUtils.Floor of R. The divisor sequence never ends and meshes is lazy,
            // so only TakeWhile and First bound the enumeration, and First enumerates it again
            // when the fallback is taken.
            var meshes = GetRoundDivisors(1)
                .Where(d => DoubleUtils.Ceiling(interval.L, basePow / d) <= DoubleUtils.Floor(interval.R, basePow / d))
                .Select(d => new MeshLevel(interval, basePow / d, d));

            return meshes.TakeWhile(l => l.Interval.VerticesCount == 1).LastOrDefault() ?? meshes.First();
        }

        /// <summary>
        /// Produces the 1-2-5 series from start upward, first stripping trailing zeros to find the
        /// leading digit. A leading 1 gives 1, 2, 5, 10, a leading 2 gives 2, 5, 10, 20, and a
        /// leading 5 gives 5, 10, 20, 50; for start 20 the seeds are 20, 50 and 100. Any other
        /// leading digit throws NotSupportedException.
        /// </summary>
        public static IEnumerable<int> GetRoundDivisors(int start)
        {
            var number = start;

            while (number % 10 == 0)
            {
                number /= 10;
            }

            switch (number)
            {
                case 1:
                    return Cycle(start);
                case 2:
                    return Cycle(start, start / 2 * 5, start * 5);
                case 5:
                    return Cycle(start, start * 2);
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Yields the seeds, then repeatedly yields ×2, ×5 and ×10 of the last one, so the series
        /// stays 1-2-5 when the seeds end on a power-of-ten step. The sequence never ends, so
        /// callers must bound it.
        /// </summary>
        private static IEnumerable<int> Cycle(params int[] initial)
        {
            var start = 0;
            foreach (var i in initial)
            {
                yield return i;
                start = i;
            }

            while (true)
            {
                yield return start * 2;
                yield return start * 5;

                start *= 10;
                yield return start;
            }
        }

        private static bool AlmostEqual(double x, double y, double delta)
        {
            return (Math.Abs(x - y) < delta);
        }

        public bool Equals(MeshInterval other)
        {
            var d = Length / 1000;
            // The exact test comes first because d is 0 for a zero-length interval, and
            // AlmostEqual alone would then reject even identical bounds.
            return (other.L == L && other.R == R) || (AlmostEqual(other.L, L, d) && AlmostEqual(other.R, R, d));
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            return obj.GetType() == typeof(MeshInterval) && Equals((MeshInterval)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // ReSharper disable once NonReadonlyMemberInGetHashCode
                return (L.GetHashCode() * 397) ^ R.GetHashCode();
            }
        }

        public static bool operator ==(MeshInterval left, MeshInterval right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(MeshInterval left, MeshInterval right)
        {
            return !left.Equals(right);
        }

        public int CompareTo(MeshInterval other)
        {
            const double d = 0;
            if (R < other.L + d)
            {
                return -1;
            }

            if (L + d > other.R)
            {
                return 1;
            }

            return 0;
        }

        public static bool operator <(MeshInterval x, MeshInterval y)
        {
            return x.CompareTo(y) == -1;
        }

        public static bool operator >(MeshInterval x, MeshInterval y)
        {
            return x.CompareTo(y) == 1;
        }

        public static bool operator <=(MeshInterval x, MeshInterval y)
        {
            return x.CompareTo(y) <= 0;
        }

        public static bool operator >=(MeshInterval x, MeshInterval y)
        {
            return x.CompareTo(y) >= 0;
        }

        public int CompareTo(double other)
        {
            const double d = 0;
            if (R < other + d)
            {
                return -1;
            }

            if (L + d > other)
            {
                return 1;
            }

            return 0;
        }

        public override string ToString()
        {
            return $"({L.ToString()}; {R.ToString()})";
        }

        public static MeshInterval From(double x, double y)
        {
            return x > y ? new MeshInterval(y, x) : new MeshInterval(x, y);
        }

        /// <summary>
        /// Works like Interval.Clamp: each end is moved into [min; max], so (12; 15).Restrict(0,
        /// 10) gives (10; 10).
        /// </summary>
        public MeshInterval Restrict(double min, double max)
        {
            return new MeshInterval(Math.Max(min, Math.Min(L, max)), Math.Max(min, Math.Min(R, max)));
        }
    }
}

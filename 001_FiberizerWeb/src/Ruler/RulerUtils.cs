/*
 * Picks evenly spaced round tick values between two bounds, with no more ticks than requested.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FiberizerWeb.AbstractUi.Ruler
{
	public static class RulerUtils
	{
		/// <summary>
		/// fractCount is truncated, and below 1 there are no ticks. The centre is the first value
		/// in [l, r] on a grid of scale, scale/2, scale/5 and so on. The step is the first 1-2-5
		/// multiple of start that fits the count, and First throws if none of the 20 steps fit.
		/// E.g. l=0.3, r=9.7, count 3: scale 10, centre 5, start 1; steps 1 and 2 give 9 and 5
		/// ticks, step 5 gives 1, so the result is [5].
		/// </summary>
		public static IEnumerable<double> CalcRuler(this double l, double r, double fractCount)
		{
			var count = (int)fractCount;
			if (count == 0)
			{
				return Enumerable.Empty<double>();
			}
			var scale = Math.Pow(10, Math.Ceiling(Math.Log10((r - l) / count)));
			var center = GetRoundDivisors(1)
				.Select(d => Math.Ceiling(l / (scale / d)) * (scale / d))
				.First(curr => curr >= l && curr <= r);
			if (count == 1)
			{
				return new[] { center };
			}
			var start = Math.Pow(10, Math.Floor(Math.Log10((r - l) / count)));
			var step = GetRoundDivisors(1).Take(20)
				.Select(d => start * d)
				.First(curr => Math.Floor((center - l) / curr) + Math.Floor((r - center) / curr) + 1 <= count);
			return CalcRuler(l, r, center, step);
		}

		private static IEnumerable<double> CalcRuler(double l, double r, double center, double step)
		{
			// Yields the ticks below the centre from farthest to nearest, then the centre and
			// those above it, so the values come out ascending.
			var i = (int)Math.Floor((center - l) / step);
			while (i > 0)
			{
				yield return center - i * step;
				i--;
			}

			var limit = (int)Math.Floor((r - center) / step);
			for (i = 0; i <= limit; i++)
			{
				yield return center + i * step;
			}
		}

		/// <summary>
		/// Strips trailing zeros to get the leading digit of start; only 1, 2 and 5 are handled,
		/// and anything else throws.
		/// </summary>
		private static IEnumerable<int> GetRoundDivisors(int start)
		{
			var l = start;
			for (; l % 10 == 0; l /= 10)
			{
			}

			return l switch
			{
				1 => Cycle(start),
				2 => Cycle(start, start / 2 * 5, start * 5),
				5 => Cycle(start, start * 2),
				_ => throw new NotSupportedException()
			};
		}

		/// <summary>
		/// Yields the given values, then keeps multiplying the last one by 2, 5 and 10: Cycle(1)
		/// gives 1, 2, 5, 10, 20, 50, 100, and so on.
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
	}
}

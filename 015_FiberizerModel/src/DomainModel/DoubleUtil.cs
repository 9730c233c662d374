/*
 * The relative overloads scale their tolerance with the size of both numbers. The overloads with
 * an absolute error compare the plain difference against that error. AreClose with an error counts
 * a difference equal to the error as close, while LessThan and GreaterThan with an error need more
 * than the error.
 */
using System;

namespace AbstractUi.Sl.Ported
{
	/// <summary>Comparisons of doubles with a tolerance: relative (as WPF's DoubleUtil) or the given absolute error.</summary>
	public static class DoubleUtil
	{
		public static bool AreClose(this double value1, double value2)
		{
			if (value1 == value2)
				return true;
			// 2.2204460492503131e-016 is double's machine epsilon. For 1 and 1 + 1e-15, eps = (1 +
			// 1 + 10) × 2.22e-16 ≈ 2.7e-15, which exceeds the difference, so the two count as
			// close. The +10 gives values near zero a floor tolerance of about 2.2e-15.
			double eps = (Math.Abs(value1) + Math.Abs(value2) + 10.0) * 2.2204460492503131e-016;
			double delta = value1 - value2;
			return -eps < delta && eps > delta;
		}

		public static bool AreClose(this double value1, double value2, double absoluteError)
		{
			return Math.Abs(value1 - value2) <= absoluteError;
		}

		public static bool LessThan(this double value1, double value2)
		{
			return value1 < value2 && !AreClose(value1, value2);
		}

		public static bool LessThan(this double value1, double value2, double absoluteError)
		{
			return value2 - value1 > absoluteError;
		}

		public static bool GreaterThan(this double value1, double value2)
		{
			return value1 > value2 && !AreClose(value1, value2);
		}

		public static bool GreaterThan(this double value1, double value2, double absoluteError)
		{
			return value1 - value2 > absoluteError;
		}
	}
}

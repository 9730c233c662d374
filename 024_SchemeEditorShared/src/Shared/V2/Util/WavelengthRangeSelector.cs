/*
 * Picks the wavelength range whose midpoint lies closest to a wavelength, and looks up the
 * parameters stored under that range.
 */
using System;
using System.Collections.Generic;

namespace SchemeEditorShared.V2.Util
{
	public static class WavelengthRangeSelector
	{
		public static WavelengthRange? FindBestRange(IEnumerable<WavelengthRange> ranges, double wavelength)
		{
			var bestRange = new WavelengthRange?();
			var bestDistance = Double.PositiveInfinity;
			foreach (var range in ranges)
			{
				var distance = GetDistance(wavelength, range);
				// The first range is always taken; later ones replace it only when strictly
				// closer, so ties keep the earlier range and an infinite range wins only when no
				// finite range exists.
				if (bestRange != null && !(distance < bestDistance))
				{
					continue;
				}
				bestRange = range;
				bestDistance = distance;
			}
			return bestRange;
		}

		public static T FindBestParameters<T>(Dictionary<WavelengthRange, T> parameters, double wavelength) where T : class
		{
			var range = FindBestRange(parameters.Keys, wavelength);
			return range == null ? null : parameters[range.Value];
		}

		private static bool IsInRange(double wavelength, WavelengthRange range)
		{
			return range.Min <= wavelength && wavelength <= range.Max;
		}

		private static double GetDistance(double wavelength, WavelengthRange range)
		{
			if (Double.IsInfinity(wavelength) || Double.IsInfinity(range.Min) || Double.IsInfinity(range.Max))
			{
				return Double.PositiveInfinity;
			}
			// E.g. 1550 against a range of 1300 to 1320: the midpoint is 1310, so the distance is
			// 240.
			return Math.Abs(wavelength - ((range.Min + range.Max) / 2));
		}
	}
}

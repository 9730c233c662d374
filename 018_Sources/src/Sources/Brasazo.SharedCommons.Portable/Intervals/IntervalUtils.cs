using Brasazo.SharedCommons.Miscellanea;
using System;
using System.Collections.Generic;

namespace Brasazo.SharedCommons.Intervals
{
    /// <summary>
    /// This utils class takes into account, that computer store Double numbers with some error
    /// </summary>
    public class IntervalUtils
    {
        /// <summary>
        /// This method computes evenly spaced bounds for the view,
        /// having an amount of bounds provided.
        /// </summary>
        /// <param name="l">Left bound of the view</param>
        /// <param name="r">Right bound of the view</param>
        /// <param name="count">Amount of bounds</param>
        public static IEnumerable<double> GetSegments(double l, double r, int count)
        {
            // step is the largest power of ten not above the average spacing, e.g. spacing 2 gives
            // step 1. Needs r greater than l and count of at least 2.
            var exp = Math.Floor(Math.Log10((r - l) / count)); //power of ten
            double step = Math.Pow(10, exp); //scaling step
            var len = Miscellanea.DoubleUtils.Ceiling(r, step) - Miscellanea.DoubleUtils.Floor(l, step);
            // Spacing is a whole multiple of step. With len 10, step 1 and count 5, floor(10/4)
            // gives 2.
            var newStep = step * Math.Floor(len / step / (count - 1));
            // The leftover length is split evenly so the bounds sit centred in the range.
            var gap = Miscellanea.DoubleUtils.Round((len - (newStep * (count - 1))) / 2, step);
            for (var i = 0; i < count; i++)
            {
                yield return (DoubleUtils.Floor(l, step)) + gap + newStep * i;
            }
        }
    }
}

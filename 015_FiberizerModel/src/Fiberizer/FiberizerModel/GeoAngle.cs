/*
 * Stores an angle as a sign flag plus non-negative degree, minute, second and centisecond parts,
 * and converts to and from decimal degrees. The constructors check each part's range, and decimal
 * input is split into whole centiseconds before the parts are built.
 */
using System;

namespace Brasazo.FiberizerModel.Utils
{
    public class GeoAngle
    {
        public bool IsNegative { get; }
        public int Degree { get; }
        public int Minute { get; }
        public int Second { get; }
        public int Centisecond { get; }

        /// <summary>
        /// Minute, second and centisecond stay zero and the angle is non-negative.
        /// </summary>
        public GeoAngle(int degree)
        {
            if (degree < 0 || degree > 360) throw new ArgumentException("degree must be in [0;360] range");
            Degree = degree;
        }

        public GeoAngle(int degree, int minute, int second, int centisecond, bool isNegative)
        {
            if (degree < 0 || degree > 360) throw new ArgumentException("degree must be in [0;360] range");
            if (minute < 0 || minute > 59) throw new ArgumentException("minute must be in [0;59] range");
            if (second < 0 || second > 59) throw new ArgumentException("second must be in [0;59] range");
            if (centisecond < 0 || centisecond > 99) throw new ArgumentException("centicecond must be in [0;99] range");
            IsNegative = isNegative;
            Degree = degree;
            Minute = minute;
            Second = second;
            Centisecond = centisecond;
            // The combined value is checked as well, so 360° with any nonzero minute, second or
            // centisecond is rejected.
            var decimalDegree = ToDecimal();
            if (Math.Abs(decimalDegree) < 0 || Math.Abs(decimalDegree) > 360) throw new ArgumentException("angle must be in [-360;360] range");
        }

        public static GeoAngle FromDecimal(double decimalDegree)
        {
            if (!TryGetFromDecimal(decimalDegree, out var geoAngle))
            {
                throw new FormatException("angle must be in [-360;360] range");
            }
            return geoAngle;
        }

        public static bool TryGetFromDecimal(double decimalDegree, out GeoAngle geoAngle)
        {
            geoAngle = null;
            if (decimalDegree < -360 || decimalDegree > 360) return false;
            var positiveDecimalDegree = Math.Abs(decimalDegree);
            // Rounding to the nearest centisecond (1/360000 of a degree) keeps every part an
            // integer. For example, 1.5 gives 540000, which splits into degree 1, minute 30,
            // second 0 and centisecond 0.
            var totalCentiseconds = (int)Math.Round(positiveDecimalDegree * 360000);
            var degree = totalCentiseconds / 360000;
            var minute = totalCentiseconds / 6000 % 60;
            var second = totalCentiseconds / 100 % 60;
            var centisecond = totalCentiseconds % 100;
            // The sign is carried only by the flag, so the parts come from the absolute value.
            geoAngle = new GeoAngle(degree, minute, second, centisecond, decimalDegree < 0);
            return true;
        }

        public double ToDecimal()
        {
            // The sign applies to the whole sum, not just to the degree part.
            return (Degree + Minute / 60.0 + (Second + Centisecond / 100.0) / 3600.0) * (IsNegative ? -1 : 1);
        }
    }
}

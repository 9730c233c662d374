/*
 * Static conversions between fibre length and light travel time at a given index, where delay time
 * is the round trip, twice the one-way time, plus decibel and power-ratio conversions.
 */
using System;

namespace TraceGen.Utils
{
    public class Physics
    {
        public const double LightSpeed = 299792458;

        public static double DelayTimeToDistance(double time, double refractiveIndex)
        {
            return OneWayTimeToDistance(time / 2.0, refractiveIndex);
        }

        public static double DistanceToDelayTime(double distance, double refractiveIndex)
        {
            return DistanceToOneWayTime(distance, refractiveIndex) * 2.0;
        }

        public static double OneWayTimeToDistance(double time, double refractiveIndex)
        {
            // E.g. index 1.5 and 1e-6 s give about 199.86 m.
            return LightSpeed / refractiveIndex * time;
        }

        public static double DistanceToOneWayTime(double distance, double refractiveIndex)
        {
            return distance / (LightSpeed / refractiveIndex);
        }

        public static double GroupSpeed(double refractiveIndex)
        {
            return LightSpeed / refractiveIndex;
        }

        public static double DecibelsToRatio(double decibels)
        {
            // E.g. -10 dB gives 0.1 and 3 dB about 1.995.
            return Math.Pow(10.0, decibels * 0.1);
        }

        public static double RatioToDecibels(double ratio)
        {
            // Math.Log10 yields negative infinity for 0 and NaN for negative ratios.
            return 10.0 * Math.Log10(ratio);
        }
    }
}

/*
 * Computes a standard OTDR attenuation dead zone as pulse width plus the time a low-pass-filtered
 * reflection takes to decay back near the backscatter level. The inverse search bisects the filter
 * time constant between 0 and MaxStandardOtdrDeadZoneTimeConstant until the computed dead zone
 * matches the request within a tolerance. That search assumes the dead zone grows with the time
 * constant, and clamps requests outside the reachable range to the bounds.
 */
namespace TraceGen.Utils
{
    public static class DeadZoneCalculator
    {
        internal const double MaxStandardOtdrDeadZoneTimeConstant = 4.492941906157909E-06;
        internal const double TimeConstantSearchAccuracy = 1E-10;

        public static double CalculateStandardOtdrDeadZone(double filterTimeConstant)
        {
            // Backscatter is -80 dB plus 10*log10(5e-9/1e-9), about -73 dB or a ratio of 5e-8.
            double backscatter = Physics.DecibelsToRatio(
                OtdrPhysics.GetApproximateBackscatterCoefficient(OtdrPhysics.StandardAttenuationDeadZoneMeasurementPulseWidth));
            // The pulse level is the -45 dB reflection, about 3.162e-5, on top of that
            // backscatter.
            double reflectance = Physics.DecibelsToRatio(OtdrPhysics.StandardAttenuationDeadZoneMeasurementReflectance) + backscatter;
            return CalculateDeadZone(OtdrPhysics.StandardAttenuationDeadZoneMeasurementPulseWidth, backscatter, backscatter, reflectance, filterTimeConstant);
        }

        public static double CalculateStandardOtdrDeadZone(double filterTimeConstant, double refractiveIndex)
        {
            // Halves the round-trip delay before converting to distance at the given index.
            return Physics.DelayTimeToDistance(CalculateStandardOtdrDeadZone(filterTimeConstant), refractiveIndex);
        }

        public static double FindClosestTimeConstantForStandardOtdrDeadZoneTime(double deadZone)
        {
            double deadZoneAtMinTimeConstant = CalculateStandardOtdrDeadZone(0.0);
            double deadZoneAtMaxTimeConstant = CalculateStandardOtdrDeadZone(MaxStandardOtdrDeadZoneTimeConstant);
            // The tolerance is the average dead-zone change per second of time constant times
            // 1e-10 s.
            double deadZoneAccuracy = (deadZoneAtMaxTimeConstant - deadZoneAtMinTimeConstant) / MaxStandardOtdrDeadZoneTimeConstant *
                                      TimeConstantSearchAccuracy;
            // Requests at or below the minimum dead zone map to 0, and those at or beyond the
            // maximum map to the upper bound.
            if (deadZone - deadZoneAtMinTimeConstant <= deadZoneAccuracy)
                return 0.0;
            return deadZone - deadZoneAtMaxTimeConstant >= deadZoneAccuracy ? MaxStandardOtdrDeadZoneTimeConstant : FindClosestTimeConstantForStandardOtdrDeadZone(deadZone, deadZoneAtMinTimeConstant, deadZoneAtMaxTimeConstant, 0.0, MaxStandardOtdrDeadZoneTimeConstant, deadZoneAccuracy);
        }

        public static double FindClosestTimeConstantForStandardOtdrDeadZoneDistance(double deadZone)
        {
            // Converts distance to round-trip delay with the standard index 1.496.
            return FindClosestTimeConstantForStandardOtdrDeadZoneTime(Physics.DistanceToDelayTime(deadZone,
                OtdrPhysics.StandardAttenuationDeadZoneMeasurementRefractiveIndex));
        }

        private static double FindClosestTimeConstantForStandardOtdrDeadZone(double deadZone, double minDeadZone,
                                                                             double maxDeadZone,
                                                                             double minTimeConstant,
                                                                             double maxTimeConstant,
                                                                             double deadZoneAccuracy)
        {
            double mTimeConstant = (minTimeConstant + maxTimeConstant) / 2.0;
            double deadZoneAtTimeConstant = CalculateStandardOtdrDeadZone(mTimeConstant);
            // Recurses into the half whose range holds the requested value; from a 4.49e-6 span it
            // takes roughly 16 halvings to narrow to 1e-10.
            return System.Math.Abs(deadZoneAtTimeConstant - deadZone) <= deadZoneAccuracy
                       ? mTimeConstant
                       : deadZoneAtTimeConstant < deadZone
                             ? FindClosestTimeConstantForStandardOtdrDeadZone(deadZone, deadZoneAtTimeConstant,
                                                                              maxDeadZone, mTimeConstant, maxTimeConstant,
                                                                              deadZoneAccuracy)
                             : FindClosestTimeConstantForStandardOtdrDeadZone(deadZone, minDeadZone, deadZoneAtTimeConstant,
                                                                              minTimeConstant, mTimeConstant, deadZoneAccuracy);
        }

        internal static double CalculateDeadZone(double pulseWidth, double levelBefore, double levelAfter,
                                                 double pulseLevel,
                                                 double timeConstant)
        {
            // The dead zone ends 1 dB above the after level, about 1.259 times it.
            double pulseEndLevel = levelAfter *
                                   Physics.DecibelsToRatio(1.0);
            return CalculateDeadZone(pulseWidth, levelBefore, levelAfter, pulseLevel, pulseEndLevel, timeConstant);
        }

        internal static double CalculateDeadZone(double pulseWidth, double levelBefore, double levelAfter,
                                                 double pulseLevel,
                                                 double deadZoneLevel,
                                                 double timeConstant)
        {
            var filter = new LowPassFilter { TimeConstant = timeConstant };
            // The filter first rises from levelBefore toward pulseLevel for the pulse width, and
            // the level it reaches becomes the start of a second step down to levelAfter.
            var pulseEndLevel = filter.GetFilteredStepLevel(levelBefore, pulseLevel, pulseWidth);
            var deadZone = filter.GetFilteredStepTime(pulseEndLevel, levelAfter, deadZoneLevel);
            return pulseWidth + deadZone;
        }
    }
}

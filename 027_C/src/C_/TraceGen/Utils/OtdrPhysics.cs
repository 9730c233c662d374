namespace TraceGen.Utils
{
    public static class OtdrPhysics
    {
        /// <summary>
        /// Measurement pulse width to calculate backscatter coefficient.
        /// </summary>
        public const double BackscatterCoefficientMeasurementPulseWidth = 1e-9; // s

        /// <summary>
        /// Backscatter coefficient at the measurement pulse width of standard OTDRs.
        /// </summary>
        public const double StandardBackscatterCoefficient = -80; // dB

        /// <summary>
        /// Dynamic range measurement pulse width of standard OTDRs.
        /// </summary>
        public const double StandardDynamicRangeMeasurementPulseWidth = 20e-6; // s

        /// <summary>
        /// Dynamic range measurement averaging time of standard OTDRs.
        /// </summary>
        public const double StandardDynamicRangeMeasurementAveragingTime = 180; // s

        /// <summary>
        /// Output power level difference between the fiber point immediately after a pulse and
        /// just before an end of the attenuation dead zone in a standard OTDR.
        /// </summary>
        public const double StandardAttenuationDeadZoneBackscatterDifference = 0.5; // dB

        /// <summary>
        /// Measurement pulse width to find attenuation dead zone in standard OTDRs.
        /// </summary>
        public const double StandardAttenuationDeadZoneMeasurementPulseWidth = 5e-9; // s

        /// <summary>
        /// Measurement reflectance to find attenuation dead zone in standard OTDRs.
        /// </summary>
        public const double StandardAttenuationDeadZoneMeasurementReflectance = -45; // dB

        /// <summary>
        /// Refractive index used to find attenuation dead zone in standard OTDRs.
        /// </summary>
        public const double StandardAttenuationDeadZoneMeasurementRefractiveIndex = 1.496;

        /// <summary>
        /// Ratio between the standard deviation and 98% of the normal distribution.
        /// </summary>
        public const double NormalDistribution98PercentDeviationRatio = 2.326347874041;

        public static double GetDynamicRangeGainByAveragingTime(double oldAveragingTime, double newAveragingTime)
        {
            return Physics.RatioToDecibels(newAveragingTime / oldAveragingTime) / 4.0;
        }

        public static double GetDynamicRangeGainAtAveragingTime(double averagingTime)
        {
            return GetDynamicRangeGainByAveragingTime(StandardDynamicRangeMeasurementAveragingTime, averagingTime);
        }

        public static double GetDynamicRangeGainByPulseWidth(double oldPulseWidth, double newPulseWidth)
        {
            return Physics.RatioToDecibels(newPulseWidth / oldPulseWidth) / 2.0;
        }

        public static double GetDynamicRangeGainAtPulseWidth(double pulseWidth)
        {
            return GetDynamicRangeGainByPulseWidth(StandardDynamicRangeMeasurementPulseWidth, pulseWidth);
        }

        public static double GetApproximateBackscatterCoefficient(double pulseWidth)
        {
            return StandardBackscatterCoefficient +
                Physics.RatioToDecibels(pulseWidth / BackscatterCoefficientMeasurementPulseWidth);
        }
    }
}

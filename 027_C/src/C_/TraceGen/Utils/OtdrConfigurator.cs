/*
 * Holds OTDR measurement settings with defaults and turns them into two outputs. ConfigureOtdr
 * derives the filter time constant, power limits and noise level and writes them onto an Otdr.
 * CreateMeasurementParameters builds the per-measurement parameters. Both convert the distance
 * resolution to a delay time with the same refractive index, so the filter time step used in the
 * noise calculation matches the trace sampling step; changing these settings between the two calls
 * breaks that match.
 */
namespace TraceGen.Utils
{
    public class OtdrConfigurator
    {
        public OtdrConfigurator()
        {
            MeasurementPulsePower = 1;

            OtdrMaxMeasurablePower = 0.0005;
            MeasurementPulseWidth = 100e-9;
            MeasurementAveragingTime = 1;
            MeasurementDistanceRange = 100000;
            MeasurementDistanceResolution = 10;
            MeasurementRefractiveIndex = 1.496;

            MeasurementWavelength = 1310e-9;
            OtdrDynamicRange = 60;
            OtdrAttenuationDeadZone = 4;
            SuppressGhosts = true;

            EnableIitNegativeNoise = false;
        }

        public double MeasurementPulsePower { get; set; }
        public double OtdrMaxMeasurablePower { get; set; }
        public double MeasurementPulseWidth { get; set; }
        public double MeasurementAveragingTime { get; set; }
        public double MeasurementDistanceRange { get; set; }
        public double MeasurementDistanceResolution { get; set; }
        public double MeasurementRefractiveIndex { get; set; }
        public double MeasurementWavelength { get; set; }
        public double OtdrDynamicRange { get; set; }
        public double OtdrAttenuationDeadZone { get; set; }
        public bool SuppressGhosts { get; set; }
        public bool EnableIitNegativeNoise { get; set; }
        public double? TailCoefficient { get; set; }
        public double? BeardCoefficient { get; set; }
        public double? DropCoefficient { get; set; }
        public double? PolarizationCoefficient { get; set; }

        /// <summary>
        /// Each derived value depends only on the current properties, so calling this again after
        /// changing settings fully reconfigures the Otdr.
        /// </summary>
        public void ConfigureOtdr(Otdr otdr)
        {
            double timeConstant = DeadZoneCalculator.FindClosestTimeConstantForStandardOtdrDeadZoneDistance(
                OtdrAttenuationDeadZone);
            double timeResolution = Physics.DistanceToDelayTime(
                MeasurementDistanceResolution,
                MeasurementRefractiveIndex);
            // Uses the same time constant and time step that the Otdr filter will run with; the
            // result is subtracted from the dB gain below.
            double filteredNoiseLoss = GetFilteredNoiseLoss(timeConstant, timeResolution);
            // Unit: dB.
            double dynamicRangeGain = OtdrPhysics.GetDynamicRangeGainAtAveragingTime(MeasurementAveragingTime) +
                                    OtdrPhysics.GetDynamicRangeGainAtPulseWidth(MeasurementPulseWidth) -
                                    filteredNoiseLoss;
            // The summed dynamic range in dB is doubled before the ratio conversion, so each extra
            // dB of range lowers the noise deviation below by the ratio of 2 dB.
            double noiseRatio = Physics.DecibelsToRatio((OtdrDynamicRange + dynamicRangeGain) * 2.0);
            double backscatterCoefficient = OtdrPhysics.GetApproximateBackscatterCoefficient(MeasurementPulseWidth);
            double noiseStandardDeviation = MeasurementPulsePower * Physics.DecibelsToRatio(backscatterCoefficient) / noiseRatio;
            // The minimum power lies (dynamic range + 5) * 2 dB below the maximum; with the
            // defaults that is 130 dB below 0.0005.
            double otdrMinMeasurablePower = OtdrMaxMeasurablePower / Physics.DecibelsToRatio((OtdrDynamicRange + 5) * 2.0);

            otdr.LowPassFilterTimeConstant = timeConstant;
            otdr.MaxMeasurablePower = OtdrMaxMeasurablePower;
            otdr.MinMeasurablePower = otdrMinMeasurablePower;
            otdr.NoiseStandardDeviation = noiseStandardDeviation;
            // The nullable coefficients are copied as they are, so a null here reaches the Otdr as
            // null.
            otdr.TailCoefficient = TailCoefficient;
            otdr.BeardCoefficient = BeardCoefficient;
            otdr.DropCoefficient = DropCoefficient;
            otdr.PolarizationCoefficient = PolarizationCoefficient;
        }

        public Otdr.MeasurementParameters CreateMeasurementParameters()
        {
            // PointCount truncates toward zero: the defaults give 100000 / 10 = 10000 points, and
            // a range of 105 with resolution 10 gives 10.
            return new Otdr.MeasurementParameters
            {
                PointCount = (int)(MeasurementDistanceRange / MeasurementDistanceResolution),
                PulseLength = MeasurementPulseWidth,
                PulsePower = MeasurementPulsePower,
                Resolution = Physics.DistanceToDelayTime(MeasurementDistanceResolution, MeasurementRefractiveIndex),
                Wavelength = MeasurementWavelength,
                SuppressGhosts = SuppressGhosts,
                EnableIitNegativeNoise = EnableIitNegativeNoise
            };
        }

        /// <summary>
        /// Negating and halving the dB value of the filter's noise standard deviation change ratio
        /// gives the loss in the same units as the dynamic range gain it is subtracted from.
        /// </summary>
        private static double GetFilteredNoiseLoss(double timeConstant, double timeResolution)
        {
            return -Physics.RatioToDecibels(new LowPassFilter
            {
                TimeConstant = timeConstant,
                TimeStep = timeResolution
            }.NoiseStandardDeviationChangeRatio) / 2.0;
        }
    }
}

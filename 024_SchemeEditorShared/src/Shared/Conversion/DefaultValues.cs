/*
 * Fallback values for fiber, connector and measurement parameters; V1ToV2 substitutes the fiber
 * values and Wavelength when V1 fields are null, and always uses the backscatter and refractive
 * index for measurement parameters.
 */
using System;

namespace SchemeEditorShared.Conversion
{
	public static class DefaultValues
	{
		public static readonly TimeSpan MeasurementAveragingTime = new TimeSpan(0);

		public const double Wavelength = 0.0;
		public const double FiberAttenuation = 0.183;
		public const double FiberBackscatterCoefficient = -80.0;
		public const double FiberRefractiveIndex = 1.496;
		public const double ConnectorReturnLoss = Double.PositiveInfinity;
		public const double ConnectorExcessLoss = 0;
		public const double MeasurementDistanceRange = 40.0;
		public const int MeasurementPulseWidth = 1;
		public const double MeasurementSamplingResolution = 100.0;
	}
}

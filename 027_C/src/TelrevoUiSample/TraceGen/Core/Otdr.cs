/*
 * Simulates a single-port OTDR measurement over the connected network. For each sample time it
 * asks the attached component for the returned optical power. That power is clipped by the
 * photodiode, noise is added, and the sum goes through the low-pass filter. Artefacts are then
 * applied to the linear trace, and finally each point is converted to decibels relative to the
 * maximum measurable power. The public settings forward to four replaceable parts. Dfs(DfsResult)
 * is the entry point for the network's depth-first search.
 */
using System;

namespace TraceGen
{
    public class Otdr : Component
    {
        /// <summary>
        /// One port, with default parts. Their internal setters let code in the same assembly swap
        /// in, for example, ZeroNoiseGenerator or ZeroPhotodiode.
        /// </summary>
        public Otdr() : base(1)
        {
            NoiseGenerator = new NoiseGenerator();
            LowPassFilter = new LowPassFilter();
            Photodiode = new Photodiode();
            TraceArtefactGenerator = new TraceArtefactGenerator();
        }

        internal INoiseGenerator NoiseGenerator { get; set; }

        internal ILowPassFilter LowPassFilter { get; set; }

        internal IPhotodiode Photodiode { get; set; }

        internal ITraceArtefactGenerator TraceArtefactGenerator { get; set; }

        public Port Port 
        {
            get { return Ports[0]; }
        }

        public IComponent GetConnectedComponent() => GetConnectedComponent(0);

        public double MaxMeasurablePower
        {
            // Stored on the photodiode, so the value that clips electrical power is also the 0 dB
            // reference in ToDecibels.
            get { return Photodiode.SaturationPower; }
            set { Photodiode.SaturationPower = value; }
        }

        /// <summary>
        /// Without negative noise this is the lower clamp for the decibel conversion; with negative
        /// noise it sets the scaling instead.
        /// </summary>
        public double MinMeasurablePower { get; set; }

        public double NoiseStandardDeviation
        {
            get { return NoiseGenerator.NoiseStandardDeviation; }
            set { NoiseGenerator.NoiseStandardDeviation = value; }
        }

        public double LowPassFilterTimeConstant
        {
            get { return LowPassFilter.TimeConstant; }
            set { LowPassFilter.TimeConstant = value; }
        }

        public double? TailCoefficient
        {
            get { return TraceArtefactGenerator.TailCoefficient; }
            set { TraceArtefactGenerator.TailCoefficient = value; }
        }

        public double? BeardCoefficient
        {
            get { return TraceArtefactGenerator.BeardCoefficient; }
            set { TraceArtefactGenerator.BeardCoefficient = value; }
        }

        public double? DropCoefficient
        {
            get { return TraceArtefactGenerator.DropCoefficient; }
            set { TraceArtefactGenerator.DropCoefficient = value; }
        }

        public double? PolarizationCoefficient
        {
            get { return TraceArtefactGenerator.PolarizationCoefficient; }
            set { TraceArtefactGenerator.PolarizationCoefficient = value; }
        }

        public Trace Measure(MeasurementParameters parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            // PointCount sets the trace length, and a negative count throws from the array
            // allocation.
            var trace = new Trace
            {
                Points = new double[parameters.PointCount],
                Resolution = parameters.Resolution
            };

            var pulse = new PilotPulse
            {
                Length = parameters.PulseLength,
                Power = parameters.PulsePower,
                Wavelength = parameters.Wavelength,
                SuppressGhosts = parameters.SuppressGhosts
            };

            // With nothing connected, every returned power is 0 and only noise reaches the filter.
            Port connectedPort = Port.ConnectedTo;
            IComponent connectedComponent = connectedPort?.Component;

            // The filter step is set to the sample spacing and the filter state is reset, so one
            // Measure call does not carry into the next.
            LowPassFilter.TimeStep = trace.Resolution;
            LowPassFilter.Start();
            for (var i = 0; i < trace.Points.Length; ++i)
            {
                // Sample i is taken at (i + 1)·Resolution, so the first time is Resolution and not
                // 0, which would fail the component time check. For example, Resolution 2 gives
                // times 2, 4 and 6.
                double returnedPower = connectedComponent?.GetReturnedPower(connectedPort, pulse, (i + 1) * trace.Resolution) ?? 0;
                // Clipping happens before noise is added and only the sum is filtered, so filtered
                // values can fall below 0 or rise above saturation.
                double electricalPower = LowPassFilter.Get(Photodiode.GetElectricalPower(returnedPower) + NoiseGenerator.GetNoise());
                trace.Points[i] = electricalPower;
            }

            // Artefacts are applied to the linear values, before the decibel conversion, using
            // half the resolution and half the pulse length.
            TraceArtefactGenerator.Generate(trace.Points, trace.Resolution/2, parameters.PulseLength/2);

            for (var i = 0; i < trace.Points.Length; ++i)
            {
                trace.Points[i] = ToDecibels(trace.Points[i], parameters.EnableIitNegativeNoise);
            }

            return trace;
        }

        /// <summary>
        /// The decibel value of 2, used as the slope scale for the linear segment of
        /// ToDecibelsSafe.
        /// </summary>
        private static double DecibelsOf2 = Utils.Physics.RatioToDecibels(2);

        private static double ForceWithinRange(double value, double min, double max)
        {
            return Math.Max(min, Math.Min(max, value));
        }

        /// <summary>
        /// Without negative noise, power is clamped to [minPower, maxPower] and halved in decibels
        /// relative to maxPower. So power at maxPower reads 0, and anything below minPower reads as
        /// minPower does.
        /// </summary>
        private static double ToOtdrDecibels(double power, double minPower, double maxPower, bool enableIitNegativeNoise)
        {
            if (!enableIitNegativeNoise)
            {
                power = ForceWithinRange(power, minPower, maxPower);
                return Utils.Physics.RatioToDecibels(power / maxPower) / 2;
            }
            // Scaling maps minPower to 20, into the logarithmic part of ToDecibelsSafe. The Max
            // guard keeps a zero or negative minPower from dividing by zero.
            var ratio = 20.0 / Math.Max(minPower, 1e-30);
            power *= ratio;
            maxPower *= ratio;
            double powerInDb = ToDecibelsSafe(power) / 2;
            if (power < 0)
            {
                powerInDb *= 1;
            }
            return powerInDb - (Utils.Physics.RatioToDecibels(maxPower) / 2);
        }

        /// <summary>
        /// A signed, continuous decibel mapping: beyond ±2 it takes the decibels of the magnitude
        /// and keeps the sign. Between −2 and 2 it is a straight line through 0 that meets both
        /// ends, so 1 maps to half the decibels of 2.
        /// </summary>
        private static double ToDecibelsSafe(double value)
        {
            if (value > 2)
                return Utils.Physics.RatioToDecibels(value);
            if (value < -2)
                return -Utils.Physics.RatioToDecibels(-value);
            return value / 2.0 * DecibelsOf2;
        }

        public double ToDecibels(double electricalPower, bool enableIitNegativeNoise)
        {
            return ToOtdrDecibels(electricalPower, MinMeasurablePower, MaxMeasurablePower, enableIitNegativeNoise);
        }

        /// <summary>
        /// The OTDR itself sends nothing back.
        /// </summary>
        protected override double GetReturnedPowerImpl(int inputPortIndex, PilotPulse pulse, double time)
        {
            return 0;
        }

        protected override DfsResult DfsImpl(int inputPortIndex, DfsResult start)
        {
            // A search must start from Dfs(DfsResult) below; calling either inherited Dfs overload
            // on the OTDR ends here and throws.
            throw new NotImplementedException("This method should not be called. To start DFS search, call the method without port parameter.");
        }

        /// <summary>
        /// Starts the search at the component on the OTDR's port, and returns start unchanged when
        /// nothing is connected.
        /// </summary>
        public DfsResult Dfs(DfsResult start)
        {
            Port connectedPort = Port.ConnectedTo;
            var connectedComponent = connectedPort?.Component;
            return connectedComponent?.Dfs(connectedPort, start) ?? start;
        }

        public class MeasurementParameters
        {
            public double PulseLength { get; set; }

            public double PulsePower { get; set; }

            public double Wavelength { get; set; }

            public double Resolution { get; set; }

            public int PointCount { get; set; }

            public bool EnableIitNegativeNoise { get; set; }

            /// <summary>
            /// Defaults to true, which makes Coupler skip the path back through the input port.
            /// </summary>
            public bool SuppressGhosts { get; set; } = true;
        }
    }
}

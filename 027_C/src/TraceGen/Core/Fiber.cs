/*
 * Models a two-ended fiber with per-direction attenuation and backscatter coefficients. Length is
 * in meters, since the code divides it by 1000 to get km. Each setter rebuilds two calculators,
 * one per launch end, which precompute the round-trip delay, transfer ratios and backscatter
 * scaling. GetReturnedPower picks the calculator for the input end and adds the fiber's own
 * backscatter to what the far-end neighbour returns after the round-trip delay. The depth-first
 * search adds this fiber's length, loss and weighted coefficients, marks the path as ending in a
 * fiber, and continues from the opposite end.
 */
using System;
using FiberizerShared;
using TraceGen.Utils;

namespace TraceGen
{
    public class Fiber : Component
    {
        /// <summary>
        /// Index 0 serves pulses entering at End0 and index 1 those entering at End1. Every setter
        /// rebuilds both, so neither holds outdated parameters.
        /// </summary>
        private ReturnedPowerCalculator[] _calculators = new ReturnedPowerCalculator[2];

        private double _length = 10;
        private double _refractiveIndex = 1.4;
        private double _backscatterCoefficientFromEnd0ToEnd1 = -80;
        private double _backscatterCoefficientFromEnd1ToEnd0 = -80;
        /// <summary>
        /// Loss is computed as Length times this coefficient, so it is decibels per meter: 0.000183
        /// is 0.183 per km.
        /// </summary>
        private double _attenuationCoefficientFromEnd0ToEnd1 = 0.000183;
        private double _attenuationCoefficientFromEnd1ToEnd0 = 0.000183;

        /// <summary>
        /// The calculators read End0 and End1, which exist only after the base constructor has
        /// created the ports.
        /// </summary>
        public Fiber() : base(2)
        {
            ReconstructCalculators();
        }

        public Port End0 => Ports[0];
        public Port End1 => Ports[1];
        public IComponent GetConnectedComponent0() => GetConnectedComponent(0);
        public IComponent GetConnectedComponent1() => GetConnectedComponent(1);

        public double Length
        {
            get { return _length; }
            set
            {
                // Zero, negative values and values up to double.Epsilon are refused.
                if (value <= double.Epsilon)
                {
                    throw new ArgumentException("Length must be a positive value");
                }
                _length = value;
                ReconstructCalculators();
            }
        }

        public double RefractiveIndex
        {
            get { return _refractiveIndex; }
            set
            {
                _refractiveIndex = value;
                ReconstructCalculators();
            }
        }

        public double BackscatterCoefficientFromEnd0ToEnd1
        {
            get { return _backscatterCoefficientFromEnd0ToEnd1; }
            set
            {
                _backscatterCoefficientFromEnd0ToEnd1 = value;
                ReconstructCalculators();
            }
        }

        public double BackscatterCoefficientFromEnd1ToEnd0
        {
            get { return _backscatterCoefficientFromEnd1ToEnd0; }
            set
            {
                _backscatterCoefficientFromEnd1ToEnd0 = value;
                ReconstructCalculators();
            }
        }

        /// <summary>
        /// Write-only shortcut for both directions, which rebuilds the calculators twice.
        /// </summary>
        public double BackscatterCoefficient
        {
            set
            {
                BackscatterCoefficientFromEnd0ToEnd1 = value;
                BackscatterCoefficientFromEnd1ToEnd0 = value;
            }
        }

        public double AttenuationCoefficientFromEnd0ToEnd1
        {
            get { return _attenuationCoefficientFromEnd0ToEnd1; }
            set
            {
                _attenuationCoefficientFromEnd0ToEnd1 = value;
                ReconstructCalculators();
            }
        }

        public double AttenuationCoefficientFromEnd1ToEnd0
        {
            get { return _attenuationCoefficientFromEnd1ToEnd0; }
            set
            {
                _attenuationCoefficientFromEnd1ToEnd0 = value;
                ReconstructCalculators();
            }
        }

        public double AttenuationCoefficient
        {
            set
            {
                AttenuationCoefficientFromEnd0ToEnd1 = value;
                AttenuationCoefficientFromEnd1ToEnd0 = value;
            }
        }

        protected override double GetReturnedPowerImpl(int inputPortIndex, PilotPulse pulse, double time)
        {
            // The index has already been range-checked, so it is 0 or 1 and selects the calculator
            // for that launch end.
            return _calculators[inputPortIndex].GetReturnedPower(pulse, time);
        }

        protected override DfsResult DfsImpl(int inputPortIndex, DfsResult start)
        {
            // Entering at End0 uses the End0-to-End1 coefficients; entering at End1 uses the
            // reverse ones.
            var currentAttenuationCoefficient = inputPortIndex == 0 ? AttenuationCoefficientFromEnd0ToEnd1 : AttenuationCoefficientFromEnd1ToEnd0;
            var currentBackscatterCoefficient = inputPortIndex == 0 ? BackscatterCoefficientFromEnd0ToEnd1 : BackscatterCoefficientFromEnd1ToEnd0;

            // For example, Length 10000 with attenuation 0.000183 and index 1.4 adds 10 km, adds
            // 1.83 to the loss and adds 14 to AggregateRefractiveIndex.
            var currentDfsResult = new DfsResult()
            {
                SchemeSorGenParameters = new SchemeSorGenParameters
                {
                    EndToEndLengthInKm = start.SchemeSorGenParameters.EndToEndLengthInKm + (Length / 1000),
                    EndToEndLoss = start.SchemeSorGenParameters.EndToEndLoss + Length*currentAttenuationCoefficient
                },
                AggregateBackscatterCoefficient = start.AggregateBackscatterCoefficient + (currentBackscatterCoefficient * Length / 1000),
                AggregateRefractiveIndex = start.AggregateRefractiveIndex + (RefractiveIndex * Length / 1000),
                EndsWithFiber = true
            };

            // The search continues from the neighbour on the opposite end. A path with nothing
            // beyond that end, or a neighbour that finds no further fiber, yields this result with
            // EndsWithFiber true.
            Port nextComponentInputPort = (inputPortIndex == 0 ? End1 : End0).ConnectedTo;
            return nextComponentInputPort?.Component?.Dfs(nextComponentInputPort, currentDfsResult) ?? currentDfsResult;
        }

        private void ReconstructCalculators()
        {
            _calculators[0] = new ReturnedPowerCalculator(this, End0);
            _calculators[1] = new ReturnedPowerCalculator(this, End1);
        }

        /// <summary>
        /// Holds a fixed snapshot of the fiber's parameters for one launch direction. The only live
        /// link is the far-end port, whose connection is read on each call.
        /// </summary>
        private class ReturnedPowerCalculator
        {
            private readonly Port _otherEnd;
            private readonly double _length;
            private readonly double _groupSpeed;
            private readonly double _twoWayPassTime;
            private readonly double _forwardTransferRatio;
            private readonly double _backwardTransferRatio;
            private readonly double _forwardTransferRatioPerMeter;
            private readonly double _backwardTransferRatioPerMeter;
            private readonly double _twoWayTransferRatioPerMeter;
            private readonly double _forwardBackscatterRatio;
            private readonly double _backwardBackscatterRatio;

            public ReturnedPowerCalculator(Fiber fiber, Port laserEntryPort)
            {
                _otherEnd = (laserEntryPort == fiber.End0) ? fiber.End1 : fiber.End0;
                _length = fiber.Length;
                _groupSpeed = Physics.GroupSpeed(fiber.RefractiveIndex);
                // Used as the round-trip delay over the full length: until it has passed, nothing
                // is returned from the next component.
                _twoWayPassTime = Physics.DistanceToDelayTime(_length, fiber.RefractiveIndex);

                double forwardAttenuationCoeff = (laserEntryPort == fiber.End0) ? fiber.AttenuationCoefficientFromEnd0ToEnd1 : fiber.AttenuationCoefficientFromEnd1ToEnd0;
                double backwardAttenuationCoeff = (laserEntryPort == fiber.End0) ? fiber.AttenuationCoefficientFromEnd1ToEnd0 : fiber.AttenuationCoefficientFromEnd0ToEnd1;

                // Negated decibels per meter become power ratios per meter. For example, 0.000183
                // gives about 0.999958.
                _forwardTransferRatioPerMeter = Physics.DecibelsToRatio(-forwardAttenuationCoeff);
                _backwardTransferRatioPerMeter = Physics.DecibelsToRatio(-backwardAttenuationCoeff);
                _twoWayTransferRatioPerMeter = _forwardTransferRatioPerMeter * _backwardTransferRatioPerMeter;
                // Raised to the length: the default 10 m gives about 0.99580.
                _forwardTransferRatio = Math.Pow(_forwardTransferRatioPerMeter, _length);
                _backwardTransferRatio = Math.Pow(_backwardTransferRatioPerMeter, _length);

                double forwardBackscatterCoeff = (laserEntryPort == fiber.End0) ? fiber.BackscatterCoefficientFromEnd0ToEnd1 : fiber.BackscatterCoefficientFromEnd1ToEnd0;
                double backwardBackscatterCoeff = (laserEntryPort == fiber.End0) ? fiber.BackscatterCoefficientFromEnd1ToEnd0 : fiber.BackscatterCoefficientFromEnd0ToEnd1;

                _forwardBackscatterRatio = GetBackscatterRatio(forwardBackscatterCoeff, _groupSpeed, _twoWayTransferRatioPerMeter);
                _backwardBackscatterRatio = GetBackscatterRatio(backwardBackscatterCoeff, _groupSpeed, _twoWayTransferRatioPerMeter);
            }

            public double GetReturnedPower(PilotPulse pulse, double time)
            {
                if (time <= 0)
                {
                    throw new ArgumentException("Time cannot be negative or zero");
                }

                // The fiber's own backscatter plus whatever arrives back from beyond the far end.
                var powerReturnedFromNextComponent = GetPowerReturnedFromNextComponent(pulse, time);
                var backscatteredPower = GetBackscatteredPower(pulse, time);

                return backscatteredPower + powerReturnedFromNextComponent;
            }

            private double GetPowerReturnedFromNextComponent(PilotPulse pulse, double time)
            {
                Port otherComponentInputPort = _otherEnd.ConnectedTo;
                IComponent otherComponent = otherComponentInputPort?.Component;
                // The strict check guarantees the shifted time passed on is positive, as the
                // neighbour's time check requires. A time equal to the delay plus 1 reaches the
                // neighbour as 1.
                if (time <= _twoWayPassTime || otherComponent == null)
                {
                    return 0;
                }
                // The pulse is attenuated one way before the neighbour sees it, and the
                // neighbour's answer is attenuated in the reverse direction.
                pulse.Power *= _forwardTransferRatio;
                return otherComponent.GetReturnedPower(otherComponentInputPort, pulse, time - _twoWayPassTime) * _backwardTransferRatio;
            }

            private double GetBackscatteredPower(PilotPulse pulse, double time)
            {
                // Backscatter stops once the pulse tail has made the full round trip, that is
                // after the delay plus the pulse length.
                if (time > _twoWayPassTime + pulse.Length)
                {
                    return 0;
                }
                // Only round-trip times inside both the pulse span [time − Length, time] and the
                // fiber's [0, delay] contribute. For example, time 8, pulse length 5 and delay 20
                // give the window [3, 8].
                var backscatterStart = Math.Max(0, time - pulse.Length);
                var backscatterEnd = Math.Min(time, _twoWayPassTime);
                return GetPulseIntegral(backscatterStart, backscatterEnd, pulse.Power);
            }

            /// <summary>
            /// With R the two-way ratio per meter and v the group speed, the general formula
            /// divides by R^(v·1e-9) − 1. That denominator is 0 when R is 1, so the branch returns
            /// K/1e-9, the limit of the formula as R approaches 1.
            /// </summary>
            private static double GetBackscatterRatio(double pulseBackscatterCoefficient, double groupSpeed, double twoWayTransferRatioPerMeter)
            {
                var v = groupSpeed;
                var K = Physics.DecibelsToRatio(pulseBackscatterCoefficient);
                var R = twoWayTransferRatioPerMeter;

                if (Math.Abs(R - 1.0) < double.Epsilon)
                {
                    return K / 1e-9;
                }

                return K * v * Math.Log(R) / (Math.Pow(R, v * 1e-9) - 1);
            }

            /// <summary>
            /// Integrates backscatter over round-trip times a to b. Each time t maps to depth v·t/2
            /// with two-way ratio R^(v·t/2), giving 2·K·P/(v·ln R)·(R^(v·b/2) − R^(v·a/2)). When R
            /// is 1 this reduces to K·P·(b − a).
            /// </summary>
            private double GetPulseIntegral(double timeA, double timeB, double pulsePower)
            {
                if (Math.Abs(_twoWayTransferRatioPerMeter - 1.0) > double.Epsilon)
                {
                    return 2 * _forwardBackscatterRatio * pulsePower / (_groupSpeed * Math.Log(_twoWayTransferRatioPerMeter)) *
                        (Math.Pow(_twoWayTransferRatioPerMeter, _groupSpeed * timeB / 2) - Math.Pow(_twoWayTransferRatioPerMeter, _groupSpeed * timeA / 2));
                }

                return _forwardBackscatterRatio * pulsePower * (timeB - timeA);
            }
        }
    }
}

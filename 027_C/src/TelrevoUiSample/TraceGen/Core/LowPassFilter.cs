/*
 * Implements a first-order recursive low-pass filter, y ← y + a·(x − y), where a =
 * TimeStep/(TimeStep + TimeConstant). Start must be called before a run of samples to clear the
 * state. The first Get after Start passes its input through unchanged. It also offers the
 * closed-form continuous step response and its inverse, both using TimeConstant.
 */
using System;

namespace TraceGen
{
    public class LowPassFilter : ILowPassFilter
    {
        private double _timeConstant;
        private double _timeStep;
        /// <summary>
        /// Null means no sample has arrived since Start, so the next Get begins at the input
        /// instead of rising from zero.
        /// </summary>
        private double? _previousOutput;

        public LowPassFilter()
        {
            TimeStep = 1.0;
            TimeConstant = 1.0;
        }

        public double TimeConstant
        {
            get { return _timeConstant; }
            set 
            {
                // Zero is accepted and makes the filter parameter 1, so Get then returns each
                // input unchanged.
                if (value < 0.0)
                {
                    throw new ArgumentException("TimeConstant must be a non-negative value");
                }
                _timeConstant = value;
            }
            
        }

        public double TimeStep
        {
            get { return _timeStep; }
            set
            {
                if (value <= 0.0)
                {
                    throw new ArgumentException("TimeStep must be a positive value");
                }
                _timeStep = value;
            }
        }

        public double CutoffFrequency
        {
            get { return 1 / (2.0 * Math.PI * TimeConstant); }
        }

        /// <summary>
        /// For white noise, this recursion scales the standard deviation by sqrt(a/(2 − a)). For
        /// example, a = 0.5 gives sqrt(1/3), about 0.577.
        /// </summary>
        public double NoiseStandardDeviationChangeRatio
        {
            get { return Math.Sqrt(FilterParameter / (2 - FilterParameter)); }
        }

        public void Start()
        {
            _previousOutput = null;
        }

        public double Get(double input)
        {
            if (_previousOutput.HasValue)
            {
                // With TimeStep 1 and TimeConstant 1, a is 0.5, so from a previous output of 0 an
                // input of 10 gives 5, and another 10 then gives 7.5.
                _previousOutput = _previousOutput.Value + FilterParameter * (input - _previousOutput.Value);
            }
            else
            {
                _previousOutput = input;
            }
            return _previousOutput.Value;
        }

        /// <summary>
        /// Equals stepFrom at time 0 and decays toward stepTo. For example, going from 10 to 0, one
        /// TimeConstant later the level is about 3.68.
        /// </summary>
        public double GetFilteredStepLevel(double stepFrom, double stepTo, double time)
        {
            return (stepFrom - stepTo) * Math.Exp(-time/TimeConstant) + stepTo;
        }

        /// <summary>
        /// Inverts GetFilteredStepLevel. It returns NaN when level lies outside the range between
        /// the two steps, 0 at stepFrom and infinity at stepTo. For example, from 10 to 0, level 5
        /// is reached at TimeConstant·ln 2, about 0.693·TimeConstant.
        /// </summary>
        public double GetFilteredStepTime(double stepFrom, double stepTo, double level)
        {
            if ((level - stepFrom) * (level - stepTo) > 0)
            {
                return double.NaN;
            }

            if (Math.Abs(stepFrom - level) < double.Epsilon)
            {
                return 0;
            }

            if (Math.Abs(stepTo - level) < double.Epsilon)
            {
                return double.PositiveInfinity;
            }

            return TimeConstant*Math.Log((stepFrom - stepTo)/(level - stepTo));
        }

        /// <summary>
        /// The result lies in (0, 1], and a TimeStep that is larger relative to TimeConstant makes
        /// the output follow the input faster.
        /// </summary>
        private double FilterParameter
        {
            get { return TimeStep/(TimeStep + TimeConstant); }
        }
    }
}

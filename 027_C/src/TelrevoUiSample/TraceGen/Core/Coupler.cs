/*
 * Models an N-port optical coupler whose N×N TransferRatios matrix gives, at [i, j], the power
 * ratio from port i to port j. The returned power on an input port has two parts. One is the input
 * port's own reflection while the pulse is still being emitted. The other is the sum of what each
 * connected neighbour returns, with the pulse scaled forward into that neighbour and its answer
 * scaled back. The depth-first search tries every other connected port with a usable ratio and
 * keeps the longest branch that ends in a fiber.
 */
using System;
using System.Collections.Generic;
using FiberizerShared;
using TraceGen.Utils;

namespace TraceGen
{
    public class Coupler : Component
    {
        public Coupler(int portCount) : base(portCount)
        {
            // All ratios start at 0, so a new coupler passes and reflects nothing until the matrix
            // is filled in.
            TransferRatios = new double[portCount, portCount];
        }

        public double[,] TransferRatios { get; }

        protected override double GetReturnedPowerImpl(int inputPortIndex, PilotPulse pulse, double time)
        {
            // A pulse with no power or no length returns 0 at once and skips the whole neighbour
            // recursion.
            if (pulse.Power <= 0 || pulse.Length <= 0)
            {
                return 0;
            }

            var pulseDoneEmiting = pulse.Length;
            var transferRatioSelfToSelf = TransferRatios[inputPortIndex, inputPortIndex];
            // Self reflection counts only while the pulse is still being emitted, so with pulse
            // Length 10 it contributes at time 10 but not at time 12.
            var powerReturnedFromSelf = time <= pulseDoneEmiting ? pulse.Power * transferRatioSelfToSelf : 0;

            // The local flag holds the negation. When the pulse asks to suppress ghosts, the check
            // below skips the neighbour on the input port itself. Otherwise that neighbour is
            // summed as well, using ratio [in, in] both ways.
            var suppressGhosts = !pulse.SuppressGhosts;
            var powerReturnedFromOthers = 0.0;
            for (var portIndex = 0; portIndex < Ports.Count; ++portIndex)
            {
                if (portIndex == inputPortIndex && !suppressGhosts)
                {
                    continue;
                }

                powerReturnedFromOthers += GetPowerReturnedFromOtherComponent(inputPortIndex, portIndex, pulse, time);
            }

            return powerReturnedFromSelf + powerReturnedFromOthers;
        }

        /// <summary>
        /// The pulse is scaled by [inPort, outPort] before the neighbour is asked, and the
        /// neighbour's answer is scaled by [outPort, inPort]. For example, power 10 with forward
        /// ratio 0.5 reaches the neighbour as 5, and a returned 0.8 with backward ratio 0.5 gives
        /// 0.4.
        /// </summary>
        private double GetPowerReturnedFromOtherComponent(int inPort, int outPort, PilotPulse pulse, double time)
        {
            Port otherComponentInputPort = Ports[outPort].ConnectedTo;
            IComponent otherComponent = otherComponentInputPort?.Component;
            // A port with nothing attached contributes nothing.
            if (otherComponent == null)
            {
                return 0;
            }

            var transferRatioForwards = TransferRatios[inPort, outPort];
            pulse.Power *= transferRatioForwards;
            var transferRatioBackwards = TransferRatios[outPort, inPort];
            return otherComponent.GetReturnedPower(otherComponentInputPort, pulse, time) * transferRatioBackwards;
        }

        protected override DfsResult DfsImpl(int inputPortIndex, DfsResult start)
        {
            var results = new List<DfsResult>(1);
            for (var portIndex = 0; portIndex < Ports.Count; ++portIndex)
            {
                var otherComponentInputPort = Ports[portIndex].ConnectedTo;
                IComponent otherComponent = otherComponentInputPort?.Component;
                var transferRatio = TransferRatios[inputPortIndex, portIndex];
                // Three kinds of port are never followed: the input port, an unconnected port, and
                // a port whose ratio is below 1e-6 in magnitude. This also keeps a zero ratio out
                // of the decibel conversion below.
                if (portIndex == inputPortIndex ||
                    otherComponent == null ||
                    Math.Abs(transferRatio) < 0.000001)
                {
                    continue;
                }

                // A ratio below 1 is negative in decibels, so subtracting it raises EndToEndLoss
                // for the branch.
                var transferRatioInDb = Physics.RatioToDecibels(transferRatio);

                // Length, backscatter and refractive aggregates pass through unchanged.
                // EndsWithFiber is left at its default false, so only a fiber further along can
                // set it.
                var currentDfsResult = new DfsResult()
                {
                    SchemeSorGenParameters = new SchemeSorGenParameters
                    {
                        EndToEndLengthInKm = start.SchemeSorGenParameters.EndToEndLengthInKm,
                        EndToEndLoss = start.SchemeSorGenParameters.EndToEndLoss - transferRatioInDb
                    },
                    AggregateBackscatterCoefficient = start.AggregateBackscatterCoefficient,
                    AggregateRefractiveIndex = start.AggregateRefractiveIndex
                };

                var currentResult = otherComponent.Dfs(otherComponentInputPort, currentDfsResult);

                // A branch that reaches no fiber is dropped.
                if (!currentResult.EndsWithFiber)
                {
                    continue;
                }

                results.Add(currentResult);
            }

            // With no fiber-ended branch the caller's start is returned as it was, keeping its
            // EndsWithFiber flag.
            if (results.Count == 0)
            {
                return start;
            }

            // The comparison is strict, so when two branches have equal length the first one found
            // wins.
            var maxLengthResultIndex = 0;
            var maxLength = results[0].SchemeSorGenParameters.EndToEndLengthInKm;
            for (var result = 1; result < results.Count; ++result)
            {
                var currentLength = results[result].SchemeSorGenParameters.EndToEndLengthInKm;
                if (maxLength < currentLength)
                {
                    maxLengthResultIndex = result;
                    maxLength = currentLength;
                }
            }

            return results[maxLengthResultIndex];
        }
    }
}

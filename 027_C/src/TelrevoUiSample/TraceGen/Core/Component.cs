/*
 * Base behaviour for every element of the simulated optical network: it owns a fixed set of ports,
 * each created pointing back to this component, and routes the public returned-power and
 * depth-first search calls into abstract Impl methods after checking the port and the time. A
 * caller can name the input port either by Port object or by index. A Port object is resolved by
 * reference lookup in Ports, and an index is range-checked. Both overloads reach the same Impl.
 * Neighbours are reached port to port through each Port's ConnectedTo.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace TraceGen
{
    public abstract class Component : IComponent
    {
        protected Component(int portCount)
        {
            // Zero or negative counts are refused, so every component has at least one port.
            if (portCount <= 0)
            {
                throw new ArgumentException("portCount must be > 1");
            }

            var ports = new Port[portCount];
            for (int i = 0; i < ports.Length; ++i)
            {
                ports[i] = new Port(this);
            }

            // Wrapping the array keeps callers of Ports from replacing or adding ports, so the
            // count fixed here bounds every index check below.
            Ports = new ReadOnlyCollection<Port>(ports);
        }

        public ReadOnlyCollection<Port> Ports { get; }

        public IComponent GetConnectedComponent(int port)
        {
            // An unconnected port yields null rather than throwing.
            return Ports[CheckedPortIndex(port)].ConnectedTo?.Component;
        }

        public double GetReturnedPower(Port inputPort, PilotPulse pulse, double time)
        {
            return GetReturnedPowerImpl(GetPortIndex(inputPort), pulse, CheckedTime(time));
        }

        public double GetReturnedPower(int inputPortIndex, PilotPulse pulse, double time)
        {
            return GetReturnedPowerImpl(CheckedPortIndex(inputPortIndex), pulse, CheckedTime(time));
        }

        protected abstract double GetReturnedPowerImpl(int inputPortIndex, PilotPulse pulse, double time);

        public DfsResult Dfs(Port inputPort, DfsResult start)
        {
            return DfsImpl(GetPortIndex(inputPort), start);
        }

        public DfsResult Dfs(int inputPortIndex, DfsResult start)
        {
            return DfsImpl(CheckedPortIndex(inputPortIndex), start);
        }

        protected abstract DfsResult DfsImpl(int inputPortIndex, DfsResult start);

        protected int GetPortIndex(Port port)
        {
            var portIndex = Ports.IndexOf(port);
            if (portIndex == -1)
            {
                throw new ArgumentException("Passed port does not belong to component");
            }
            return portIndex;
        }

        protected int CheckedPortIndex(int portIndex)
        {
            if (portIndex < 0 || portIndex >= Ports.Count)
            {
                throw new ArgumentOutOfRangeException("Port index out of range");
            }
            return portIndex;
        }

        /// <summary>
        /// Time is counted from the pulse launch, and only strictly positive values pass, so a time
        /// of 0 throws just as negatives do.
        /// </summary>
        protected double CheckedTime(double time)
        {
            if (time <= 0)
            {
                throw new ArgumentException("Time cannot be negative or zero");
            }
            return time;
        }
    }
}

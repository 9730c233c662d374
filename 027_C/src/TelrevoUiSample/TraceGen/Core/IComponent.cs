/*
 * Declares the operations every network element offers, plus the record that the depth-first
 * search carries along a path. The record holds summed length and loss, length-weighted
 * backscatter and refractive index, and whether the path ended in a fiber.
 */
using System.Collections.ObjectModel;
using FiberizerShared;

namespace TraceGen
{
    /// <summary>
    /// Being a struct, a DfsResult is copied on each call, so a component that returns start hands
    /// back the caller's value unchanged.
    /// </summary>
    public struct DfsResult
    {
        public bool EndsWithFiber { get; set; }
        /// <summary>
        /// Fiber adds coefficient times Length/1000 here, so these are sums weighted by km.
        /// </summary>
        public double AggregateBackscatterCoefficient { get; set; }
        public double AggregateRefractiveIndex { get; set; }
        public SchemeSorGenParameters SchemeSorGenParameters { get; set; }
    }

    public interface IComponent
    {
        ReadOnlyCollection<Port> Ports { get; }
        IComponent GetConnectedComponent(int port);

        double GetReturnedPower(Port inputPort, PilotPulse pulse, double time);
        double GetReturnedPower(int inputPortIndex, PilotPulse pulse, double time);

        DfsResult Dfs(Port inputPort, DfsResult start);
        DfsResult Dfs(int inputPortIndex, DfsResult start);
    }
}

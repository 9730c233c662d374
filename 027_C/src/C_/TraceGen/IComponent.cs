/*
 * Contract for a network component with ports: it reports the component on a port, the power it
 * returns for a pilot pulse at a time, and a Dfs pass over a DfsResult.
 */
using System.Collections.ObjectModel;

namespace TraceGen
{
    public interface IComponent
    {
        ReadOnlyCollection<Port> Ports { get; }
        IComponent GetConnectedComponent(int port);
        double GetReturnedPower(int inputPortIndex, PilotPulse pulse, double time);
        double GetReturnedPower(Port inputPort, PilotPulse pulse, double time);
        DfsResult Dfs(int inputPortIndex, DfsResult start);
        DfsResult Dfs(Port inputPort, DfsResult start);
    }
}

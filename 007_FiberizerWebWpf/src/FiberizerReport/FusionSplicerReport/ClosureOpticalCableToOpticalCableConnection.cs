/*
 * Holds one optical cable together with the list of fiber-to-fiber connections that go with it
 * inside a closure, as a plain read-only pair.
 */
using System.Collections.Generic;

namespace FiberizerWeb.ViewModels
{
    public class ClosureOpticalCableToOpticalCableConnection
    {
        public CableViewModel OpticalCableViewModel { get; private set; }

        public List<FiberToFiberConnectionViewModel> ClosureFiberToFiberConnections { get; private set; }

        /// <summary>
        /// Both arguments are stored as given, so later changes to the passed list show up through
        /// ClosureFiberToFiberConnections.
        /// </summary>
        public ClosureOpticalCableToOpticalCableConnection(CableViewModel opticalCableVm, List<FiberToFiberConnectionViewModel> closureFiberToFiberConnections)
        {
            OpticalCableViewModel = opticalCableVm;
            ClosureFiberToFiberConnections = closureFiberToFiberConnections;
        }
    }
}

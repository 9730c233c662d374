/*
 * Changes an ODF's type. Before switching the type id, it breaks each fiber-to-port connection
 * whose port index is absent from the new type or whose optical connector type differs. Initialize
 * must run first, because it sets the view model and passes it to the connection breaker.
 */
using FiberizerWeb.Abstract;
using FiberizerWeb.ViewModels;
using InventoryProj.Common.PCL.Models;
using InventoryProj.Common.PCL.Models.Types;
using InventoryProj.Common.PCL.Models.v2;
using System.Collections.Generic;
using System.Linq;

namespace FiberizerWeb.Tasks
{
    public class ChangeOdfTypeTask : IChangeOdfTypeTask
    {
        private OdfViewModel ViewModel { get; set; }
        private Odf Model => ViewModel.Odf;
        private IOdfConnectionBreaker OdfConnectionBreaker { get; }

        public ChangeOdfTypeTask(IOdfConnectionBreaker odfConnectionBreaker)
        {
            OdfConnectionBreaker = odfConnectionBreaker;
        }

        public IChangeOdfTypeTask Initialize(OdfViewModel odfViewModel)
        {
            ViewModel = odfViewModel;
            OdfConnectionBreaker.Initialize(odfViewModel);
            return this;
        }

        public void Run(OdfType newOdfType)
        {
            // Removed ports are handled first, so the join in the next step only sees ports that
            // still exist.
            BreakConnectionsIfNumberOfPortsDecreased(newOdfType);
            BreakConnectionsIfOpticalConnectorTypeIsDifferent(newOdfType);
            Model.OdfTypeId = newOdfType.Id;
        }


        private void BreakConnectionsIfNumberOfPortsDecreased(OdfType newOdfType)
        {
            // Example: if the new type has ports 1 to 8, a connection on port 12 is broken.
            var newOdfPortIndexes = new HashSet<int>(newOdfType.Ports.Select(x => x.Index));
            // The query is materialised before the breaker runs, because the breaker changes
            // FiberToPortConnections.
            Model.FiberToPortConnections
                .Where(x => !newOdfPortIndexes.Contains(x.Value.Index))
                .Select(x => x.Key)
                .ToList()
                .ForEach(OdfConnectionBreaker.BreakFiberToPortAndFiberToFiberConnection);
        }

        private void BreakConnectionsIfOpticalConnectorTypeIsDifferent(OdfType newOdfType)
        {
            // The join pairs each remaining connection with the new port that has the same index.
            var data = from odfPort in Model.FiberToPortConnections join
                       newOdfPort in newOdfType.Ports on odfPort.Value.Index equals newOdfPort.Index
                       select new
                       {
                           OldFiberToPortConnection = odfPort,
                           NewPort = newOdfPort
                       };

            // ToList is called before breaking, for the same reason: the join reads the dictionary
            // that the breaker modifies.
            data
                .Where(x => x.OldFiberToPortConnection.Value.OpticalConnectorType != x.NewPort.OpticalConnectorType)
                .ToList()
                .ForEach(x => OdfConnectionBreaker.BreakFiberToPortAndFiberToFiberConnection(x.OldFiberToPortConnection.Key));
        }
    }
}

/*
 * Removes fiber connections from one ODF model and from the ODFs linked to it. Linked ODFs are
 * looked up among the ODFs that the location view model lists as connectable. Initialize must be
 * called first, because it stores the view model and its Odf, which every other method reads.
 */
using System;
using System.Linq;
using InventoryProj.Common.PCL.Models.v2;
using InventoryProj.Common.PCL.Utils;
using FiberizerWeb.Abstract;
using FiberizerWeb.ViewModels;

namespace FiberizerWeb.Tasks
{
    public class OdfConnectionBreaker : IOdfConnectionBreaker
    {
        Odf Model { get; set; }
        OdfViewModel ViewModel { get; set; }

        public IOdfConnectionBreaker Initialize(OdfViewModel odfViewModel)
        {
            ViewModel = odfViewModel;
            Model = ViewModel.Odf;
            return this;
        }

        public void BreakFiberToPortAndFiberToFiberConnection(string sourceFiberKey)
        {
            // The port link on this ODF is dropped first, and then any fiber-to-fiber link on
            // linked ODFs is cleared.
            Model.FiberToPortConnections.Remove(sourceFiberKey);
            BreakFiberToFiberToFiberConnection(sourceFiberKey);
        }

        public void BreakFiberToFiberToFiberConnection(string sourceFiberKey)
        {
            //  BreakConnection of linked ODF
            var linkedOdf = GetOdfConnectedToFiberKey(sourceFiberKey);

            // No ODF on the fiber's cable holds this key, so there is nothing to unlink.
            if (linkedOdf == null) return;

            // The linked ODF maps the source key to the fiber on the far side, so that key is read
            // before the entry is removed.
            var linkedFiberKey = linkedOdf.FiberToFiberConnections[sourceFiberKey].FiberKey;
            linkedOdf.FiberToFiberConnections.Remove(sourceFiberKey);

            //  BreakConnection of our ODF
            var myLinkedOdf = GetOdfConnectedToFiberKey(linkedFiberKey);

            if (myLinkedOdf == null) return;

            myLinkedOdf.FiberToFiberConnections.Remove(linkedFiberKey);
        }

        /// <summary>
        /// may return null
        /// </summary>
        /// <param name="fiberKey"></param>
        /// <returns></returns>
        private Odf GetOdfConnectedToFiberKey(string fiberKey)
        {
            var opticalCableId = fiberKey.CableId();
            // Only ODFs on the fiber's cable are searched, and SingleOrDefault throws if more than
            // one of them holds the key.
            var linkedOdf = ViewModel.LocationViewModel.OdfViewModelsThatCouldBeConnectedToMe.Select(x => x.Odf).Where(odf => odf.Cable == opticalCableId).SingleOrDefault(odf => odf.FiberToFiberConnections.ContainsKey(fiberKey));
            return linkedOdf;
        }

        public Odf GetOdfConnectedToCable(Guid cableId)
        {
            // Single throws unless exactly one candidate ODF is on the given cable.
            return ViewModel.LocationViewModel.OdfViewModelsThatCouldBeConnectedToMe.Select(x => x.Odf).Single(odf => odf.Cable == cableId);
        }
    }
}

/*
 * Holds a closure's id, name, a list of cable ids and a string-keyed map of fiber-to-fiber
 * connections. InitializeFrom copies the name and the connection map from another closure and
 * leaves Id and Cables unchanged.
 */
using System;
using System.Collections.Generic;

namespace InventoryProj.Common.PCL.Models.v2 {
    // not same as ODF, contains properties more universal as name
    public class Closure {
        public int Id {
            get;
            set;
        }


        public string Name {
            get;
            set;
        }


        public List<Guid> Cables {
            get;
            private set;
        }


        /// <summary>
        /// The private setter keeps this the dictionary created in the constructor, which
        /// InitializeFrom clears and refills in place.
        /// </summary>
        public Dictionary<string, string> FiberToFiberConnections {
            get;
            private set;
        }


        public Closure() {
            Cables = new List<Guid>();
            FiberToFiberConnections = new Dictionary<string, string>();
        }


        public void InitializeFrom(Closure sourceClosure) {
            Name = sourceClosure.Name;

            // Clearing before copying drops connections the source lacks. If the source is this
            // same closure, the map ends up empty. A null source throws at the Name line.
            FiberToFiberConnections.Clear();
            foreach (var pair in sourceClosure.FiberToFiberConnections) {
                FiberToFiberConnections[pair.Key] = pair.Value;
            }
        }
    }
}

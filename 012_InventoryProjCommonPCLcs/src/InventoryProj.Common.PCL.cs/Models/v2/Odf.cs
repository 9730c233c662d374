/*
 * Describes one ODF instance: its id, its name, the Guid of its OdfType and an optional cable
 * Guid. Two string-keyed maps link fibers to ports and fibers to other fibers with connector
 * types. InitializeFrom copies the name, the type id and both maps from a source and leaves Id and
 * Cable alone.
 */
using System;
using System.Collections.Generic;

namespace InventoryProj.Common.PCL.Models.v2 {
    public class Odf {
        public int Id {
            get;
            set;
        }


        public string Name {
            get;
            set;
        }


        public Guid OdfTypeId {
            get;
            set;
        }


        public Guid? Cable {
            get;
            set;
        }


        public Dictionary<string, Port> FiberToPortConnections {
            get;
            private set;
        }


        public Dictionary<string, FiberAndConnectorType> FiberToFiberConnections {
            get;
            private set;
        }


        public Odf() {
            FiberToPortConnections = new Dictionary<string, Port>();
            FiberToFiberConnections = new Dictionary<string, FiberAndConnectorType>();
        }


        /// <summary>
        /// A null source throws at the first line. Passing this same ODF empties both maps, because
        /// each map is cleared before its loop reads it.
        /// </summary>
        public void InitializeFrom(Odf sourceOdf) {
            Name = sourceOdf.Name;
            OdfTypeId = sourceOdf.OdfTypeId;

            // Entries are copied by reference, so the Port and FiberAndConnectorType objects stay
            // shared with the source, and changing one changes both.
            FiberToPortConnections.Clear();
            foreach (var pair in sourceOdf.FiberToPortConnections) {
                FiberToPortConnections[pair.Key] = pair.Value;
            }

            FiberToFiberConnections.Clear();
            foreach (var pair in sourceOdf.FiberToFiberConnections) {
                FiberToFiberConnections[pair.Key] = pair.Value;
            }
        }
    }
}

/*
 * Defines an ODF template with an id, a name, a default connector type and a port list that
 * Initialize builds. Equality checks the id and then the ports pairwise in order. It ignores Name
 * and DefaultOpticalConnectorType.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace InventoryProj.Common.PCL.Models.Types {
    public class OdfType {
        public Guid Id {
            get;
            set;
        }
        
        public string Name {
            get;
            set;
        }

        
        public List<Port> Ports {
            get;
            set;
        }

        public OpticalConnectorType DefaultOpticalConnectorType {
            get;
            set;
        }

        /// <summary>
        /// Ports starts as null, so this throws until Initialize or the setter assigns a list.
        /// Equals calls it on both sides.
        /// </summary>
        public int NumberOfPorts => Ports.Count;


        /// <summary>
        /// Replaces Ports with portCount new ports, all using the current
        /// DefaultOpticalConnectorType, so set that first. For example, 3 gives indices 0, 1 and 2.
        /// A negative count throws from Enumerable.Range, and the method returns this for chaining.
        /// </summary>
        public OdfType Initialize(int portCount) {
            Ports = Enumerable.Range(0, portCount)
                .Select((x, y) => new Port {Index = y, OpticalConnectorType = DefaultOpticalConnectorType})
                .ToList();

            return this;
        }

        public override bool Equals(object obj) {
            var other = obj as OdfType;

            if (other == null) {
                return false;
            }

            if (Id != other.Id) {
                return false;
            }

            // Zip stops at the shorter list, so without this count check a template with extra
            // ports could compare equal.
            if (NumberOfPorts != other.NumberOfPorts) {
                return false;
            }

            return Ports.Zip(other.Ports, (x, y) => x.Equals(y)).All(x => x);
        }
    }
}

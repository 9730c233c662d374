/*
 * Describes one port by its index and optical connector type. The connector type goes through a
 * custom JSON converter. The text form is the index followed by the type's display name, and
 * equality compares both fields.
 */
using System;
using InventoryProj.Common.PCL.Infrastructure;
using Newtonsoft.Json;
using Fiberizer.Common;

namespace InventoryProj.Common.PCL.Models {
    public class Port {
        public Int32 Index {
            get;
            set;
        }

        #region OpticalConnectorType

        [JsonConverter(typeof(OpticalConnectorTypeJsonConverter))]
        public OpticalConnectorType OpticalConnectorType {
            get;
            set;
        }

        #endregion

        /// <summary>
        /// Builds the index, a space, then whatever GetDisplayNameValue returns for the connector
        /// type.
        /// </summary>
        public override String ToString() {
            return Index + " " + this.OpticalConnectorType.GetDisplayNameValue();
        }


        /// <summary>
        /// A null or non-Port argument gives false. Otherwise both the index and the connector type
        /// must match.
        /// </summary>
        public override bool Equals(object obj) {
            var port = obj as Port;
            if (port == null) {
                return false;
            }

            if (Index != port.Index) {
                return false;
            }

            return OpticalConnectorType == port.OpticalConnectorType;
        }
    }
}

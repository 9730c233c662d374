/*
 * Pairs a fiber key with a connector type key, both plain strings in the formats noted below, with
 * no logic of its own.
 */
namespace InventoryProj.Common.PCL.Models {
    public class FiberAndConnectorType {
        // Format f_module_fiber
        public string FiberKey {
            get;
            set;
        }


        // Format ConnectorType_Vesion
        public string ConnectorTypeKey {
            get;
            set;
        }
    }
}

/*
 * Plain fiber record with an int id and an optional color, no behavior.
 */
using InventoryProj.Common.PCL.Models.Portable;

namespace InventoryProj.Common.PCL.Models.v2 {
    internal class Fiber {
        public int Id {
            get;
            set;
        }
        
        public PortableColor? Color {
            get;
            set;
        }
    }
}

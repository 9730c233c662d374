/*
 * Module with an id, an optional color and a fiber list that the constructor creates.
 */
using System.Collections.Generic;
using InventoryProj.Common.PCL.Models.Portable;

namespace InventoryProj.Common.PCL.Models.v2 {
    internal class Module {
        public int Id {
            get;
            set;
        }

        public PortableColor? Color {
            get;
            set;
        }


        public List<Fiber> Fibers {
            get;
            private set;
        }


        public Module() {
            Fibers = new List<Fiber>();
        }


        /// <summary>
        /// Appends any number of fibers in argument order and returns this, so calls like
        /// m.Fiber(a, b).Fiber(c) chain.
        /// </summary>
        public Module Fiber(params Fiber[] newFibers) {
            Fibers.AddRange(newFibers);
            return this;
        }
    }
}

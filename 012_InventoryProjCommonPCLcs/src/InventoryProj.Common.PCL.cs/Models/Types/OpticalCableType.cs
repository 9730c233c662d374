/*
 * Models a cable type as a tree: the cable holds modules, and each module holds fibers. Each level
 * has an int id and an optional color. The Add methods append to lists that the constructors
 * create and return the owner, so calls can be chained. Equality works bottom up. A fiber matches
 * on its id alone, a module on its id and its fibers in order, and a cable on its id and its
 * modules in order. Name, colors and FiberType never take part in equality.
 */
using System.Collections.Generic;
using System.Linq;
using InventoryProj.Common.PCL.Models.Portable;

namespace InventoryProj.Common.PCL.Models.Types {
    internal class OpticalCableType {
        public int Id {
            get;
            set;
        }

        public string Name {
            get;
            set;
        }

        /// <summary>
        /// Null can be mapped to and from the transparent color with DefaultForNull and ToNullable
        /// in PortableColorExtensions.
        /// </summary>
        public PortableColor? Color {
            get;
            set;
        }

        public string FiberType {
            get;
            set;
        }

        /// <summary>
        /// The private setter keeps this the one list created in the constructor. Callers can still
        /// add to it through AddModule, AddModules or the list itself.
        /// </summary>
        public List<Module> Modules {
            get;
            private set;
        }


        public OpticalCableType() {
            Modules = new List<Module>();
        }


        public OpticalCableType AddModule(Module newModule) {
            Modules.Add(newModule);
            return this;
        }


        /// <summary>
        /// Appends the modules in the order given. A null sequence makes AddRange throw.
        /// </summary>
        public OpticalCableType AddModules(IEnumerable<Module> newModules) {
            Modules.AddRange(newModules);
            return this;
        }


        public override bool Equals(object obj) {
            var type = obj as OpticalCableType;

            if (type == null) {
                return false;
            }

            if (Id != type.Id) {
                return false;
            }
            
            // Zip stops at the shorter list, so this count check keeps a cable with extra trailing
            // modules from comparing equal.
            if (Modules.Count != type.Modules.Count) {
                return false;
            }

            // Order matters: the same modules in a different order make the cables unequal.
            return Modules.Zip(type.Modules, (x, y) => x.Equals(y)).All(x => x);
        }

        /// <summary>
        /// A nested module that groups fibers under one id and color. Its equality compares the id
        /// and then the fibers pairwise.
        /// </summary>
        public class Module {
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


            /// <summary>
            /// Creates the fiber list up front so AddFiber and AddFibers never meet a null list.
            /// </summary>
            public Module() {
                Fibers = new List<Fiber>();
            }


            public Module AddFiber(Fiber newFiber) {
                Fibers.Add(newFiber);
                return this;
            }


            public Module AddFibers(IEnumerable<Fiber> newFibers) {
                Fibers.AddRange(newFibers);
                return this;
            }
            
            
            public override bool Equals(object obj) {
                var type = obj as Module;

                if (type == null) {
                    return false;
                }

                if (Id != type.Id) {
                    return false;
                }

                // The count check comes first for the same reason as in the cable: Zip alone
                // ignores extra fibers.
                if (Fibers.Count != type.Fibers.Count) {
                    return false;
                }

                return Fibers.Zip(type.Fibers, (x, y) => x.Equals(y)).All(x => x);
            }
        }


        /// <summary>
        /// A nested fiber identified only by its Id. Color is carried along but plays no part in
        /// equality.
        /// </summary>
        public class Fiber {
            public int Id {
                get;
                set;
            }

            public PortableColor? Color {
                get;
                set;
            }


            public override bool Equals(object obj) {
                var type = obj as Fiber;

                if (type == null) {
                    return false;
                }

                // Two fibers with the same id but different colors compare equal.
                return Id == type.Id;
            }
        }
    }
}

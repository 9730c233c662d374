/*
 * Value type for a 2D point with double X and Y. Its equality compares both coordinates and its
 * hash mixes them.
 */
namespace InventoryProj.Common.PCL.Models.Portable {
    public struct PortablePoint {
        public double X {
            get;
            set;
        }


        public double Y {
            get;
            set;
        }


        /// <summary>
        /// Uses double.Equals rather than ==, so two NaN coordinates count as equal.
        /// </summary>
        public bool Equals(PortablePoint other) {
            return X.Equals(other.X) && Y.Equals(other.Y);
        }


        public override int GetHashCode() {
            var hash = X.GetHashCode();
            // Multiplying by 397 before the XOR makes the hash depend on order, so (1,2) and (2,1)
            // usually hash differently.
            hash = (hash*397) ^ Y.GetHashCode();
            return hash;
        }


        public override bool Equals(object obj) {
            if (obj == null) {
                return false;
            }

            return obj is PortablePoint && Equals((PortablePoint) obj);
        }
    }
}

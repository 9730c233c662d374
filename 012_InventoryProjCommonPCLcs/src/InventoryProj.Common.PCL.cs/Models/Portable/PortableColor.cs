/*
 * Holds a color as alpha, red, green and blue bytes, built from a hex string and compared by
 * value; equality and hash both use all four channels.
 */
using System;
using System.Linq;

namespace InventoryProj.Common.PCL.Models.Portable {
    public struct PortableColor : IEquatable<PortableColor> {
        public byte A {
            get;
            set;
        }

        public byte R {
            get;
            set;
        }

        public byte G {
            get;
            set;
        }

        public byte B {
            get;
            set;
        }


        public bool Equals(PortableColor other) {
            return A == other.A && R == other.R && G == other.G && B == other.B;
        }


        /// <summary>
        /// Reads each pair of hex digits as one byte. With six digits, alpha becomes 255, so
        /// "#FF8000" gives A=255, R=255, G=128, B=0. With eight digits, the first pair is alpha.
        /// </summary>
        public PortableColor(string color) : this() {
            var trimmedColor = color.TrimStart('#');
            var bytes = Enumerable.Range(0, trimmedColor.Length).Where(x => x%2 == 0)
                .Select(x => Convert.ToByte(trimmedColor.Substring(x, 2), 16)).ToArray();
            if (bytes.Length == 3) {
                bytes = new byte[] {255}.Concat(bytes).ToArray();
            }
            A = bytes[0];
            R = bytes[1];
            G = bytes[2];
            B = bytes[3];
        }


        public override int GetHashCode() {
            // Mixes the channels in A, R, G, B order, using multiplier 397 and XOR.
            return (((A.GetHashCode()*397)^R.GetHashCode())*397 ^ G.GetHashCode())*397 ^B.GetHashCode();
        }


        public override bool Equals(object obj) {
            if (obj == null) {
                return false;
            }

            return obj is PortableColor && Equals((PortableColor) obj);
        }
    }
}

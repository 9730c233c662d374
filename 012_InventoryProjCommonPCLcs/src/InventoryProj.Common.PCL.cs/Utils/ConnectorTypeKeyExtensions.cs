/*
 * Splits and builds keys made of parts joined by underscores.
 */
using System;
using System.Globalization;

namespace InventoryProj.Common.PCL.Utils {
    public static class ConnectorTypeKeyExtensions {
        public static String FirstPart(this String connectorTypeKey) {
            // For example, "ScUpc_2" gives "ScUpc". A string with no underscore comes back whole.
            return connectorTypeKey.Split('_')[0];
        }


        public static Int32 SecondPart(this String connectorTypeKey) {
            // "ScUpc_2" gives 2, and "A_1_2" also gives only the 1. With no underscore, indexing
            // throws IndexOutOfRangeException, and non-numeric text throws FormatException.
            return Convert.ToInt32(connectorTypeKey.Split('_')[1]);
        }


        private static String ToString(Int32 value) {
            return value.ToString(CultureInfo.InvariantCulture);
        }


        /// <summary>
        /// BuildKey("ScUpc", "2") gives "ScUpc_2", the inverse of the two parts above.
        /// </summary>
        public static String BuildKey(params String[] parts) {
            return string.Join("_", parts);
        }
    }
}

/*
 * Builds and parses fiber keys: a cable GUID, a module number and a fiber number joined by
 * underscores. The parsers split on that underscore and read each part by position. This works
 * because a GUID's default text uses hyphens, not underscores.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace InventoryProj.Common.PCL.Utils {
    public static class FiberKeyExtensions {
        public const string DELIM = "_";
        public const Char DELIM_CHAR = '_';

        public static String FiberKey(this Guid cableId, int fiberModuleId, int fiberId) {
            return new StringBuilder()
                .Append(cableId)
                .Append(DELIM)
                .Append(fiberModuleId)
                .Append(DELIM)
                .Append(fiberId)
                .ToString();
        }


        /// <summary>
        /// Takes the first segment, which ToGuid parses and which must be a valid GUID.
        /// </summary>
        public static Guid CableId(this String fiberKey) {
            return ToGuid(fiberKey.Split(DELIM_CHAR).First());
        }


        public static Int32 Module(this String fiberKey) {
            return ToInt(fiberKey.Split(DELIM_CHAR).Skip(1).First());
        }


        /// <summary>
        /// For a key ending "_2_5", Module gives 2 and Fiber gives 5.
        /// </summary>
        public static Int32 Fiber(this String fiberKey) {
            return ToInt(fiberKey.Split(DELIM_CHAR).Skip(2).First());
        }

        /// <summary>
        /// The list must hold a boxed Guid, then two boxed Int32 values, in that order, or the
        /// casts throw.
        /// </summary>
        public static string FiberKey(this List<object> parts) {
            return FiberKey((Guid) parts[0], (Int32) parts[1], (Int32) parts[2]);
        }

        private static Int32 ToInt(String value) {
            return Convert.ToInt32(value);
        }


        private static Guid ToGuid(String value) {
            return Guid.Parse(value);
        }


        private static String ToString(Int32 value) {
            return value.ToString(CultureInfo.InvariantCulture);
        }
    }
}

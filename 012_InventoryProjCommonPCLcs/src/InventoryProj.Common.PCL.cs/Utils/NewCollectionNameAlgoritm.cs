using System;
using System.Collections.Generic;
using System.Linq;

namespace InventoryProj.Common.PCL.Utils {
    public static class NewCollectionNameAlgoritm {
        /// <summary>
        /// Generates new name of collection(name of odf, cable, closure, project,...) for initial name of collection
        /// and already used names.
        /// For e.g.: initialName = "process" alreadyUsedNames = {"process", "00process"} => "process (1)" will be generated
        /// </summary>
        /// <remarks>
        /// Names are case insensitive because it is expected to use such collections on both platform - windows phone and windows
        /// </remarks>
        public static string GenerateNewName(this string initialName, List<string> alreadyUsedNames, bool autoAdd = false) {
            if (!initialName.IsNameUsed(alreadyUsedNames)) {
                if (autoAdd) {
                    alreadyUsedNames.Add(initialName);
                }

                return initialName;
            }

            // 32767 is higher then maximum amount of characters for file name on Windows
            var result = Enumerable
                .Range(1, 32767)
                .Select(i => string.Format("{0} ({1})", initialName, i))
                .FirstOrDefault(n => !alreadyUsedNames.Any(n.EqualsOnWindows));

            if (autoAdd) {
                alreadyUsedNames.Add(result);
            }

            return result;
        }


        public static bool IsNameUsed(this string name, List<string> alreadyUsedNames) {
            return alreadyUsedNames.Any(name.EqualsOnWindows);
        }


        public static bool EqualsOnWindows(this string first, string second) {
            return string.Compare(first, second, StringComparison.OrdinalIgnoreCase) == 0;
        }
    }
}

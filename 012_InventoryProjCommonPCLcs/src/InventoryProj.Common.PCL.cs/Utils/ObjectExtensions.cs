/*
 * Reads a named property by reflection and unboxes it to int. A missing property or a non-int
 * value throws.
 */
namespace InventoryProj.Common.PCL.Utils {
    public static class ObjectExtensions {
        public static int GetIntProperty(this object obj, string propertyName) {
            return (int) (obj.GetType().GetProperty(propertyName).GetValue(obj, null));
        }
    }
}

/*
 * Contract for finding unused integer keys, either every free one or the next free key of a
 * dictionary.
 */
using System.Collections.Generic;

namespace InventoryProj.Common.PCL.Abstract {
    public interface IFreeKeyFinder {
        IEnumerable<int> FreeKeys(IEnumerable<int> keys);
        int NextKey<T>(IDictionary<int, T> dictionary);
    }
}

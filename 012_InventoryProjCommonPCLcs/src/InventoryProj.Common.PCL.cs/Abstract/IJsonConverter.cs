/*
 * Contract to turn an object into a string and a string back into a requested type.
 */
using System;

namespace InventoryProj.Common.PCL.Abstract {
    public interface IJsonConverter {
        String Serialize(object obj);
        T Deserialize<T>(string json);
    }
}

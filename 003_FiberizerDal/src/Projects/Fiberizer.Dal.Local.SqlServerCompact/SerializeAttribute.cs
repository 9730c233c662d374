using System;

namespace InventoryProj.Common.PCL
{
    /// <summary>
    /// The place of a report setting among the serialized ones.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class SerializeAttribute : Attribute
    {
        public int Order { get; set; }
    }
}

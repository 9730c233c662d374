using System.Collections.Generic;

namespace RtuApi.Shared.Models
{
    /// <summary>
    /// API collection wrapper model.
    /// </summary>
    /// <typeparam name="T">Item model type.</typeparam>
    public class RtuApiCollectionWrapper<T>
    {
        /// <summary>
        /// Gets or sets item collection.
        /// </summary>
        public List<T> Items { get; set; }

        /// <summary>
        /// Gets or sets offset.
        /// </summary>
        public int Offset { get; set; }

        /// <summary>
        /// Gets or sets total items.
        /// </summary>
        public int Total { get; set; }
    }
}

using System;

namespace RtuApi.Shared.Models
{
    /// <summary>
    /// API RTU reference model.
    /// </summary>
    public class ApiRtuReference
    {
        /// <summary>
        /// Gets or sets reference set.
        /// </summary>
        public DateTime? Set { get; set; }
    }
}

using System;

namespace RtuApi.Shared.Models
{
    /// <summary>
    /// API measurement model.
    /// </summary>
    public class ApiMeasurement
    {
        /// <summary>
        /// Gets or sets measurement ID.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets measurement status.
        /// </summary>
        public ApiMeasurementStatus Status { get; set; }

        /// <summary>
        /// Gets or sets extended error description.
        /// </summary>
        public string ExtendedStatus { get; set; }
    }
}

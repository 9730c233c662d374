using System;

namespace RtuApi.Shared.Models
{
    /// <summary>
    /// API request model.
    /// </summary>
    public class ApiMeasurementRequest
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ApiMeasurementRequest"/> class.
        /// </summary>
        public ApiMeasurementRequest()
        {
            Port = 0;
        }

        /// <summary>
        /// Gets or sets request unique identifier.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets port to measure.
        /// </summary>
        public int? Port { get; set; }

        /// <summary>
        /// Gets or sets OTDR parameters.
        /// </summary>
        public OtdrParameters OtdrParameters { get; set; }
    }
}

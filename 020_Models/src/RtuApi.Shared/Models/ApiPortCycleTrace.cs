namespace RtuApi.Shared.Models
{
    /// <summary>
    /// API RTU port cycle trace.
    /// </summary>
    public class ApiPortCycleTrace
    {
        /// <summary>
        /// Gets or sets trace data.
        /// </summary>
        public string Data { get; set; }

        /// <summary>
        /// Gets or sets trace data encoding.
        /// </summary>
        public string Encoding { get; set; }
    }
}

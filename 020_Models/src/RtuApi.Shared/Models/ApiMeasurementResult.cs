namespace RtuApi.Shared.Models
{
    /// <summary>
    /// API result model.
    /// </summary>
    public class ApiMeasurementResult
    {
        /// <summary>
        /// Gets or sets measured trace.
        /// </summary>
        public byte[] Data { get; set; }

        /// <summary>
        /// Gets or sets trace filename.
        /// </summary>
        public string FileName { get; set; }
    }
}

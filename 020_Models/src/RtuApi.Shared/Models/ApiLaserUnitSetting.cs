using System.Collections.Generic;

namespace RtuApi.Shared.Models
{
    /// <summary>
    /// Represents laser unit settings.
    /// </summary>
    public class ApiLaserUnitSetting
    {
        /// <summary>
        /// Gets or sets distance range.
        /// </summary>
        public string DistanceRange { get; set; }

        /// <summary>
        /// Gets or sets pulse durations.
        /// </summary>
        public List<string> PulseDurations { get; set; }

        /// <summary>
        /// Gets or sets resolutions.
        /// </summary>
        public List<string> Resolutions { get; set; }

        /// <summary>
        /// Gets or sets averaging times.
        /// </summary>
        public List<string> AveragingTimes { get; set; }
    }
}

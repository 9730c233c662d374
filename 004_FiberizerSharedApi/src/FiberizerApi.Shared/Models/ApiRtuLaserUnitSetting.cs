/*
 * Allowed pulse durations, resolutions and averaging times, as strings.
 */
using System.Collections.Generic;

namespace FiberizerApi.Shared.Models
{
    public class ApiRtuLaserUnitSetting
    {
        public List<string> PulseDurations { get; set; }

        public List<string> Resolutions { get; set; }

        public List<string> AveragingTimes { get; set; }
    }
}

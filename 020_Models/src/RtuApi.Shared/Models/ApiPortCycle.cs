using System;

namespace RtuApi.Shared.Models
{
    /// <summary>
    /// API RTU port cycle model.
    /// </summary>
    public class ApiPortCycle
    {
        /// <summary>
        /// Gets or sets ID.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets repeat period (days).
        /// </summary>
        public int Period { get; set; }

        /// <summary>
        /// Gets or sets state.
        /// </summary>
        public string State { get; set; }

        /// <summary>
        /// Gets or sets base SOR file ID.
        /// </summary>
        public Guid? BaseSorFileId { get; set; }

        /// <summary>
        /// Gets or sets reference model.
        /// </summary>
        public ApiRtuReference Reference { get; set; }

        /// <summary>
        /// Gets or sets last passed measurement summary.
        /// </summary>
        public ApiPortCycleStatus LastPassed { get; set; }

        /// <summary>
        /// Gets or sets last failed measurement summary.
        /// </summary>
        public ApiPortCycleStatus LastFailed { get; set; }
    }
}

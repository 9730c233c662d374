using System.Collections.Generic;

namespace RtuApi.Shared.Models
{
    /// <summary>
    /// API OTDR model.
    /// </summary>
    public class ApiOtdr
    {
        /// <summary>
        /// Gets or sets mainframe ID.
        /// </summary>
        public string MainframeId { get; set; }

        /// <summary>
        /// Gets or sets optical module serial number.
        /// </summary>
        public string OpticalModuleSerialNumber { get; set; }

        /// <summary>
        /// Gets or sets laser units.
        /// </summary>
        public List<ApiLaserUnit> LaserUnits { get; set; }
    }
}

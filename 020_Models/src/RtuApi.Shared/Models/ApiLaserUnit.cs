using System.Collections.Generic;

namespace RtuApi.Shared.Models
{
    /// <summary>
    /// Represents laser unit.
    /// </summary>
    public class ApiLaserUnit
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ApiLaserUnit"/> class.
        /// </summary>
        public ApiLaserUnit()
        {
        }

        /// <summary>
        /// Gets or sets laser unit name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets laser unit settings.
        /// </summary>
        public List<ApiLaserUnitSetting> Settings { get; set; }
    }
}

using System.Collections.Generic;
using Newtonsoft.Json;

namespace RtuApi.Shared.Models
{
    /// <summary>
    /// API RTU summary model.
    /// </summary>
    public class ApiRtuSummary
    {
        /// <summary>
        /// Gets or sets state.
        /// </summary>
        public string State { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether OTAU is active.
        /// </summary>
        public bool UseOtau { get; set; }

        /// <summary>
        /// Gets or sets RTU ports.
        /// </summary>
        [JsonProperty(PropertyName = "Ports")]
        public RtuApiCollectionWrapper<ApiPort> PortsItems { get; set; }

        /// <summary>
        /// Gets items.
        /// </summary>
        [JsonIgnore]
        public List<ApiPort> Ports
        {
            get
            {
                return PortsItems.Items;
            }
        }
    }
}

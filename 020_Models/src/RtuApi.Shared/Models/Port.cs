using Newtonsoft.Json;

namespace RtuApi.Shared.Models
{
    /// <summary>
    /// API RTU port model.
    /// </summary>
    public class ApiPort
    {
        /// <summary>
        /// Gets or sets state.
        /// </summary>
        public string State { get; set; }

        /// <summary>
        /// Gets or sets port cycles.
        /// </summary>
        [JsonProperty(PropertyName = "Cycles")]
        public RtuApiCollectionWrapper<ApiPortCycle> CyclesItems { get; set; }

        /// <summary>
        /// Gets items.
        /// </summary>
        [JsonIgnore]
        public System.Collections.Generic.List<ApiPortCycle> Cycles
        {
            get
            {
                return CyclesItems.Items;
            }

            set
            {
                if (CyclesItems == null)
                {
                    CyclesItems = new RtuApiCollectionWrapper<ApiPortCycle>();
                }

                CyclesItems.Items = value;
            }
        }
    }
}

using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RtuApi.Shared.Models
{
    /// <summary>
    /// API RTU port cycle status model.
    /// </summary>
    public class ApiPortCycleStatus
    {
        /// <summary>
        /// Gets or sets result.
        /// </summary>
        public string Result { get; set; }

        /// <summary>
        /// Gets or sets type.
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets measurement start.
        /// </summary>
        public DateTime Started { get; set; }

        /// <summary>
        /// Gets or sets traces.
        /// </summary>
        [JsonProperty("Traces")]
        public RtuApiCollectionWrapper<ApiPortCycleTrace> TracesItems { get; set; }

        /// <summary>
        /// Gets items.
        /// </summary>
        [JsonIgnore]
        public List<ApiPortCycleTrace> Traces
        {
            // JsonIgnore keeps this out of serialization, so only the wrapped "Traces" object is
            // read and written.
            get
            {
                // Returns the wrapper's own list, not a copy, and throws NullReferenceException
                // when TracesItems is null, such as when the JSON has no Traces field.
                return TracesItems.Items;
            }
        }
    }
}

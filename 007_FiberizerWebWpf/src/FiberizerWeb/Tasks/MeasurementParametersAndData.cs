/*
 * Carries the SOR name, OTDR id and measurement parameter sets produced by parameter
 * configuration.
 */
using System;

namespace FiberizerWeb.Tasks {
    public class MeasurementParametersAndData {
		public string SorName { get; set; }
        public Guid OtdrId { get; set; }
        public FiberizerWeb.LorvarelService.MeasurementParameters[] MeasurementParametersCollection { get; set; }
    }
}

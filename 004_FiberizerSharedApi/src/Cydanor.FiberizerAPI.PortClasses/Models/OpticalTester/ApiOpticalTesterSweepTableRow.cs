/*
 * One channel reading in a sweep table; Newtonsoft.Json maps each measured value to a snake_case
 * JSON name that includes its unit, such as loss_dB.
 */
using Newtonsoft.Json;

namespace FiberizerApi.Shared.Models.OpticalTester
{
    public class ApiOpticalTesterSweepTableRow
    {
        /// <summary>
        /// Only the budget is nullable; the other measured values default to 0 when absent.
        /// </summary>
        [JsonProperty("budget_dB")]
        public double? BudgetDb { get; set; }
        public int ChannelIndex { get; set; }
        public string ChannelName { get; set; }
        public string Comment { set; get; }
        public string DateTime { set; get; }

        [JsonProperty("frequency_THz")]
        public double FrequencyThz { set; get; }

        [JsonProperty("loss_dB")]
        public double LossDb { set; get; }

        [JsonProperty("power_dBm")]
        public double PowerDbm { set; get; }

        [JsonProperty("reference_dBm")]
        public double ReferenceDbm { set; get; }

        [JsonProperty("wavelength_nm")]
        public double WavelengthNm { set; get; }
    }
}

using System.Globalization;
using Brasazo.SorExaminer.OtdrDataFormat;

namespace Brasazo.OtdrDataFormat.OtdrDataFormat
{
    /// <summary>Service values of the measurement kept by our devices in the IIT parameters block.</summary>
    public class HiddenSorDataInfo
    {
        public double SNR { get; set; }
        public string TemperatureDegree { get; set; }
        public string PowerOffset { get; set; }
        public string ZeroNoise { get; set; }
        public string ApdPwmTune { get; set; }
        public string LinearFactor { get; set; }
    }

    public static class HiddenSorDataInfoExt
    {
        /// <summary>The values the IIT parameters block holds: the SNR and the temperature (°C).</summary>
        public static HiddenSorDataInfo DeserializeHiddenSorDataInfo(this OtdrDataKnownBlocks blocks)
        {
            var p = blocks.IitParameters;
            return new HiddenSorDataInfo
            {
                SNR = p.Snr,
                TemperatureDegree = p.TemperatureK == 0 ? null : (p.TemperatureK - 273.15).ToString("F1", CultureInfo.InvariantCulture)
            };
        }
    }
}

/*
 * Turns per-wavelength loss thresholds and one shared ORL threshold into footer rows, one per
 * dictionary entry.
 */
using System.Collections.Generic;
using System.Linq;

namespace FiberizerReport
{
    public class OltsFooter
    {
        public OltsFooter(Dictionary<string, double> oltsLossThresholds, double oltsOrlThreshold)
        {
            OltsThresholds = new List<OltsThreshold>();
            foreach (var pair in oltsLossThresholds)
            {
                OltsThresholds.Add(new OltsThreshold { WaveLength = pair.Key, LossThreshold = pair.Value, ORLThreshold = oltsOrlThreshold });
            }

            // Wavelength keys are sorted as text, not as numbers, so "1310" comes before "850".
            OltsThresholds = OltsThresholds.OrderBy(x => x.WaveLength).ToList();
        }
        
        public List<OltsThreshold> OltsThresholds { get; set; }
    }

    public class OltsThreshold
    {
        public string WaveLength {get;set;}
        public double LossThreshold { get; set; }
        public double ORLThreshold { get; set; }
    }
}

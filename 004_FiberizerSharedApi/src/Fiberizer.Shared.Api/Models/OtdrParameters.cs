/*
 * OTDR option lists held as string arrays, plus a map from each LMAX value to its resolutions.
 */
using System.Collections.Generic;

namespace Fiberizer.Common
{
    public class OtdrParameters
    {
        public string[] WL { get; set; }

        public string[] LMAX { get; set; }

        public string[] PLS { get; set; }

        public string[] TAVR { get; set; }

        public Dictionary<string, string[]> LmaxToResolutions { get; set; }
    }
}

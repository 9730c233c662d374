/*
 * A keyed result table whose rows map a row key to that row's values.
 */
using System.Collections.Generic;

namespace FiberizerApi.Shared.Models.OpticalTester
{
    public class ApiOpticalTesterTable
    {
        public string DateTime { set; get; }
        public string Note { set; get; }
        public Dictionary<string, ApiOpticalTesterValue> Rows { set; get; }
    }
}

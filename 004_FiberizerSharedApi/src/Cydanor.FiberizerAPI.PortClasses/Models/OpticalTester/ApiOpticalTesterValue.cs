/*
 * Pairs the Ab and Ba results of one table row.
 */
using Newtonsoft.Json;

namespace FiberizerApi.Shared.Models.OpticalTester
{
    public class ApiOpticalTesterValue
    {
        public ApiOpticalTesterData Ab { set; get; }

        public ApiOpticalTesterData Ba { set; get; }
    }
}

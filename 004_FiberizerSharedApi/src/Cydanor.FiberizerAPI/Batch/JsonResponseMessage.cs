/*
 * One batch response: a status code, headers and a body of type T.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace FiberizerApi.Shared.Batch
{
    public class JsonResponseMessage<T>
    {
        /// <summary>
        /// Headers start as an empty map, so callers can add to them without a null check.
        /// </summary>
        public JsonResponseMessage()
        {
            Headers = new Dictionary<string, string>();
        }

        public int Code { get; set; }

        public Dictionary<string, string> Headers { get; set; }

        public T Body { get; set; }
    }
}

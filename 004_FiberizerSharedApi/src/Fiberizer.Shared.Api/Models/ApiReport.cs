/*
 * Report description with a type, version, locale and default flag.
 */
using System;
using Newtonsoft.Json;

namespace FiberizerApi.Shared.Models
{
    public class ApiReport
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// A property-level converter takes precedence over the converters in the serializer
        /// settings.
        /// </summary>
        [JsonConverter(typeof(DefaultEnumConverter<ApiReportType>))]
        public ApiReportType ReportType { get; set; }

        public string Version { get; set; }

        public string Locale { get; set; }

        public bool IsDefault { get; set; }
    }
}

/*
 * Dynamic field definitions and value sets.
 */
using System.Collections.Generic;

namespace FiberizerApi.Shared.Models
{
    public class ApiReportSettings
    {
        public List<ApiDynamicField> Fields { get; set; }
        public List<ApiDynamicFieldSet> Sets { get; set; }
    }
}

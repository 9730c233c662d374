/*
 * Template id, the traces to apply it to directly and inverted, plus other-end info.
 */
using System;
using System.Collections.Generic;

namespace FiberizerApi.Shared.Models
{
    public class ApiTemplateSettings
    {
        public Guid TemplateId { get; set; }
        public List<Guid> ApplyToTraces { get; set; }
        public List<Guid> ApplyInvertToTraces { get; set; }
        public ApiOtherEndInfo OtherEndInfo { get; set; }
    }
}

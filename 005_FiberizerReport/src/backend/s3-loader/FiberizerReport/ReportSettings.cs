using System.Collections.Generic;

namespace FiberizerShared.ReportGenerator
{
    // The dynamic settings of a report template (its #dynamic sheet): the fields, and the named sets of their values.
    public class ReportSettings
    {
        public List<DynamicField> Fields { get; set; }

        public List<DynamicFieldSet> Sets { get; set; }
    }

    public class DynamicField
    {
        public string Name { get; set; }

        // string, number, date, distance, or a list of choices: string(a,b), number(1,2), editable(a,b).
        public string Type { get; set; }

        public string Description { get; set; }
    }

    public class DynamicFieldSet
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public IDictionary<string, object> Values { get; set; }
    }
}

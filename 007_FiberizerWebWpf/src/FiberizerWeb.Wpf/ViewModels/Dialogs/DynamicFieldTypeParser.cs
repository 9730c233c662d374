using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using FiberizerShared.ReportGenerator;

namespace FiberizerWeb.ViewModels
{
    // Reads the type of a report template's dynamic field (its #dynamic sheet): "string", "number", "date", "distance",
    // "constant", or a list of choices "string(a,b)", "number(1,2)", "editable(a,b)" (a list that can also take a value of one's own).
    public class DynamicFieldTypeParser
    {
        public DynamicFieldTypeParser(string type)
        {
            type = (type ?? "").Trim();
            int open = type.IndexOf('(');
            string name = (open < 0 ? type : type.Substring(0, open)).Trim();
            if (!Enum.TryParse(name, true, out DynamicFieldType parsed) || !Enum.IsDefined(typeof(DynamicFieldType), parsed) || name.Length == 0 || char.IsDigit(name[0]))
                parsed = DynamicFieldType.Unknown;

            if (open >= 0)
            {
                IsArray = true;
                var items = type.Substring(open + 1).TrimEnd(')').Split(',').Select(x => x.Trim());
                ArrayValues = parsed == DynamicFieldType.Number
                    ? items.Select(x => (object)double.Parse(x, CultureInfo.InvariantCulture)).ToList()
                    : items.Cast<object>().ToList();
                if (parsed == DynamicFieldType.Editable)
                    parsed = DynamicFieldType.Array;
            }
            DynamicFieldType = parsed;
        }

        public DynamicFieldType DynamicFieldType { get; }

        public bool IsArray { get; }

        public List<object> ArrayValues { get; } = new List<object>();
    }
}

/*
 * Builds one editable view model per report field from a field list and a set of saved values,
 * optionally overridden by caller defaults. The constructor checks its inputs, then picks a
 * starting value for each field and hands it to CreateDynamicField. CreateDynamicField parses the
 * field's type string and chooses the array, date, number or string view model. The resulting
 * DynamicFields list keeps the order of the incoming fields, and Set keeps the original value set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using FiberizerApi.Shared.Models;
using FiberizerShared.ReportGenerator;
using FiberizerWeb.ViewModels.Dialogs;

namespace FiberizerWeb.ViewModels
{
    public class ReportSettingViewModel
    {
        public List<IDynamicField> DynamicFields { get; set; }

        public ApiDynamicFieldSet Set { get; set; }

        public ReportSettingViewModel(List<ApiDynamicField> fields, ApiDynamicFieldSet set, Dictionary<string, string> defaultValues = null)
        {
            if (set == null)
                throw new ArgumentException("report set");

            if (fields == null)
                throw new ArgumentException("report fields");

            // Only the counts are compared, so a set holding the same number of entries under
            // different names passes here and is then looked up by name below.
            if (fields.Count != set.Values.Count)
                throw new ArgumentException("report setting count mismatch");

            Set = set;

            DynamicFields = new List<IDynamicField>();

            if (defaultValues == null)
            {
                foreach (var field in fields)
                {
                    DynamicFields.Add(CreateDynamicField(field, set.Values[field.Name]));
                }
            }
            else
            {
                foreach (var field in fields)
                {
                    // A default is used only when its key exists and its text is non-empty; for
                    // example, a default of "" for a field falls back to the value stored in the
                    // set.
                    var value = defaultValues.TryGetValue(field.Name, out string defVal) ? !string.IsNullOrEmpty(defVal) ? defVal : set.Values[field.Name] : set.Values[field.Name];
                    DynamicFields.Add(CreateDynamicField(field, value));
                }
            }
        }

        private IDynamicField CreateDynamicField(ApiDynamicField field, object value)
        {
            var dynFieldType = new DynamicFieldTypeParser(field.Type);
            // Checked before the array test, so an unrecognised type string fails construction of
            // the whole settings model.
            if (dynFieldType.DynamicFieldType == DynamicFieldType.Unknown)
                throw new ArgumentException("unknown dynamic field type");

            if (dynFieldType.IsArray)
            {
                // Editing is allowed only when the parsed type is exactly Array; other array-like
                // types are built with AllowEdit false.
                return new DynamicFieldArrayViewModel(field, dynFieldType.ArrayValues, value, dynFieldType.DynamicFieldType == DynamicFieldType.Array);
            }

            switch (dynFieldType.DynamicFieldType)
            {
                case DynamicFieldType.Date:
                    return new DynamicFieldDateTimeViewModel(field, value);

                case DynamicFieldType.Number:
                    return new DynamicFieldNumberViewModel(field, value);

                // Constant fields share the number view model.
                case DynamicFieldType.Constant:
                    return new DynamicFieldNumberViewModel(field, value);

                default:
                    return new DynamicFieldStringViewModel(field, value);
            }
        }
    }

    public class DynamicFieldStringViewModel : PropertyChangedBase, IDynamicField
    {
        public DynamicFieldStringViewModel(ApiDynamicField field, object value)
        {
            Field = field;
            Value = value;
        }

        public object Value { get; set; }

        public ApiDynamicField Field { get; set; }
    }

    public class DynamicFieldDateTimeViewModel : PropertyChangedBase, IDynamicField
    {
        public DynamicFieldDateTimeViewModel(ApiDynamicField field, object value)
        {
            Field = field;
            // A missing value is replaced with the current local time at construction, so the date
            // field always starts with a value.
            Value = value ?? DateTime.Now;
        }

        public object Value { get; set; }

        public ApiDynamicField Field { get; set; }
    }

    public class DynamicFieldNumberViewModel : PropertyChangedBase, IDynamicField
    {
        public DynamicFieldNumberViewModel(ApiDynamicField field, object value)
        {
            Field = field;
            Value = value;
        }

        public object Value { get; set; }

        public ApiDynamicField Field { get; set; }
    }

    public class DynamicFieldArrayViewModel : PropertyChangedBase, IDynamicField
    {
        public DynamicFieldArrayViewModel(ApiDynamicField field, List<object> values, object value, bool allowEdit = false)
        {
            Field = field;
            Value = value;
            Values = values;
            AllowEdit = allowEdit;
        }

        public object Value { get; set; }

        public List<object> Values { set; get; }

        public ApiDynamicField Field { get; set; }

        public bool AllowEdit { set; get; }
    }
}

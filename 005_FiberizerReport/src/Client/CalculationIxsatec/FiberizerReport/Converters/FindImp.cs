/*
 * Report function Find(List, PropertyName, Value): looks up an item of a list by comparing one of
 * its public properties with a value, and gives null when nothing matches.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using FlexCel.Report;

namespace FiberizerReport
{
    internal class FindImp : TFlexCelUserFunction
    {
        // The first item of the list whose property has the value (compared as invariant text).
        public override object Evaluate(object[] parameters)
        {
            if (parameters == null || parameters.Length != 3)
                throw new ArgumentException("Bad parameter count in call to Find(List, PropertyName, Value) user-defined function");

            var list = parameters[0] as IEnumerable;
            if (list == null)
                return null;

            var propertyName = Convert.ToString(parameters[1]);
            var value = Convert.ToString(parameters[2], CultureInfo.InvariantCulture);
            // Both sides become invariant-culture text, so 1.5 matches "1.5" in any locale. Null
            // items and items without the property compare as empty text, so they match an empty
            // Value.
            return list.Cast<object>().FirstOrDefault(x =>
                Convert.ToString(x?.GetType().GetProperty(propertyName)?.GetValue(x), CultureInfo.InvariantCulture) == value);
        }
    }
}

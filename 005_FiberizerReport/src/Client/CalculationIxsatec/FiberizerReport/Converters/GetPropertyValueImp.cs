/*
 * A FlexCel report function, PROPVAL(object, name), reads a public property of the object by name
 * through reflection. It returns null when the object or the property is missing.
 */
using System;
using FlexCel.Report;

namespace FiberizerReport
{
    internal class GetPropertyValueImp : TFlexCelUserFunction
    {
        public override object Evaluate(object[] parameters)
        {
            if (parameters == null || parameters.Length != 2)
                throw new ArgumentException("Bad parameter count in call to PROPVAL(Object, PropertyName) user-defined function");

            return parameters[0]?.GetType().GetProperty(Convert.ToString(parameters[1]))?.GetValue(parameters[0]);
        }
    }
}

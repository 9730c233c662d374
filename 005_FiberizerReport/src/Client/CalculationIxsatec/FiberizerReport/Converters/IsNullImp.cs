/*
 * A FlexCel report user function that returns true only when its one argument is null; any other
 * argument count throws.
 */
using FlexCel.Report;
using System;

namespace FiberizerReport
{
    internal class IsNullImp : TFlexCelUserFunction
    {
        public override object Evaluate(object[] parameters)
        {
            if (parameters == null || parameters.Length != 1)
                throw new ArgumentException("Bad parameter count in call to ISNULL(Data) user-defined function");

            return parameters[0] == null;
        }
    }
}

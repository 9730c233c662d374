/*
 * A FlexCel report user function that negates its single argument; any argument that is not a
 * boxed double, including null, yields null.
 */
using System;
using FlexCel.Report;

namespace FiberizerReport
{
    internal class InvertImp : TFlexCelUserFunction
    {
        public override object Evaluate(object[] parameters)
        {
            if (parameters == null || parameters.Length != 1)
                throw new ArgumentException("Bad parameter count in call to InvertImp(Data) user-defined function");

            var number = parameters[0] as double?;

            return -number;
        }
    }
}

/*
 * A FlexCel report user function that returns the trailing run of digits in a string argument,
 * passes null through, and rejects values that are not strings.
 */
using FlexCel.Report;
using System;
using System.Linq;

namespace FiberizerReport
{
    internal class LastDigitsImp : TFlexCelUserFunction
    {
        public override object Evaluate(object[] parameters)
        {
            if (parameters == null || parameters.Length != 1)
                throw new ArgumentException("Bad parameter count in call to LASTDIGITS(Data) user-defined function");

            if (parameters[0] == null)
                return null;

            var input = parameters[0] as string;
            if (input == null)
                throw new ArgumentException("The first parameter of LASTDIGITS must be a string");

            // Trims whitespace, then keeps characters from the end until the first non-digit, e.g.
            // " AB-0123 " gives "0123", while "12A" gives an empty string.
            var reversed = input.Trim().Reverse().TakeWhile(ch => Char.IsDigit(ch)).Reverse();

            return new string(reversed.ToArray());
        }
    }
}

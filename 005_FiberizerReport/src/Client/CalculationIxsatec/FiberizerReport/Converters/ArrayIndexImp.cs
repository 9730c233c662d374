/*
 * Report function IDX(List, Index): returns the item at a zero-based index of an IList. It gives
 * null when the first argument is not a list or the index is out of range.
 */
using System;
using System.Collections;
using FlexCel.Report;

namespace FiberizerReport
{
    internal class ArrayIndexImp : TFlexCelUserFunction
    {
        public override object Evaluate(object[] parameters)
        {
            if (parameters == null || parameters.Length != 2)
                throw new ArgumentException("Bad parameter count in call to IDX(List, Index) user-defined function");

            var list = parameters[0] as IList;
            if (list == null)
                return null;

            // Convert.ToInt32 rounds a fractional index, so 2.6 gives 3.
            var index = Convert.ToInt32(parameters[1]);
            return index >= 0 && index < list.Count ? list[index] : null;
        }
    }
}

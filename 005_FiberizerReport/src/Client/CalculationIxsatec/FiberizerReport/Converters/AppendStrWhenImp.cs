/*
 * Report function APPENDSTRWHEN(Text, Suffix, Condition): returns Text with Suffix appended only
 * when Condition is the boolean true, and Text alone otherwise.
 */
using System;
using FlexCel.Report;

namespace FiberizerReport
{
    internal class AppendStrWhenImp : TFlexCelUserFunction
    {
        public override object Evaluate(object[] parameters)
        {
            if (parameters == null || parameters.Length != 3)
                throw new ArgumentException("Bad parameter count in call to APPENDSTRWHEN(Text, Suffix, Condition) user-defined function");

            var text = Convert.ToString(parameters[0]);
            // A condition that is not a bool, such as the text "true", counts as false.
            return parameters[2] is bool condition && condition ? text + Convert.ToString(parameters[1]) : text;
        }
    }
}

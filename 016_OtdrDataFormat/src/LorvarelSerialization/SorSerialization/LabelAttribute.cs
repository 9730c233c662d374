/*
 * Field attribute that carries a text label, fixed by its constructor, and a settable
 * case-sensitivity flag.
 */
using System;

namespace Brasazo.SharedCommons.SorSerialization
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class LabelAttribute : Attribute
    {
        public LabelAttribute(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }

        public bool CaseSensitive { get; set; }
    }
}

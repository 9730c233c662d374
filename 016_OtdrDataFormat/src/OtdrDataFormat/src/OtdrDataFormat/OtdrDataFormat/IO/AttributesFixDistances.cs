/*
 * Two attributes that each carry one Type; they tag conversion methods so the methods can be
 * looked up by that Type for reading or for writing.
 */
using System;

namespace Brasazo.SorExaminer.OtdrDataFormat.IO
{
    public sealed class ConvertRead : Attribute
    {
        public Type FixType { get; set; }

        public ConvertRead(Type fixTpe)
        {
            FixType = fixTpe;
        }
    }

    public sealed class ConvertWrite : Attribute
    {
        public Type FixType { get; set; }

        public ConvertWrite(Type fixTpe)
        {
            FixType = fixTpe;
        }
    }
}

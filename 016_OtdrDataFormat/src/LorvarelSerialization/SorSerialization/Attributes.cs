using System;

namespace Brasazo.SharedCommons.SorSerialization
{
    // A serialized block field: the first block revision that has it, and how its strings are encoded.
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RevisionAttribute : Attribute
    {
        public RevisionAttribute(int revision, OtdrEncoding encoding = OtdrEncoding.Default)
        {
            Revision = revision;
            Encoding = encoding;
        }

        public int Revision { get; private set; }

        public OtdrEncoding Encoding { get; private set; }
    }

    // The field always holds this value: it is written as is and, when read otherwise, the field is skipped and read again as the next one.
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ExpectedAttribute : Attribute
    {
        public ExpectedAttribute(object value)
        {
            Value = value;
        }

        public object Value { get; private set; }
    }

    // The field is written as the checksum of every byte written before it.
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class FileChecksumAttribute : Attribute
    {
    }

    // The size field counts one more than the items of its array.
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SizePlusOneAttribute : Attribute
    {
    }

    // The field value goes through the writer's IFixer (FixWrite) under the attribute's type.
    [AttributeUsage(AttributeTargets.Field)]
    public class FixAttribute : Attribute
    {
    }

    // The field is stored as value * Scale (or * the value of the field ScaleFieldName), rounded.
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ScaleConverterAttribute : Attribute
    {
        public ScaleConverterAttribute(double scale)
        {
            Scale = scale;
        }

        public double Scale { get; private set; }

        public RoundingMethod Rounding { get; set; }

        public string ScaleFieldName { get; set; }
    }
}

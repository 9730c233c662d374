using System;
using Brasazo.SharedCommons.SorSerialization;

namespace Brasazo.SorExaminer.OtdrDataFormat.Structures
{
    // Proprietary blocks whose layout the code does not read: kept as their bytes. Default null: a block absent from a file stays absent.

    public sealed class IitEventsBlock
    {
        [Revision(0)] [SerializeAs(typeof(byte[]), AutoInferSize = true)] public byte[] Data = new byte[0];

        public static IitEventsBlock Default => null;
    }

    public sealed class RftsEventsBlock
    {
        [Revision(0)] [SerializeAs(typeof(byte[]), AutoInferSize = true)] public byte[] Data = new byte[0];

        public static RftsEventsBlock Default => null;
    }

    public sealed class RftsParametersBlock
    {
        [Revision(0)] [SerializeAs(typeof(byte[]), AutoInferSize = true)] public byte[] Data = new byte[0];

        public static RftsParametersBlock Default => null;
    }

    public sealed class MeasureParametersBlock
    {
        [Revision(0)] [SerializeAs(typeof(byte[]), AutoInferSize = true)] public byte[] Data = new byte[0];

        public static MeasureParametersBlock Default => null;
    }

    public sealed class EmbeddedDataBlock
    {
        [Revision(0)] [SerializeAs(typeof(byte[]), AutoInferSize = true)] public byte[] Data = new byte[0];

        public static EmbeddedDataBlock Default => null;
    }

    /// <summary>   A block of an id the reader does not know, kept as its bytes. </summary>
    [SpecialBlock]
    public sealed class SpecialProprietaryBlock
    {
        [Revision(0)] [SerializeAs(typeof(byte[]), AutoInferSize = true)] public byte[] Data = new byte[0];
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class SpecialBlockAttribute : Attribute
    {
    }
}

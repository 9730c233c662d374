using Brasazo.SharedCommons.SorSerialization;

namespace Brasazo.SorExaminer.OtdrDataFormat.Structures
{
    /// <summary>   Checksum (Cksum): CRC-16 of every byte of the file before it; the last block. </summary>
    public sealed class ChecksumBlock
    {
        [Revision(200)] [Expected("Cksum")] public string Id;
        [Revision(100)] [FileChecksum] public ushort Checksum;
    }
}

using Brasazo.SharedCommons.SorSerialization;

namespace Brasazo.SorExaminer.OtdrDataFormat.Structures
{
    /// <summary>   The Map block: file revision, its own size and the id, revision and size of every other block. </summary>
    public sealed class MapBlock
    {
        [Revision(200)] [Expected("Map")] public string Id;
        [Revision(100)] [SerializeAs(typeof(ushort))] public int RevisionNumber;
        [Revision(100)] public int MapSize;
        [Revision(100)] [SizePlusOne] [SerializeAs(typeof(short))] public int BlocksCount;
        [Revision(100)] [SerializeAs(typeof(MapInfo[]), SizeFieldName = nameof(BlocksCount))] public MapInfo[] Blocks = new MapInfo[0];
    }

    /// <summary>   A Map entry. </summary>
    public sealed class MapInfo
    {
        [Revision(100)] public string BlockId;
        [Revision(100)] [SerializeAs(typeof(ushort))] public int BlockRevisionNumber;
        [Revision(100)] public int BlockSize;
    }
}

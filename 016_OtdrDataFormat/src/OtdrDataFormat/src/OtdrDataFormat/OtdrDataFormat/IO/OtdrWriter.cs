using System.Collections.Generic;
using System.Linq;
using Brasazo.OtdrDataFormat.SorSerialization;
using Brasazo.SharedCommons.SorSerialization;
using Brasazo.SorExaminer.OtdrDataFormat.Structures;

namespace Brasazo.SorExaminer.OtdrDataFormat.IO
{
    public static class OtdrWriter
    {
        /// <summary>
        /// The blocks to write, in file order: a new Map block, the given blocks (a Map or Checksum block among them is dropped)
        /// and a new Checksum block. Sets every block's revision (unless it has one) and size in the Map; strings count in UTF-8.
        /// </summary>
        /// <param name="blocks">   The blocks. </param>
        /// <param name="revision"> The file revision: -1 for the latest, else the latest up to it. </param>
        public static IEnumerable<OtdrBlock> UpdateBlocks(IEnumerable<OtdrBlock> blocks, int revision)
        {
            var list = blocks.Where(b => b.BlockType != typeof(MapBlock) && b.BlockType != typeof(ChecksumBlock)).ToList();
            list.Add(new OtdrBlock(new ChecksumBlock()));
            foreach (var block in list)
            {
                if (block.Header.BlockRevisionNumber < 0)
                    block.Header.BlockRevisionNumber = GetRevision(block.Body, revision);
                block.Header.BlockSize = StructUtils.SizeOf(block.Body, block.Header.BlockRevisionNumber, Encoding.UTF8);
            }

            var map = new MapBlock { Blocks = list.Select(b => b.Header).ToArray() };
            map.RevisionNumber = GetRevision(map, revision);
            map.MapSize = StructUtils.SizeOf(map, map.RevisionNumber, Encoding.UTF8);
            return new[] { new OtdrBlock(map) }.Concat(list);
        }

        private static int GetRevision(object body, int revision)
        {
            return revision == -1 ? StructUtils.GetRevision(body) : StructUtils.GetRevision(body, revision);
        }
    }
}

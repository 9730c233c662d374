using System.Collections.Generic;
using System.Linq;
using Brasazo.OtdrDataFormat.SorSerialization;
using Brasazo.SharedCommons.SorSerialization;
using Brasazo.SorExaminer.OtdrDataFormat.Structures;

namespace Brasazo.SorExaminer.OtdrDataFormat.IO
{
    /// <summary>   Reads a SOR file (SR-4731 revision 1 or 2): the Map block, then every block it lists. </summary>
    public sealed class OtdrReader
    {
        /// <summary>   Reads the file from the stream's position. </summary>
        /// <param name="stream">   The stream; seekable. </param>
        public OtdrReader(System.IO.Stream stream)
        {
            var input = new System.IO.BinaryReader(stream);
            long position = stream.Position;
            var map = (MapBlock)new LorvarelDeserializer(new BinaryReader(input), int.MaxValue).Deserialize(typeof(MapBlock));
            if (map == null)
                throw new SorFormatException("SOR reader couldn't have read the Map block");

            position += map.MapSize;
            var entries = new List<KeyValuePair<MapInfo, long>>();
            foreach (var info in map.Blocks)
            {
                entries.Add(new KeyValuePair<MapInfo, long>(info, position));
                position += info.BlockSize;
            }

            // Strings are in the encoding named by the language code of the General Parameters.
            var general = entries.Where(e => KnownBlocks.GetBlockType(e.Key.BlockId) == typeof(GeneralParametersBlock))
                .Select(e => Read(input, e.Key, e.Value, null).Body as GeneralParametersBlock)
                .FirstOrDefault();
            var encoding = (general?.Language ?? LanguageCode.English).GetEncoding();

            var blocks = new List<OtdrBlock> { new OtdrBlock(typeof(MapBlock), null, map) };
            blocks.AddRange(entries.Select(e => Read(input, e.Key, e.Value, encoding)));
            Data = new OtdrData(blocks);

            ChecksumIsCorrect = Data.TryGetBlock(out ChecksumBlock checksum) && checksum.Checksum == Checksum.Calc(input);
        }

        public OtdrData Data { get; private set; }

        /// <summary>   True when the file has a Checksum block that matches the CRC of the bytes before it. </summary>
        public bool ChecksumIsCorrect { get; private set; }

        private static OtdrBlock Read(System.IO.BinaryReader input, MapInfo info, long position, Encoding encoding)
        {
            input.BaseStream.Position = position;
            var reader = new BinaryReader(input, encoding);
            var type = KnownBlocks.GetBlockType(info.BlockId) ?? typeof(SpecialProprietaryBlock);
            using (reader.StartFrame(info.BlockSize))
            {
                var body = new LorvarelDeserializer(reader, info.BlockRevisionNumber).Deserialize(type);
                return new OtdrBlock(type, info, body, body == null ? OtdrData.Corrupted : null);
            }
        }
    }
}

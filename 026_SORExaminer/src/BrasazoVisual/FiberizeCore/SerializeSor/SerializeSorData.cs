/*
 * Converts between the block-level OTDR file model and the SorData domain model using two
 * AutoMapper mappers, one per direction, built once in the static constructor. Loading reads
 * blocks from a file, stream or byte array, maps them to SorData and keeps the blocks as Source.
 * Saving first maps SorData back onto that same Source object and then writes the blocks, so
 * Source must be set before saving.
 */
using AutoMapper;
using Brasazo.SorExaminer.DomainModel.Sor;
using Brasazo.SorExaminer.OtdrDataFormat;
using System.IO;

namespace Brasazo.SorExaminer
{
    static public class SorPersist
    {
        private static IMapper _mapperOtdrToSor;
        private static IMapper _mapperSorToOdr;
        static SorPersist()
        {

            _mapperOtdrToSor = new MapperConfiguration(cfg =>
                {
                    // Only properties and fields are mapped; methods are not treated as source
                    // members.
                    cfg.ShouldMapMethod = _ => false;
                    cfg.AddProfile<MappingOtdrToSor>();
                }
            ).CreateMapper();

            _mapperSorToOdr = new MapperConfiguration(cfg =>
            {
                cfg.ShouldMapMethod = _ => false;
                cfg.AddProfile<MappingSorToOtdr>();
            }
            ).CreateMapper();
        }
        #region Serialize
        /// <summary>
        /// Clones by writing to memory and reading back, so the copy gets its own Source; as a side
        /// effect, the original's Source is refreshed from its model.
        /// </summary>
        public static SorData DeepClone(this SorData sor)
        {
            using (var dataStream = new MemoryStream())
            {
                sor.Save(dataStream);
                // Writing leaves the stream at its end, so it must be rewound before Load reads it
                // from the start.
                dataStream.Position = 0;
                return Load(dataStream);
            }
        }

        public static void Save(this SorData sorData, Stream outputStream)
        {
            // Overwrites the existing Source in place with the model's values, so model edits
            // reach the written bytes.
            _mapperSorToOdr.Map(sorData, sorData.Source);
            sorData.Source.Save(outputStream);
        }
        public static void Save(this SorData sorData, string file)
        {
            _mapperSorToOdr.Map(sorData, sorData.Source);
            sorData.Source.Save(file);
        }

        public static SorData LoadSorData(this OtdrDataKnownBlocks src)
        {
            var data = _mapperOtdrToSor.Map<SorData>(src);
            data.Source = src;
            return data;
        }
        /// <summary>
        /// Unlike LoadSorData, this does not assign Source to the result.
        /// </summary>
        public static SorData ToFiberizerModel(this OtdrDataKnownBlocks blocks)
        {
            return _mapperOtdrToSor.Map<SorData>(blocks);
        }

        public static void ReloadFromSource(this SorData data)
        {
            // Maps Source back into the existing object, replacing any model edits not yet saved.
            _mapperOtdrToSor.Map(data.Source, data);
        }

        public static OtdrDataKnownBlocks OtdrDataKnownBlocksLoad(string file, bool checksum = false)
        {
            using (var inputStream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
                return OtdrDataKnownBlocks.Load(inputStream, checksum);
        }

        public static void Save(this OtdrDataKnownBlocks od, string file)
        {
            using (var fileStream = File.Create(file))
                od.Save(fileStream);
        }

        public static SorData Load(string file, bool checksum = false)
        {
            return LoadSorData(OtdrDataKnownBlocksLoad(file, checksum));
        }

        public static SorData Load(byte[] data)
        {
            // Byte input is read with the default checksum setting, which is false.
            using (var inputStream = new MemoryStream(data))
                return Load(inputStream);
        }

        public static SorData Load(Stream inputStream, bool checksum = false)
        {
            return LoadSorData(OtdrDataKnownBlocks.Load(inputStream, checksum));
        }
        #endregion
    }
}

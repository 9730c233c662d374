using System;
using System.Collections.Generic;
using System.Linq;
using Brasazo.SorExaminer.OtdrDataFormat.Structures;

namespace Brasazo.SorExaminer.OtdrDataFormat
{
    /// <summary>   Block ids of the Map block and the types that read them. </summary>
    public static class KnownBlocks
    {
        private static readonly Dictionary<string, Type> Types = new Dictionary<string, Type>
        {
            { "Map", typeof(MapBlock) },
            { "GenParams", typeof(GeneralParametersBlock) },
            { "SupParams", typeof(SupplierParametersBlock) },
            { "FxdParams", typeof(FixedParametersBlock) },
            { "KeyEvents", typeof(KeyEventsBlock) },
            { "LnkParams", typeof(LinkParametersBlock) },
            { "DataPts", typeof(DataPointsBlock) },
            { "Cksum", typeof(ChecksumBlock) },
            { "IITEvents", typeof(IitEventsBlock) },
            { "IITParams", typeof(IitParametersBlock) },
            { "RFTSEvents", typeof(RftsEventsBlock) },
            { "RFTSParams", typeof(RftsParametersBlock) },
            { "MeasParams", typeof(MeasureParametersBlock) },
            { "EmbData", typeof(EmbeddedDataBlock) }
        };

        /// <summary>   The block id of a block type, null for a type that is not a known block. </summary>
        public static string GetId(Type blockType)
        {
            return Types.Where(p => p.Value == blockType).Select(p => p.Key).FirstOrDefault();
        }

        /// <summary>   The type of a block id, null for an unknown id. </summary>
        public static Type GetBlockType(string id)
        {
            return id != null && Types.TryGetValue(id, out Type type) ? type : null;
        }
    }
}

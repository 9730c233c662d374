/*
 * Holds the General Parameters block as attributed public fields: identification strings, enum
 * codes stored as two-character strings, fiber type, nominal wavelength and the user offset.
 */
using Brasazo.SharedCommons.SorSerialization;

namespace Brasazo.SorExaminer.OtdrDataFormat.Structures
{
    /// <summary>   General Parameters (GenParams). </summary>
    public sealed class GeneralParametersBlock
    {
        [Revision(200)] [Expected("GenParams")] public string Id;
        /// <summary>
        /// Language and LineStatus are enums stored as two-character strings.
        /// </summary>
        [Revision(100)] [SerializeAs(typeof(string), FixedSize = 2)] public LanguageCode Language;
        [Revision(100)] public string CableId;
        [Revision(100)] public string FiberId;
        [Revision(200)] [SerializeAs(typeof(short))] public FiberType FiberType;
        [Revision(100)] [SerializeAs(typeof(short))] public int NominalWavelength;
        [Revision(100)] public string OriginatingLocation;
        [Revision(100)] public string TerminatingLocation;
        [Revision(100)] public string CableCode;
        [Revision(100)] [SerializeAs(typeof(string), FixedSize = 2)] public LineStatus LineStatus;
        /// <summary>
        /// UserOffset is stored from revision 100, UserOffsetDistance only from revision 200, both
        /// as int.
        /// </summary>
        [Revision(100)] [SerializeAs(typeof(int))] public double UserOffset;
        [Revision(200)] [SerializeAs(typeof(int))] public double UserOffsetDistance;
        [Revision(100)] public string Operator;
        [Revision(100)] public string Comment;

        // Named by the AutoMapper profiles, not stored in the block.
        public string FileName { get; set; }

        /// <summary>
        /// Returns a new instance on each call; its string fields start as null.
        /// </summary>
        public static GeneralParametersBlock Default => new GeneralParametersBlock();
    }
}

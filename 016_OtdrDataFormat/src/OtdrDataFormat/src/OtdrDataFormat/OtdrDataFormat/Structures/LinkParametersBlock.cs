/*
 * Holds the Link Parameters block: a count and an array of Landmark records, each with number,
 * code, location, GPS coordinates, sheath markers, distance unit and comment. Default is null.
 */
using Brasazo.OtdrDataFormat.OtdrDataFormat;
using Brasazo.SharedCommons.SorSerialization;

namespace Brasazo.SorExaminer.OtdrDataFormat.Structures
{
    /// <summary>   Link Parameters (LnkParams): the landmarks. </summary>
    public sealed class LinkParametersBlock
    {
        [Revision(200)] [Expected("LnkParams")] public string Id;
        [Revision(100)] [SerializeAs(typeof(short))] public int LandmarksCount;
        /// <summary>
        /// LandmarksCount is the size field of LandmarkBlocks; keep it equal to the array length
        /// when adding or removing landmarks.
        /// </summary>
        [Revision(100)] [SerializeAs(typeof(Landmark[]), SizeFieldName = nameof(LandmarksCount))] public Landmark[] LandmarkBlocks = new Landmark[0];

        public static LinkParametersBlock Default => null;
    }

    /// <summary>
    /// One landmark record; every stored field is at revision 100.
    /// </summary>
    public sealed class Landmark
    {
        [Revision(100)] [SerializeAs(typeof(short))] public int Number;
        [Revision(100)] [SerializeAs(typeof(string), FixedSize = 2)] public string Code;
        [Revision(100)] public int Location;
        [Revision(100)] [SerializeAs(typeof(short))] public int RelatedEventNumber;
        [Revision(100)] public int GpsLongitude;
        [Revision(100)] public int GpsLatitude;
        [Revision(100)] public short FiberCorrectionFactor;
        [Revision(100)] public int SheathMarkerEntering;
        [Revision(100)] public int SheathMarkerLeaving;
        /// <summary>
        /// Stored as two characters, defaulting to Meters ("mt") on each new Landmark.
        /// </summary>
        [Revision(100)] [SerializeAs(typeof(string), FixedSize = 2)] public UnitOfDistance UnitOfDistance = UnitOfDistance.Meters;
        [Revision(100)] public short ModeFieldDiameter;
        [Revision(100)] public string Comment;

        // Named by the AutoMapper profiles, not stored in the block.
        public int NumberOfBytes { get; set; }
        public int LandmarkSetId { get; set; }
        public int CrcIndex { get; set; }
        public int LocationOfFirstWord { get; set; }
        public int LocationOfSecondWord { get; set; }
        public int UtcOffset { get; set; }
    }
}

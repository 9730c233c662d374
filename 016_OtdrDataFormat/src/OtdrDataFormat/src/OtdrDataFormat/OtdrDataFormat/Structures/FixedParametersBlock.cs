/*
 * Holds the Fixed Parameters block as public fields whose attributes give each field's first
 * revision, stored type, size and scale converter. TimeStampUtc turns the stored seconds into a
 * UTC DateTime and back. SorMath converts the one-way times into km using RefractionIndex. Default
 * builds a fresh instance whose initializers supply the defaults.
 */
using System;
using Brasazo.OtdrDataFormat.OtdrDataFormat;
using Brasazo.SharedCommons.SorSerialization;

namespace Brasazo.SorExaminer.OtdrDataFormat.Structures
{
    /// <summary>   Fixed Parameters (FxdParams). Times and distances in 100 ps of one-way time, as stored. </summary>
    public sealed class FixedParametersBlock
    {
        [Revision(200)] [Expected("FxdParams")] public string Id;
        [Revision(100)] [SerializeAs(typeof(uint))] public long Time;
        /// <summary>
        /// Stored as a two-character string; each UnitOfDistance member carries a two-letter Label,
        /// "mt" for the default Meters.
        /// </summary>
        [Revision(100)] [SerializeAs(typeof(string), FixedSize = 2)] public UnitOfDistance DistanceUnits = UnitOfDistance.Meters;
        [Revision(100)] [SerializeAs(typeof(short))] [ScaleConverter(10)] public double ActualWavelength;
        [Revision(100)] [SerializeAs(typeof(int))] public double AcquisitionOffset;
        [Revision(200)] [SerializeAs(typeof(int))] public double AcquisitionOffsetDistance;
        [Revision(100)] [SerializeAs(typeof(short))] public int PulsesCount;
        /// <summary>
        /// PulseWidths, DataSpacing and NumberOfDataPointsPerPulseWidth all name PulsesCount as
        /// their size field, so the count and the three array lengths must change together.
        /// </summary>
        [Revision(100)] [SerializeAs(typeof(short[]), SizeFieldName = nameof(PulsesCount))] public double[] PulseWidths = new double[0];
        // Stored per 10000 points, held per point.
        [Revision(100)] [SerializeAs(typeof(int[]), SizeFieldName = nameof(PulsesCount))] [ScaleConverter(10000)] public double[] DataSpacing = new double[0];
        [Revision(100)] [SerializeAs(typeof(int[]), SizeFieldName = nameof(PulsesCount))] public int[] NumberOfDataPointsPerPulseWidth = new int[0];
        /// <summary>
        /// With the default 1.4682, one owt unit is 1e-10 s * 299792458 m/s / 1.4682 ≈ 2.04 cm, so
        /// SorMath.OwtToLen(1, 1.4682) ≈ 2.04e-5 km.
        /// </summary>
        [Revision(100)] [SerializeAs(typeof(int))] [ScaleConverter(100000)] public double RefractionIndex = 1.4682;
        [Revision(100)] [SerializeAs(typeof(short))] [ScaleConverter(-10)] public double BackscatterCoefficient;
        [Revision(100)] public int NumberOfAverages;
        [Revision(200)] [SerializeAs(typeof(ushort))] [ScaleConverter(10)] public double AveragingTime;
        [Revision(100)] [SerializeAs(typeof(int))] public double AcquisitionRange;
        [Revision(200)] [SerializeAs(typeof(int))] public double AcquisitionRangeDistance;
        [Revision(100)] [SerializeAs(typeof(int))] public double FrontPanelOffset;
        [Revision(100)] [SerializeAs(typeof(ushort))] [ScaleConverter(-1000)] public double NoiseFloorLevel;
        [Revision(100)] public short NoiseFloorScaleFactor = 1000;
        [Revision(100)] [SerializeAs(typeof(ushort))] [ScaleConverter(1000)] public double PowerOffsetFirstPoint;
        [Revision(100)] [SerializeAs(typeof(ushort))] [ScaleConverter(1000)] public double EventLossThreshold;
        [Revision(100)] [SerializeAs(typeof(ushort))] [ScaleConverter(-1000)] public double ReflectanceThreshold;
        [Revision(100)] [SerializeAs(typeof(ushort))] [ScaleConverter(1000)] public double EndOfFiberThreshold;
        [Revision(200)] [SerializeAs(typeof(string), FixedSize = 2)] public TraceType TraceType;
        /// <summary>
        /// Has no initializer, so it stays null, even on Default, until it is set.
        /// </summary>
        [Revision(200)] [SerializeAs(typeof(int[]), FixedSize = 4)] public int[] WindowCoordinates;

        /// <summary>   The date and time stamp (seconds since 1970 UTC). </summary>
        public DateTime TimeStampUtc
        {
            // Time counts whole seconds from the UTC epoch, so the result has Kind Utc; e.g. Time
            // 90 gives 1970-01-01 00:01:30 UTC.
            get { return Epoch.AddSeconds(Time); }
            // A Local or Unspecified value is first turned into UTC by ToUniversalTime; the cast
            // drops fractions of a second toward zero, so 00:01:30.9 UTC stores 90.
            set { Time = (long)(value.ToUniversalTime() - Epoch).TotalSeconds; }
        }

        // Named by the AutoMapper profiles, not stored in the block.
        public int TraceVersion { get; set; }
        public int Revision { get; set; }
        public int DataPointsNum { get; set; }
        public double ResolutionCentimetrs { get; set; }
        public double IorCoef { get; set; }
        public double BackScatteringCoef { get; set; }
        public double[] AverageTimesList { get; set; }

        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Unlike the blocks whose Default is null, this returns a new instance on every call, so
        /// each caller gets its own copy to change.
        /// </summary>
        public static FixedParametersBlock Default => new FixedParametersBlock();
    }
}

/*
 * Holds the IIT parameters block. The attributed fields from Id through Group make up the stored
 * layout at revision 100, and DataPointsHash joins them at revision 215. LocalTimeStamp converts
 * LocalTime, counted in seconds from the 1970 epoch, to and from a DateTime, with 0 meaning that
 * no time is stored. Default is null, unlike FixedParametersBlock.
 */
using System;
using Brasazo.SharedCommons.SorSerialization;
using Brasazo.SorExaminer.OtdrDataFormat.Support;

namespace Brasazo.SorExaminer.OtdrDataFormat.Structures
{
    /// <summary>
    /// IIT proprietary parameters (IITParams). The vendor's layout is not public; this one stores the members the code reads
    /// and writes, and from revision 215 DataPointsHash (see OtdrDataKnownBlocks.GetDataPointsHash).
    /// </summary>
    public sealed class IitParametersBlock
    {
        /// <summary>
        /// Id here is at revision 100, whereas the Id fields of the standard blocks are at 200.
        /// </summary>
        [Revision(100)] [Expected("IITParams")] public string Id;
        /// <summary>
        /// Held as IitBlockParameters but stored as an int, as are MeasurementDirection here and
        /// SpanDefinitionMethod in IitSpanLocationInfo.
        /// </summary>
        [Revision(100)] [SerializeAs(typeof(int))] public IitBlockParameters Parameters;
        [Revision(100)] public int ActualTp0;
        /// <summary>
        /// Starts at -1 rather than 0 on new instances.
        /// </summary>
        [Revision(100)] [SerializeAs(typeof(int))] public double DistnaceRangeUser = -1;
        [Revision(100)] [SerializeAs(typeof(int))] [ScaleConverter(1000)] public double Max;
        [Revision(100)] [SerializeAs(typeof(uint))] public long LocalTime;
        [Revision(100)] [SerializeAs(typeof(int))] public MeasurementDirection MeasurementDirection;
        /// <summary>
        /// IitSpanLocationInfo is a struct, so copying SpanBegin into a local gives a separate
        /// value; assign it back to keep any change.
        /// </summary>
        [Revision(100)] public IitSpanLocationInfo SpanBegin;
        [Revision(100)] public IitSpanLocationInfo SpanEnd;
        /// <summary>
        /// Held as a bool, stored as a short.
        /// </summary>
        [Revision(100)] [SerializeAs(typeof(short))] public bool SpanBeginIncludesEventLoss;
        [Revision(100)] [SerializeAs(typeof(short))] public bool SpanEndIncludesEventLoss;
        [Revision(100)] public string Job;
        [Revision(100)] public string Group;
        /// <summary>
        /// Holds 16 bytes, the length of an MD5 hash such as MD5.GetHash returns.
        /// </summary>
        [Revision(215)] [SerializeAs(typeof(byte[]), FixedSize = 16)] public byte[] DataPointsHash = new byte[16];

        /// <summary>   The local date and time of the measurement; default when not stored. </summary>
        public DateTime LocalTimeStamp
        {
            // LocalTime 0 reads as default(DateTime), which is year 1; any other value is that
            // many seconds added to the epoch, e.g. 3600 gives 1970-01-01 01:00.
            get { return LocalTime == 0 ? default(DateTime) : Epoch.AddSeconds(LocalTime); }
            // default(DateTime) writes 0; any other value stores whole seconds from the epoch,
            // with fractions truncated and no time-zone conversion.
            set { LocalTime = value == default(DateTime) ? 0 : (long)(value - Epoch).TotalSeconds; }
        }

        /// <summary>
        /// Kind Unspecified, unlike FixedParametersBlock's UTC epoch: LocalTime is kept as a
        /// wall-clock time, and the results carry Kind Unspecified.
        /// </summary>
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1);

        /// <summary>
        /// No default instance: callers get null rather than an empty block.
        /// </summary>
        public static IitParametersBlock Default => null;

        // Named by the AutoMapper profiles, not stored in the block.
        public string Origin { get; set; }
        public int TestCode { get; set; }
        public int Coil { get; set; }
        public int DigitizeRate { get; set; }
        public int DigitizeResolution { get; set; }
        public int DigitizeBandwidth { get; set; }
        public int AcquiredAverages { get; set; }
        public double AveragingTime { get; set; }
        public int ClockSource { get; set; }
        public double AveragingTime2 { get; set; }
        public int PonParameters { get; set; }
        public double AverageD { get; set; }
        public double ExtendedGroupIndex { get; set; }
        public double TemperatureK { get; set; }
        public int Vld { get; set; }
        public int LaserClass { get; set; }
        public double[] BcGroupIndexList { get; set; }
        public double IorValue { get; set; }
        public double Noise { get; set; }
        public double Offset { get; set; }
        public string IitServiceInfo { get; set; }
        public int IndexCount { get; set; }
        public int IitBlockParameters { get; set; }
        public int Dsp { get; set; }
        public double PreciseIorValue { get; set; }
        public double[] GroupIndexArray { get; set; }
        public double[] MeasureTimeArray { get; set; }
        public double Snr { get; set; }
        public int Snr015Size { get; set; }
        public double[] Snr015Table { get; set; }
        public int Sampling { get; set; }
        public int MaximumAverages { get; set; }
        public int AverageCounter { get; set; }
        public int IitBlocksRevision { get; set; }
        public int AveragingUnit { get; set; }
        public double[] AverageSnrs { get; set; }
        public int LineState { get; set; }
        public int VlType { get; set; }
        public double[] VlEvents { get; set; }
        public int Ranging { get; set; }
        public int ControlFlags { get; set; }
        public int Reel { get; set; }
        public int ScatteringType { get; set; }
        public double ScatteringCoefD { get; set; }
        public double ScatteringCoefE { get; set; }
        public int Dft { get; set; }
        public int FabryPerot { get; set; }
        public int Overrange { get; set; }
        public int PonParameters2 { get; set; }
        public double ResolutionCentimetrs { get; set; }
        public double FirmwareLaserWavelength { get; set; }
        public double AcquisitionOffsetDistance { get; set; }
        public double AcquisitionPulseWidth { get; set; }
        public double BacReflectance { get; set; }
        public int AveragingJ { get; set; }
        public double ExtAcqRange { get; set; }
        public string TestParametersString { get; set; }
        public int CrcInfoBlockDscrMap { get; set; }
        public int CrcInfoBlockSize { get; set; }
        public int FwVetDataState { get; set; }
        public int IitLaserSourceParamsBlock { get; set; }
    }
}

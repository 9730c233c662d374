using System;
using Brasazo.SharedCommons.SorSerialization;

namespace Brasazo.SorExaminer.OtdrDataFormat
{
    /// <summary>   Language code of the General Parameters block; it names the encoding of the file's strings. </summary>
    public enum LanguageCode
    {
        [Label("EN")] English,
        [Label("RU")] Russian,
        [Label("U8")] Utf8
    }

    /// <summary>   Fiber type (ITU-T recommendation number). </summary>
    public enum FiberType
    {
        Unknown = 0,
        Multimode = 651,
        ConventionalSmf = 652,
        DispersionShiftedSmf = 653,
        NonzeroDispersionShiftedSmf = 655,
        BendBrightSmf = 657
    }

    /// <summary>   Current data flag of the General Parameters block. </summary>
    public enum LineStatus
    {
        [Label("BC")] AsBuilt,
        [Label("RC")] AsRepaired,
        [Label("OT")] Other
    }

    public enum TraceType
    {
        [Label("ST")] StandardTraceSingleFiber,
        [Label("RT")] ReverseTraceMirrorImageOfTrace,
        [Label("DT")] DifferenceTraceDifferenceBetweenTwoTraces,
        [Label("RF")] ReferenceTrace
    }

    /// <summary>   Loss measurement technique of a key event; two least-squares lines are also stored as "LS". </summary>
    public enum LossMeasurementTechnique
    {
        [Label("2P")] TwoPoint,
        [Label("LS")] LeastSquaresApproximation,
        [Label("OT")] Other,
        [Label("LS")] TwoLossMeasurements
    }

    /// <summary>
    /// How an end of the span is stored: unused (the default span), by event index from the beginning, or from the end.
    /// The writer (NoMappingExtensions) names them FiberLength and EndFiber, the reader (ReadSpan) PointMeasurementIndexes
    /// and DataPointsOrPointIndexes.
    /// </summary>
    public enum IitSpanDefinitionMethod
    {
        Unsuded,
        PointMeasurementIndexes,
        DataPointsOrPointIndexes,
        FiberLength = PointMeasurementIndexes,
        EndFiber = DataPointsOrPointIndexes
    }

    public enum MeasurementDirection
    {
        AB,
        BA,
        Forward = AB,
        A2B = AB
    }

    /// <summary>   Whether and how the trace was taken through a PON splitter. </summary>
    public enum PonType
    {
        NotAPon,
        ManualPon,
        AutoPon,
        AutoPonToOnt
    }

    [Flags]
    public enum IitBlockParameters
    {
        I10MD2XBlockValid = 1,
        I10MD3XBlockValid = 2
    }
}

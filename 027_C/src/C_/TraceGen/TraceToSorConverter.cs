/*
 * Packs a simulated trace and OTDR settings into the known blocks of an OTDR data file: general
 * parameters, fixed parameters, one data-point group and an empty key-events block. Both public
 * methods share one private builder; the second prepends a copy of the first sample and reports a
 * zero acquisition offset. Samples become negated unsigned 16-bit values scaled by the trace
 * minimum, and round-trip times become one-way units of 100 ps. The otdr's Dfs result supplies the
 * backscatter coefficient.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TraceGen.Utils;
using DataPointsBlock = Brasazo.SorExaminer.OtdrDataFormat.Structures.DataPointsBlock;
using DataPointsGroup = Brasazo.SorExaminer.OtdrDataFormat.Structures.DataPointsGroup;
using FixedParametersBlock = Brasazo.SorExaminer.OtdrDataFormat.Structures.FixedParametersBlock;
using GeneralParametersBlock = Brasazo.SorExaminer.OtdrDataFormat.Structures.GeneralParametersBlock;
using KeyEventsBlock = Brasazo.SorExaminer.OtdrDataFormat.Structures.KeyEventsBlock;
using OtdrDataKnownBlocks = Brasazo.SorExaminer.OtdrDataFormat.OtdrDataKnownBlocks;

namespace TraceGen
{
    public static class TraceToSorConverter
    {
        public static OtdrDataKnownBlocks Convert(
            Trace trace,
            Otdr otdr,
            Otdr.MeasurementParameters measurementParameters,
            double refractiveIndex,
            double averagingTime)
        {
            return Convert(trace, otdr, measurementParameters, refractiveIndex, averagingTime, false);
        }

        public static OtdrDataKnownBlocks ConvertToIitAnalyzable(
            Trace trace,
            Otdr otdr,
            Otdr.MeasurementParameters measurementParameters,
            double refractiveIndex,
            double averagingTime)
        {
            return Convert(trace, otdr, measurementParameters, refractiveIndex, averagingTime, true);
        }

        private static OtdrDataKnownBlocks Convert(
            Trace trace,
            Otdr otdr,
            Otdr.MeasurementParameters measurementParameters,
            double refractiveIndex,
            double averagingTime,
            bool forceStartAtZero)
        {
            var dataPointsGroup = Convert(trace, forceStartAtZero);
            // A fresh DfsResult seeds the pass; backscatter per km is its aggregate over
            // end-to-end length, or 0 when that length is not positive.
            var dfs = otdr.Dfs(new DfsResult { SchemeSorGenParameters = new FiberizerShared.SchemeSorGenParameters() });
            // Wavelength goes from metres to nanometres and pulse width from seconds to
            // nanoseconds; acquisition range is count times spacing, e.g. 1000 points at 1e-8 s
            // gives 50000. The noise floor is the otdr's deviation times the 98% factor, converted
            // to decibels by the otdr.
            return new OtdrDataKnownBlocks
            {
                GeneralParameters = new GeneralParametersBlock
                {
                    NominalWavelength = (int)(measurementParameters.Wavelength * 1e9)
                },
                FixedParameters = new FixedParametersBlock
                {
                    AcquisitionRange = trace.Points.Length * DelayTimeToOwt(trace.Resolution),
                    AcquisitionOffset = forceStartAtZero ? 0 : DelayTimeToOwt(trace.Resolution),
                    AveragingTime = averagingTime,
                    TimeStampUtc = DateTime.UtcNow,
                    RefractionIndex = refractiveIndex,
                    BackscatterCoefficient = dfs.SchemeSorGenParameters.EndToEndLengthInKm > 0 ? dfs.AggregateBackscatterCoefficient / dfs.SchemeSorGenParameters.EndToEndLengthInKm : 0,
                    DataSpacing = new[] { DelayTimeToOwt(trace.Resolution) },
                    ActualWavelength = (int)(measurementParameters.Wavelength * 1e9),
                    PulseWidths = new[] { measurementParameters.PulseLength * 1e9 },
                    NumberOfDataPointsPerPulseWidth = new[] { dataPointsGroup.PointsCount },
                    PulsesCount = 1,
                    NoiseFloorLevel = otdr.ToDecibels(otdr.NoiseStandardDeviation * OtdrPhysics.NormalDistribution98PercentDeviationRatio, measurementParameters.EnableIitNegativeNoise)
                },
                DataPoints = new DataPointsBlock
                {
                    TotalPointsCount = dataPointsGroup.PointsCount,
                    DataPointGroups = new[] 
                    {
                        dataPointsGroup
                    },
                    GroupsCount = 1
                },
                KeyEvents = new KeyEventsBlock()
            };
        }

        private static DataPointsGroup Convert(Trace trace, bool cloneFirstPoint)
        {
            Func<double, int> toInt = d => (int)(d * 1000);
            // Spreads the most negative sample over the 16-bit range, e.g. a minimum of -30 gives
            // about 0.45777, stored as 457 thousandths.
            double scaleFactor = -trace.Points.Min() / 65535 * toInt(1);
            // For minima closer to zero than about -0.0655 the factor would store as 0, so it is
            // set to one thousandth.
            if (toInt(scaleFactor) == 0)
                scaleFactor = 1.0 / toInt(1) + double.Epsilon;
            IEnumerable<double> points = trace.Points;
            var pointsCount = trace.Points.Length;
            if (cloneFirstPoint && trace.Points.Length > 0)
            {
                // The duplicated first sample keeps the point count one above the trace length.
                points = new[] { trace.Points[0] }.Concat(points);
                pointsCount++;
            }
            // Each sample is stored as -(int)(v/scaleFactor*1000); with the factor above, -30
            // becomes 65535 and -10 becomes 21845.
            return new DataPointsGroup
            {
                ScaleFactor = toInt(scaleFactor),
                PointsCount = pointsCount,
                Points = points.Select(v => (ushort)-toInt(v / scaleFactor)).ToArray()
            };
        }

        private static double DelayTimeToOwt(double delayTime)
        {
            // E.g. a 1e-8 s round-trip spacing becomes 50.
            return delayTime / 2 * 1e10; // s -> 100 ps
        }
    }
}

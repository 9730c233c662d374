/*
 * Adds simulated artefacts to a trace held as linear power samples, editing the caller's array in
 * place. Generate applies tail, beard, drop and polarization in that fixed order, each only when
 * its nullable coefficient is set, so each later effect works on the output of the earlier ones.
 * Three of the four effects are first-order exponential filters whose per-sample decay is
 * exp(-d/t), where d is the one-way sample spacing converted to kilometres. The helpers are static
 * and share no state.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using TraceGen.Utils;

namespace TraceGen
{
    /// <summary>
    /// Represents a generator of trace artifacts. All counterpart functions responsible for adding artifacts to the
    /// traces into the otdr.
    /// </summary>
    /// <inheritdoc />
    internal class TraceArtefactGenerator : ITraceArtefactGenerator
    {
        #region ITraceArtefactGenerator Implementation

        public double? TailCoefficient { get; set; }
        public double? BeardCoefficient { get; set; }
        public double? DropCoefficient { get; set; }
        public double? PolarizationCoefficient { get; set; }
        #endregion

        public void Generate(double[] linearPoints, double oneWayTimeResolution, double oneWayTimePulseLength)
        {
            if (TailCoefficient.HasValue)
                AddTail(linearPoints, oneWayTimeResolution, TailCoefficient.Value);

            if (BeardCoefficient.HasValue)
                AddBeard(linearPoints, oneWayTimeResolution, BeardCoefficient.Value);

            // AddDrop alone needs the pulse length, which sets how many leading samples seed its
            // peak reference.
            if (DropCoefficient.HasValue)
                AddDrop(linearPoints, oneWayTimeResolution, oneWayTimePulseLength, DropCoefficient.Value);

            if (PolarizationCoefficient.HasValue)
                AddPolarization(linearPoints, oneWayTimeResolution, PolarizationCoefficient.Value);
        }

        /// <summary>
        /// Runs four in-place smoothing passes in sequence, each over the previous pass's result; a
        /// pass mixes in its first item times k and spans its second item divided by the sample
        /// spacing in km, e.g. 0.4 over 0.01 km is 40 samples.
        /// </summary>
        private static void AddTail(double[] points, double oneWayTimeResolution, double k)
        {
            var taps = new[] {
                Tuple.Create(0.00095, 0.4),
                Tuple.Create(0.00085, 0.105),
                Tuple.Create(0.000048, 1.8),
                Tuple.Create(0.000045, 6.0)
            };

            var a = OneWayTimeInSecToDistanceInKm(oneWayTimeResolution);
            foreach (var tab in taps)
                PonFilter(points, tab.Item1 * k, tab.Item2, a);
        }

        /// <summary>
        /// Adds k times a forward difference to each sample; Generate always uses the default owt
        /// of 0, giving indexBegin 0 and indexD 1, so sample i gains k*(p[i]-p[i+1]) and the last
        /// sample is unchanged.
        /// </summary>
        private static void AddBeard(double[] points, double oneWayTimeResolution, double k, double owt = 0)
        {
            if (points == null || points.Length == 0)
                return;

            var indexBegin = Math.Max((int)(owt / oneWayTimeResolution), 0); // time offset
            var indexD = Math.Min((int)(owt / oneWayTimeResolution / 8) + 1, points.Length); // for owt==0 indexD==1
            // Reads come from the untouched array and writes go to the copy, so no difference sees
            // an already modified neighbour; the copy is written back at the end.
            var pointsSource = (double[])points.Clone();

            for (int i = indexBegin; i < points.Length - indexD; ++i)
            {
                var v = points[i - indexBegin] - points[i - indexBegin + indexD];
                v *= k;
                pointsSource[i] += v;
            }
            pointsSource.CopyTo(points, 0);
        }

        /// <summary>
        /// Pushes each sample away from an exponentially smoothed copy f by points[i] = pp +
        /// 0.1*k*kA*(pp - f), raising samples above f and lowering those below it; f is fed the
        /// pre-write values, so earlier edits do not feed back.
        /// </summary>
        private static void AddDrop(double[] points, double oneWayTimeResolution, double oneWayTimePulseLength, double k)
        {
            if (points == null || points.Length == 0)
                return;

            // Pulse length in samples rounded to nearest, clamped to at least 1 so Take below is
            // never empty; e.g. 1e-7 s over 2.5e-8 s gives 4, so the first 8 samples seed the
            // peak.
            var pulseTime = (int)(oneWayTimePulseLength / oneWayTimeResolution + 0.5);
            pulseTime = Math.Min(Math.Max(pulseTime, 1), points.Length);

            var t = 0.001;

            var viewData = points;

            // E.g. a spacing of 0.0005 km gives exp(-0.5), about 0.607 kept per sample.
            var valMulLocal = Math.Exp(-OneWayTimeInSecToDistanceInKm(oneWayTimeResolution) / t);
            var valMulInvLocal = 1.0 - valMulLocal;
            var max = points.Take(2 * pulseTime).Max();

            // The seed peak is at least 1% of the global maximum and is raised by each larger
            // sample before use, so for non-negative data f never exceeds max and kA stays within
            // 0..1.
            var maxLevel = MaxLevel(points);
            max = Math.Max(max, maxLevel * 0.01);
            var backPowerLocal = 0.1;
            var val0 = -backPowerLocal * k;
            // The first sample seeds the smoother and is never modified.
            var dataFilteredVal = viewData[0];
            for (int i = 1; i < viewData.Length; ++i)
            {
                var pp = points[i];
                if (pp > max)
                    max = pp;
                dataFilteredVal = dataFilteredVal * valMulLocal + pp * valMulInvLocal;
                // Samples where the smoothed level is far below the sample or the peak are left
                // unchanged.
                if (dataFilteredVal < pp * 0.001)
                    continue; // ~30dB
                if (dataFilteredVal < max * 0.0001)
                    continue; // ~40dB
                var kA = Math.Abs(dataFilteredVal) / max;
                points[i] = pp * (1.0 - val0 * kA) + dataFilteredVal * val0 * kA;
            }
        }

        /// <summary>
        /// Adds a pseudo-random ripple to samples at or below half the peak, derived from the
        /// difference of two exponential smoothers and passed through a 0.3/0.7 smoothing of its
        /// own before being added.
        /// </summary>
        private static void AddPolarization(double[] points, double oneWayTimeResolution, double k)
        {
            if (points == null || points.Length == 0)
                return;

            var maxLevel = MaxLevel(points) / 2.0;

            // filter to compute carrier
            var t1 = 0.03; // sec, for DWDM
            var delay1 = OneWayTimeInSecToDistanceInKm(oneWayTimeResolution);
            var valMul1Local = Math.Exp(-delay1 / t1);
            // Its per-sample factor is the cube of the first one's, so the second smoother forgets
            // three times faster.
            var valMul2Local = Math.Exp(-3 * delay1 / t1);

            // compute polarization distribution
            var accum1 = points[0];
            var accum2 = accum1;
            var v1 = 0.0;
            for (int i = 1; i < points.Length; ++i)
            {
                var x = points[i];

                const int valMaskLocal = (1 << 7) - 1;
                accum1 = accum1 * valMul1Local + x * (1.0 - valMul1Local);
                accum2 = accum2 * valMul2Local + x * (1.0 - valMul2Local);
                // Both smoothers advance on every sample, but v1 changes only for samples that get
                // modified.
                if (x > maxLevel)
                    continue;
                // The mask wraps the value into 0..127 for a cosine from 1 down to -1; e.g. 300 &
                // 127 = 44.
                var i2 = (int)((accum1 - accum2) / x * 100000000) & valMaskLocal;
                var val1 = x * k * Math.Cos((Math.PI * i2) / valMaskLocal);
                v1 = v1 * 0.3 + val1 * 0.7;
                points[i] = x + v1;
            }
        }

        /// <summary>
        /// Blends each sample in (begin, end) with a running exponential average by weight a, using
        /// step = exp(-1/pT) per sample (pT = 40 gives 0.9753); the average takes pre-write values
        /// and the sample at begin only seeds it.
        /// </summary>
        private static void PonFilter(double[] points, double a, double pT, int begin, int end)
        {
            if (points == null || points.Length == 0)
                return;

            if (begin > end)
                return;

            var step = Math.Exp(-(1.0) / pT);
            var mulDataDecay = 1 - step;
            var filtered = points[begin];

            for (int i = begin + 1; i < end; ++i)
            {
                var x = points[i];
                filtered = filtered * step + x * mulDataDecay;
                points[i] = x * (1.0 - a) + filtered * a;
            }
        }

        private static void PonFilter(double[] points, double a, double t, double lengthResolution)
        {
            if (points == null || points.Length == 0)
                return;

            // Converts the span t into samples by dividing by the spacing in km, then filters the
            // whole array.
            PonFilter(points, a, t / lengthResolution, 0, points.Length);
        }

        private static double OneWayTimeInSecToDistanceInKm(double timeInSec)
        {
            // E.g. 1e-8 s at index 1.475 gives about 2.0325 m, that is 0.0020325 km.
            return Physics.OneWayTimeToDistance(timeInSec, 1.475) / 1000;
        }

        private static double MaxLevel(double[] points)
        {
            // Callers return early on empty arrays first, since Enumerable.Max throws on an empty
            // sequence.
            return points.Max();
        }
    }
}

/*
 * Measures loss and attenuation of the fiber between two markers given in raw one-way time. Both
 * markers are mapped to distance through the RawOwt-to-Distance transform. Their levels are read
 * from the trace by linear interpolation or, when approximation is set, from a least-squares fit
 * over the interval between them.
 */
using System;

using Brasazo.FiberizerModel;
using Brasazo.FiberizerModel.Utils;
using Brasazo.PortableGeometry;
using Brasazo.SharedCommons;
using SorMath = Brasazo.FiberizerModel.Utils.SorMath;

namespace Brasazo.SorExaminer.DomainModel.Sor
{
    public class LossAttenuationCalculator
    {
        /// <param name="approximation">true if Least Squares loss should be used</param>
        public LossAttenuationCalculator(ISpaceTrasnformationProvider provider, DataPointsCollection points, bool approximation, Owt m1RawOwt, Owt m2RawOwt)
        {
            var transform = provider.GetTransform(Space.RawOwt, Space.Distance);
            M1Len = SorMath.TransformX(transform, m1RawOwt).Value;
            M2Len = SorMath.TransformX(transform, m2RawOwt).Value;
            M2MinusM1Len = Math.Abs(M2Len - M1Len);
            Db b = points[m1RawOwt, ApproximationMode.Linear].Y;
            Db c = points[m2RawOwt, ApproximationMode.Linear].Y;
            if (approximation)
            {
                Owt a = m1RawOwt.Min(m2RawOwt);
                Owt d = m1RawOwt.Max(m2RawOwt);
                a = SorMath.Clamp((Owt)0, points.MaxOwt, a);
                d = SorMath.Clamp((Owt)0, points.MaxOwt, d);
                Lsa = points.Lsa(a, d);
                b = Lsa.F_RawOwt(m1RawOwt);
                c = Lsa.F_RawOwt(m2RawOwt);
            }
            // Signing by marker order makes Loss the level at the nearer marker minus the level at
            // the farther one, whichever is M1. For example, levels -10 at 1 and -10.6 at 3 give
            // Loss 0.6 and attenuation 0.3. Equal lengths give 0.
            Loss = Math.Sign(M1Len - M2Len) * (c.Value - b.Value);
            Attenuation = (DbByKm)(M2MinusM1Len == 0 ? 0 : Loss / M2MinusM1Len);
        }

        public LsaCoeffsByOwt Lsa { get; set; }

        public DbByKm Attenuation { get; set; }

        public double Loss { get; set; }

        public double M1Len { get; set; }

        public double M2Len { get; set; }

        public double M2MinusM1Len { get; set; }
    }
}

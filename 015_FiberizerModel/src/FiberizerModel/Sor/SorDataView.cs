/*
 * Wraps a SorData in a view that works in a coordinate space chosen by the caller. The given
 * matrix is kept as the output transform, and the inverted matrix is used as the input transform.
 * Each query first maps an incoming Owt through the input matrix into the data's own space, then
 * reads points, pulse spacing, least-squares coefficients or indices. Min and Max go the other
 * way, mapping the data's range out through the output matrix.
 */
using Brasazo.FiberizerModel.Utils;
using Brasazo.PortableGeometry;
using Brasazo.SharedCommons;
using SorMath = Brasazo.FiberizerModel.Utils.SorMath;

namespace Brasazo.SorExaminer.DomainModel.Sor
{
    public interface ISorDataView
    {
        DataPoint GetPoint(Owt owt, ApproximationMode approximationMode);
        Ns GetPulseLenght(Owt owt);
        Db GetNoiseFloorLevel();
        LsaCoeffsByOwt Lsa(Owt begin, Owt end);
        int IndexOf(Owt owt);
        Matrix GetOutputTransform();
        double Max { get; }
        double Min { get; }
        SorData Target { get; }
    }

    public static class SorView
    {
        private sealed class View : ISorDataView
        {
            public View(SorData target, Matrix transform)
            {
                Target = target;
                _output = transform;
                // Inversion runs after _output is assigned, and _input takes the inverted
                // transform that queries use to map values back into data space.
                transform.Invert();
                _input = transform;
            }

            public DataPoint GetPoint(Owt owt, ApproximationMode approximationMode)
            {
                return Target.DataPoints[SorMath.TransformX(_input, owt), approximationMode];
            }

            public Ns GetPulseLenght(Owt owt)
            {
                return Target.DataPoints.DataSpacing[SorMath.TransformX(_input, owt)].Length;
            }

            public Db GetNoiseFloorLevel()
            {
                // The stored level is multiplied by its scale factor and 1e-3; for example, level
                // 50000 with factor 1 gives 50 dB.
                return Target.NoiseFloorLevel * Target.NoiseFloorScaleFactor * 1.0e-3;
            }
            
            public LsaCoeffsByOwt Lsa(Owt begin, Owt end)
            {
                Owt iBegin = SorMath.TransformX(_input, begin);
                Owt iEnd = SorMath.TransformX(_input, end);
                // Both bounds are mapped separately, so the fit covers the data-space interval
                // between them.
                return Target.DataPoints.Lsa(iBegin, iEnd);
            }

            public int IndexOf(Owt owt)
            {
                return Target.DataPoints.IndexOf(SorMath.TransformX(_input, owt));
            }

            public Matrix GetOutputTransform()
            {
                return _output;
            }

            public SorData Target { get; private set; }
            
            public double Max
            {
                get { return (_output.TransformX(Target.DataPoints.MaxOwt)); }
            }

            public double Min
            {
                // The lower bound is the data-space origin, Owt 0, mapped through the output
                // transform.
                get { return (_output.TransformX((Owt)0)); }
            }

            private readonly Matrix _input;
            private readonly Matrix _output;
        }

        public static ISorDataView GetView(this SorData data, Matrix transform)
        {
            return new View(data, transform);
        }
    }
}

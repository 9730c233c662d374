/*
 * Reads a trace's level at a normalized X and returns it as a normalized Y, clamped at both ends
 * of the trace.
 */
using SharpDX;
using Brasazo.PortableGeometry;
using Brasazo.PortableGeometry.Extensions;
using Brasazo.SorExaminer.DomainModel.Sor;

namespace Brasazo.SorExaminer
{
    public static class TraceExt
    {
        /// <summary>
        /// Calculate length by X normalized coordinate
        /// </summary>
        /// <param name="t"></param>
        /// <param name="len"></param>
        /// <param name="useVerticalOffset"></param>
        /// <returns></returns>
        public static double NormXtoY(this TraceViewModel t, double len, bool useVerticalOffset = false)
        {
            var lenM = t.NormToTrace.TransformX(len);
            Db db;
            // Times outside the data are clamped: for example, a lenM of -3 gives the first
            // point's Y, and anything past MaxOwt gives the last point's Y. Times in between are
            // interpolated linearly.
            if (lenM < 0)
                db = t.SorTrace.DataPoints[0].Y;
            else if (lenM > t.SorTrace.DataPoints.MaxOwt)
                db = t.SorTrace.DataPoints[t.SorTrace.DataPoints.Count - 1].Y;
            else
                db = t.SorTrace.DataPoints[(Owt)lenM, ApproximationMode.Linear].Y;
            // The offset is subtracted in trace units, before the level is mapped to normalized Y.
            if (useVerticalOffset)
                db -= t.VerticalOffset;
            return t.TraceToNorm.TransformY(db.Value);
        }
    }
}

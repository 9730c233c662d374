using System.Linq;
using Brasazo.PortableGeometry;
using Brasazo.PortableGeometry.Extensions;
using Brasazo.SorExaminer.DomainModel.Sor;

namespace Brasazo.FiberizerModel.Utils
{
    public static class SorMatrixExt
    {
        // The X coordinates (markers in the view's space) into one-way times by the transform.
        public static Owt[] TransformArrOwtX(this Matrix m, double[] xs)
        {
            return xs.Select(x => (Owt)m.TransformX(x)).ToArray();
        }
    }
}

/*
 * Adds a DataPoint-to-Point conversion and gives the raw-data envelope mapped into any space that
 * GetTransform supports.
 */
using System.Linq.Expressions;

using Brasazo.PortableGeometry;
using Brasazo.SharedCommons.Mvvm;

namespace Brasazo.SorExaminer.DomainModel.Sor
{
    public static class DataPointExt
    {
        public static Point AsPointP(this DataPoint p)
        {
            return new Point(p.X, p.Y);
        }
    }

    public static class SorDataExt
    {
// ReSharper disable InconsistentNaming
        public static Rect GetEnvelope(this ISpaceTrasnformationProvider sorData, Space space)
        {
            var rect = sorData.RawOwtEnvelope;
            // The rectangle starts in RawOwt space, so the RawOwt-to-target transform is applied
            // to it.
            rect.Transform(sorData.GetTransform(Space.RawOwt, space));
            return rect;
        }
    }
}

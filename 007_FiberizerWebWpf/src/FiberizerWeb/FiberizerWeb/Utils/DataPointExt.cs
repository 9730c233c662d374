/*
 * Converts a DataPoint to a WPF Point by copying its X and Y values.
 */
using System.Windows;
using Brasazo.SorExaminer.DomainModel.Sor;

namespace FiberizerWeb.Utils
{
    public static class DataPointExt
    {
        public static Point AsPoint(this DataPoint p)
        {
            return new Point(p.X, p.Y);
        }
    }
}

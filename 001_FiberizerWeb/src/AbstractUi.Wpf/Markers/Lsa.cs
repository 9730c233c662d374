/*
 * Fits a straight line y = K·x + L and evaluates it with F. K and L come from ordinary least
 * squares, either over an inclusive index range of vectors or over any point sequence. They can
 * also come from the line through two points or be given directly. Single-point, empty or vertical
 * inputs fall back to fixed coefficients instead of failing, while an invalid index range throws.
 */
namespace FiberizerWeb.AbstractUi.Markers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Point = Brasazo.PortableGeometry.Point;
    using Vector2 = SharpDX.Vector2;

    /// <summary>
    ///  Линейная статическая аппроксимация.
    /// </summary>
    public class Lsa
    {
        public double K { get; private set; }
        public double L { get; private set; }

        /// <summary>
        /// from and till are inclusive indices; when they are equal, the result is a horizontal
        /// line through that point's Y.
        /// </summary>
        public Lsa(IList<Vector2> points, int from, int till)
        {
            if (from < 0 || from > till)
            {
                throw new ArgumentOutOfRangeException("from", "till < from");
            }

            if (points.Count < till)
            {
                throw new ArgumentOutOfRangeException("till", "points.Count < till");
            }

            if (from == till)
            {
                K = 0;
                L = points[from].Y;
                return;
            }

            // Example: the points (0,1), (1,3) and (2,5) give means 1 and 3, sum1 = 4 and sum2 =
            // 2, so K = 2 and L = 3 − 2·1 = 1.
            double sumX = 0;
            double sumY = 0;
            for (int i = from; i <= till; i++)
            {
                sumX += points[i].X;
                sumY += points[i].Y;
            }
            int N = till - from + 1;
            double midX = sumX / N;
            double midY = sumY / N;

            double sum1 = 0;
            double sum2 = 0;
            for (int i = from; i <= till; i++)
            {
                double x = points[i].X;
                double y = points[i].Y;
                sum1 += (x - midX) * (y - midY);
                sum2 += (x - midX) * (x - midX);
            }

            // When every X is equal, no slope can be fitted, and the result is set to K = 1 and L
            // = 0.
            if (sum2 == 0)
            {
                K = 1;
                L = 0;
                return;
            }

            K = sum1 / sum2;
            L = midY - K * midX;
        }

        /// <summary>
        /// The sequence is enumerated several times, so it has to yield the same points on each
        /// pass. An empty sequence gives the zero line, and a single point gives a horizontal line
        /// through its Y.
        /// </summary>
        public Lsa(IEnumerable<Point> points)
        {
            if (!points.Any())
            {
                K = 0;
                L = 0;
                return;
            }

            if (!points.Skip(1).Any())
            {
                K = 0;
                Point point = points.First();
                L = point.Y;
                return;
            }

            double sumX = 0;
            double sumY = 0;
            int N = 0;
            foreach (var point in points)
            {
                sumX += point.X;
                sumY += point.Y;
                N++;
            }

            double midX = sumX / N;
            double midY = sumY / N;

            double sum1 = 0;
            double sum2 = 0;
            foreach (var point in points)
            {
                double x = point.X;
                double y = point.Y;
                sum1 += (x - midX) * (y - midY);
                sum2 += (x - midX) * (x - midX);
            }

            if (sum2 == 0)
            {
                K = 1;
                L = 0;
                return;
            }

            K = sum1 / sum2;
            L = midY - K * midX;
        }

        public Lsa(double k, double l)
        {
            K = k;
            L = l;
        }

        /// <summary>
        /// Line through a and b; for example, a = (0,1) and b = (2,5) give K = 4/2 = 2 and L = (2·1
        /// − 0·5)/2 = 1. When the X values differ by less than 1e-20, K and L are both 0.
        /// </summary>
        public Lsa(Point a, Point b)
        {
            double denominator = b.X - a.X;
            if (Math.Abs(denominator) < 0.00000000000000000001)
            {
                K = 0;
                L = 0;
                return;
            }

            K = (b.Y - a.Y) / denominator;
            L = (b.X * a.Y - a.X * b.Y) / denominator;
        }

        public double F(double x)
        {
            return K * x + L;
        }
    }
}

using Brasazo.PortableGeometry;

namespace Brasazo.SharedCommons.Intervals
{
    public static class RectExt
    {
        /// <summary>
        /// Преобразует прямоугольник в координаты курсора в интервал
        /// </summary>
        public static Interval HorizontalInterval(this Rect r)
        {
            return new Interval(
                l: r.Left,
                r: r.Right
                );
        }
    }
}

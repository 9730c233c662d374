/*
 * Extension helpers that derive new rects from old ones. The clamp and per-edge or per-corner
 * resize helpers all rebuild through Edges, the two-point constructor, so edges that cross over
 * are swapped rather than rejected.
 */
namespace Brasazo.PortableGeometry
{
    using System;
    using Extensions;

    public static class RectUtils
    {
        /// <summary>
        /// Grows <paramref name="r"/> about its center to at least <paramref name="minSize"/>.
        /// </summary>
        public static Rect CoerceMinSize(Rect r, Size minSize)
        {
            // Returns r unchanged when both lengths already suffice. Otherwise, (0, 0, 2, 10) with
            // minimum (4, 4) keeps its center (1, 5) and becomes (-1, 0, 4, 10).
            if (r.Width >= minSize.Width && r.Height >= minSize.Height)
            {
                return r;
            }
            var center = r.Center();
            var width = Math.Max(r.Width, minSize.Width);
            var height = Math.Max(r.Height, minSize.Height);
            return new Rect(center.X - width / 2, center.Y - height / 2, width, height);
        }

        public static Point Center(this Rect r)
        {
            return new Point(r.Left + r.Width / 2, r.Top + r.Height / 2);
        }

        public static Rect DoOffset(this Rect r, Vector v)
        {
            // Goes through the checked constructor, so offsetting an Empty rect throws because its
            // width is negative.
            return new Rect(r.X + v.X, r.Y + v.Y, r.Width, r.Height);
        }

        /// <summary>
        /// The transform from <paramref name="a"/> to <paramref name="b"/>.
        /// </summary>
        public static Matrix ToRect(this Rect a, Rect b)
        {
            // Throws when a has zero width or height. For example, (0, 0, 2, 2) to (10, 10, 4, 6)
            // scales by 2 and 3 and then shifts, so (1, 1) lands on (12, 13).
            return Matrix.Identity.RectToRect(a, b);
        }

        /// <summary>
        /// Inclusive at both ends; for Empty, Left is positive infinity and Right negative
        /// infinity, so no x is inside.
        /// </summary>
        public static bool ContainsX(this Rect r, double x)
        {
            return x >= r.Left && x <= r.Right;
        }

        public static bool ContainsY(this Rect r, double y)
        {
            return y >= r.Top && y <= r.Bottom;
        }

        /// <summary>
        /// Clamps the left and right edges of <paramref name="r"/> between <paramref name="a"/> and <paramref name="b"/> (in any order).
        /// </summary>
        public static Rect ClampHorizontally(this Rect r, double a, double b)
        {
            // The bounds may come in either order; clamping (-5, 0, 20, 1) between 0 and 10 gives
            // left 0, right 10.
            var min = Math.Min(a, b);
            var max = Math.Max(a, b);
            return Edges(r.Left.Clamp(min, max), r.Top, r.Right.Clamp(min, max), r.Bottom);
        }

        /// <summary>
        /// The vector moves only the named edges. Moving the left edge of (0, 0, 10, 10) by 15 puts
        /// it past the right edge at 10, and Edges returns x 10 with width 5.
        /// </summary>
        public static Rect ChangeTopLeft(this Rect r, Vector v) { return Edges(r.Left + v.X, r.Top + v.Y, r.Right, r.Bottom); }
        public static Rect ChangeTopRight(this Rect r, Vector v) { return Edges(r.Left, r.Top + v.Y, r.Right + v.X, r.Bottom); }
        public static Rect ChangeBottomLeft(this Rect r, Vector v) { return Edges(r.Left + v.X, r.Top, r.Right, r.Bottom + v.Y); }
        public static Rect ChangeBottomRight(this Rect r, Vector v) { return Edges(r.Left, r.Top, r.Right + v.X, r.Bottom + v.Y); }
        public static Rect ChangeLeft(this Rect r, Vector v) { return Edges(r.Left + v.X, r.Top, r.Right, r.Bottom); }
        public static Rect ChangeRight(this Rect r, Vector v) { return Edges(r.Left, r.Top, r.Right + v.X, r.Bottom); }
        public static Rect ChangeTop(this Rect r, Vector v) { return Edges(r.Left, r.Top + v.Y, r.Right, r.Bottom); }
        public static Rect ChangeBottom(this Rect r, Vector v) { return Edges(r.Left, r.Top, r.Right, r.Bottom + v.Y); }

        private static Rect Edges(double left, double top, double right, double bottom)
        {
            return new Rect(new Point(left, top), new Point(right, bottom));
        }
    }
}

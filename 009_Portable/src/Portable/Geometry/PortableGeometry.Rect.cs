/*
 * An axis-aligned rectangle stored as left, top, width and height, with an Empty value
 * (positive-infinite position, negative-infinite size) that Union absorbs and Transform leaves
 * alone. Area and the matrix extensions move rects through Transform, which replaces a rect by the
 * bounding box of its transformed corners.
 */
namespace Brasazo.PortableGeometry
{
    using System;

    public struct Rect
    {
        private double _x;
        private double _y;
        private double _width;
        private double _height;

        public Rect(double x, double y, double width, double height)
        {
            // Negative lengths throw here. Only the Empty getter bypasses this check, which is why
            // IsEmpty can test the width alone; default(Rect) is a 0 by 0 rect at the origin and
            // is not empty.
            if (width < 0 || height < 0)
            {
                throw new ArgumentException("Width and Height cannot be negative.");
            }
            _x = x;
            _y = y;
            _width = width;
            _height = height;
        }

        /// <summary>
        /// Normalizes any two corners, so swapped points never throw; (4, 1) and (1, 3) give x 1, y
        /// 1, width 3, height 2.
        /// </summary>
        public Rect(Point point1, Point point2)
        {
            _x = Math.Min(point1.X, point2.X);
            _y = Math.Min(point1.Y, point2.Y);
            _width = Math.Max(Math.Max(point1.X, point2.X) - _x, 0);
            _height = Math.Max(Math.Max(point1.Y, point2.Y) - _y, 0);
        }

        public Rect(Point location, Size size)
        {
            // An Empty size yields Empty instead of a rect with negative lengths.
            if (size.IsEmpty)
            {
                this = Empty;
                return;
            }
            _x = location.X;
            _y = location.Y;
            _width = size.Width;
            _height = size.Height;
        }

        public Rect(Size size)
            : this(new Point(), size)
        { }

        public static Rect Empty
        {
            get { return new Rect { _x = double.PositiveInfinity, _y = double.PositiveInfinity, _width = double.NegativeInfinity, _height = double.NegativeInfinity }; }
        }

        public bool IsEmpty { get { return _width < 0; } }

        public double X { get { return _x; } }
        public double Y
        {
            get { return _y; }
            set
            {
                if (IsEmpty)
                {
                    throw new InvalidOperationException("Cannot modify an Empty rect.");
                }
                _y = value;
            }
        }

        public double Width { get { return _width; } }
        public double Height { get { return _height; } }
        public double Left { get { return _x; } }
        public double Top { get { return _y; } }
        public double Right { get { return IsEmpty ? double.NegativeInfinity : _x + _width; } }
        public double Bottom { get { return IsEmpty ? double.NegativeInfinity : _y + _height; } }
        public Point TopLeft { get { return new Point(Left, Top); } }
        public Point BottomRight { get { return new Point(Right, Bottom); } }

        /// <summary>
        /// Inclusive on all four edges; point.X - _width &lt;= _x is the same test as point.X &lt;=
        /// Right.
        /// </summary>
        public bool Contains(Point point)
        {
            return !IsEmpty && point.X >= _x && point.X - _width <= _x && point.Y >= _y && point.Y - _height <= _y;
        }

        public void Union(Rect rect)
        {
            // An Empty rect takes the other rect whole. Otherwise, (0, 0, 2, 2) united with (1, 1,
            // 3, 3) gives left 0, top 0 and width max(2, 4) - 0 = 4, and likewise height 4.
            if (IsEmpty)
            {
                this = rect;
                return;
            }
            if (rect.IsEmpty)
            {
                return;
            }
            double left = Math.Min(Left, rect.Left);
            double top = Math.Min(Top, rect.Top);
            // An infinite length on either side is set to positive infinity directly rather than
            // being derived from Right.
            _width = double.IsPositiveInfinity(rect.Width) || double.IsPositiveInfinity(Width)
                ? double.PositiveInfinity
                : Math.Max(Math.Max(Right, rect.Right) - left, 0);
            _height = double.IsPositiveInfinity(rect.Height) || double.IsPositiveInfinity(Height)
                ? double.PositiveInfinity
                : Math.Max(Math.Max(Bottom, rect.Bottom) - top, 0);
            _x = left;
            _y = top;
        }

        public static Rect Union(Rect rect1, Rect rect2)
        {
            rect1.Union(rect2);
            return rect1;
        }

        /// <summary>
        /// Replaces the rect by the bounds of its four transformed corners.
        /// </summary>
        public void Transform(Matrix matrix)
        {
            // An Empty rect stays Empty, so its infinite fields never reach the matrix.
            if (IsEmpty)
            {
                return;
            }
            // All four corners are needed because a flip or an off-diagonal term can move any
            // corner to the minimum; with x -> 10 - x, (2, 0, 3, 1) becomes x 5, width 3.
            var a = matrix.Transform(new Point(Left, Top));
            var b = matrix.Transform(new Point(Right, Top));
            var c = matrix.Transform(new Point(Left, Bottom));
            var d = matrix.Transform(new Point(Right, Bottom));
            double left = Math.Min(Math.Min(a.X, b.X), Math.Min(c.X, d.X));
            double top = Math.Min(Math.Min(a.Y, b.Y), Math.Min(c.Y, d.Y));
            _width = Math.Max(Math.Max(a.X, b.X), Math.Max(c.X, d.X)) - left;
            _height = Math.Max(Math.Max(a.Y, b.Y), Math.Max(c.Y, d.Y)) - top;
            _x = left;
            _y = top;
        }

        /// <summary>
        /// Compares raw fields, so two Empty rects compare equal.
        /// </summary>
        public static bool operator ==(Rect rect1, Rect rect2)
        {
            return rect1._x == rect2._x && rect1._y == rect2._y && rect1._width == rect2._width && rect1._height == rect2._height;
        }

        public static bool operator !=(Rect rect1, Rect rect2) { return !(rect1 == rect2); }
    }
}

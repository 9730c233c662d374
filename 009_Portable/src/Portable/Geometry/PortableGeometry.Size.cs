/*
 * A non-negative width and height, with a distinct Empty value marked by negative infinity.
 */
namespace Brasazo.PortableGeometry
{
    using System;

    public struct Size
    {
        private double _width;
        private double _height;

        public Size(double width, double height)
        {
            // Only Empty can hold negative lengths, since it sets the fields directly;
            // default(Size) is 0 by 0 and is not empty.
            if (width < 0 || height < 0)
            {
                throw new ArgumentException("Width and Height cannot be negative.");
            }
            _width = width;
            _height = height;
        }

        public static Size Empty { get { return new Size { _width = double.NegativeInfinity, _height = double.NegativeInfinity }; } }
        public bool IsEmpty { get { return _width < 0; } }

        public double Width { get { return _width; } }
        public double Height { get { return _height; } }

        /// <summary>
        /// Compares raw fields, so two Empty sizes are equal even though their lengths are
        /// infinite.
        /// </summary>
        public static bool operator ==(Size size1, Size size2) { return size1._width == size2._width && size1._height == size2._height; }
        public static bool operator !=(Size size1, Size size2) { return !(size1 == size2); }
    }
}

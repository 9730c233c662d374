/*
 * Lets a Rect test a SharpDX Vector2 by first converting it to a geometry Point.
 */
using System;
using System.Linq;
using System.Windows;
using SharpDX;

namespace Brasazo.PortableGeometry.Extensions
{
    public static class RectExt
    {
        public static bool Contains(this Rect rect, Vector2 vector)
        {
            return rect.Contains(XnaConversion.ToPoint(vector));
        }
    }
}

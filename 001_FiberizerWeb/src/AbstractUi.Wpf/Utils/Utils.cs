using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Point = Brasazo.PortableGeometry.Point;
using Rect = Brasazo.PortableGeometry.Rect;
using Vector = Brasazo.PortableGeometry.Vector;

namespace FiberizerWeb.AbstractUi.Utils
{
	public static class Utils
	{
		/// <summary>
		///   Puts the top left corner of the element at the point of its <see cref="Canvas"/>.
		/// </summary>
		public static void PlaceAt(UIElement element, Point point)
		{
			Canvas.SetLeft(element, point.X);
			Canvas.SetTop(element, point.Y);
		}

		/// <summary>
		///   Lays the element over the rect of its <see cref="Canvas"/>.
		/// </summary>
		public static void Place(FrameworkElement element, Rect rect)
		{
			PlaceAt(element, rect.TopLeft);
			element.Width = rect.Width;
			element.Height = rect.Height;
		}

		public static Vector GetChange(DragDeltaEventArgs e) => new(e.HorizontalChange, e.VerticalChange);

		private const double EarthRadiusKm = 6378.137;

		/// <summary>
		///   The spherical Mercator x (km east of Greenwich) of a longitude in degrees.
		/// </summary>
		public static double LongitudeDegToKm(double longitude) => EarthRadiusKm * longitude * Math.PI / 180;

		/// <summary>
		///   The spherical Mercator y (km north of the equator) of a latitude in degrees.
		/// </summary>
		public static double LatitudeDegToKm(double latitude) => EarthRadiusKm * Math.Log(Math.Tan(Math.PI / 4 + latitude * Math.PI / 360));
	}
}

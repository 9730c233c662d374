using System;
using System.Linq;
using System.Windows;
using Brasazo.FiberizerModel.Utils;
using Brasazo.PortableGeometry.Extensions;
using Brasazo.SorExaminer.DomainModel.Sor;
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

		/// <summary>
		///   Where a map without locations looks (longitude, latitude): Greenwich.
		/// </summary>
		public static System.Windows.Point GeoMapDefaultCenter => new System.Windows.Point(0, 51.48);

		public static double DegreeToRadian(double degrees) => degrees * Math.PI / 180;

		public static System.Windows.Point Center(System.Windows.Rect rect) => new System.Windows.Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2);

		/// <summary>
		///   The view port moved up or down to the middle of the trace's levels within its distance span; null when the
		///   trace has no point there.
		/// </summary>
		public static Rect? GetCenteredViewPort(SorData sorData, Rect viewPort)
		{
			var toNorm = sorData.GetTransform(Space.RawOwt, Space.Owt) * OwtUtils.GetOwtToNorm(sorData);
			var levels = sorData.DataPoints
				.Select(p => toNorm.Transform(new Point(p.X.Value, p.Y.Value)))
				.Where(p => p.X >= viewPort.Left && p.X <= viewPort.Right)
				.Select(p => p.Y)
				.ToList();
			if (levels.Count == 0)
				return null;
			var middle = (levels.Min() + levels.Max()) / 2;
			return new Rect(viewPort.X, middle - viewPort.Height / 2, viewPort.Width, viewPort.Height);
		}
	}
}

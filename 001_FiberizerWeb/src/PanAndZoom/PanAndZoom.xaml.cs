/*
 * Lets the user pan and resize a viewport, kept in normalised coordinates, by dragging a frame and
 * its thumbs, and by clicking. Pixel changes from drags and click positions become normalised
 * values through ScreenToNorm. During measure, NormToScreen places the frame back on screen. A
 * click not preceded by a drag centres the viewport on the pointer, and a double click swaps the
 * viewport with a remembered alternative. When MinSize changes, it limits how small the viewport
 * may be, together with the frame's own pixel minimum.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Brasazo.PortableGeometry;
using Brasazo.PortableGeometry.Extensions;
using Brasazo.PortableGeometry.Utils;
using FiberizerWeb.AbstractUi.Base;
using FiberizerWeb.AbstractUi.Utils;
using Rect = Brasazo.PortableGeometry.Rect;
using Size = System.Windows.Size;
using Vector = Brasazo.PortableGeometry.Vector;

namespace FiberizerWeb.AbstractUi.PanAndZoom
{
	public partial class PanAndZoom : ViewPortUserControl
	{
		/// <summary>
		/// Set by any drag step and cleared by the next click, so the click that follows a drag is
		/// ignored once.
		/// </summary>
		private bool _dragging;

		public Size MinSize
		{
			get => (Size)GetValue(MinSizeProperty);
			set => SetValue(MinSizeProperty, value);
		}

		public double VerticalOffset
		{
			get => (double)GetValue(VerticalOffsetProperty);
			set => SetValue(VerticalOffsetProperty, value);
		}

		public static readonly DependencyProperty MinSizeProperty =
			DependencyProperty.Register(
				"MinSize",
				typeof(Size),
				typeof(PanAndZoom),
				new PropertyMetadata(
					new Size(),
					OnMinSizeChanged));

		private static readonly Rect Norm = new(0, 0, 1, 1);
		/// <summary>
		/// Viewport that a double click swaps in; it starts as the whole unit square.
		/// </summary>
		private Rect _alternativeViewPort = Norm;

		private static void OnMinSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((PanAndZoom)d).OnMinSizeChanged();

		private void OnMinSizeChanged()
		{
			// Applies the new minimum to the current viewport right away.
			ViewPort = RectUtils.CoerceMinSize(ViewPort, GetEffectiveMinSize());
		}

		public static readonly DependencyProperty VerticalOffsetProperty =
			DependencyProperty.Register(
				"VerticalOffset",
				typeof(double),
				typeof(PanAndZoom),
				new PropertyMetadata(0d, OnVerticalOffsetChanged));

		private static void OnVerticalOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((PanAndZoom)d).OnVerticalOffsetChanged();

		/// <summary>
		/// VerticalOffset only shifts where the frame is drawn, so a new measure is enough.
		/// </summary>
		private void OnVerticalOffsetChanged()
		{
			InvalidateMeasure();
		}

		public PanAndZoom()
		{
			InitializeComponent();
		}

		protected override Size MeasureOverride(Size availableSize)
		{
			// The offset is added to the viewport in normalised units, before NormToScreen turns
			// it into the frame's screen rectangle.
			var screenRect = NormToScreen
				.Transform(ViewPort.DoOffset(new Vector(0, VerticalOffset)));
			Utils.Utils.Place(_frame, screenRect);
			return base.MeasureOverride(availableSize);
		}

		public static ThumbDirection GetThumbDirection(DependencyObject obj)
			=> (ThumbDirection)obj.GetValue(ThumbDirectionProperty);
		public static void SetThumbDirection(DependencyObject obj, ThumbDirection value)
			=> obj.SetValue(ThumbDirectionProperty, value);

		/// <summary>
		/// Attached to each thumb to pick which edge or corner a drag moves; All, the default, pans
		/// the whole viewport.
		/// </summary>
		public static readonly DependencyProperty ThumbDirectionProperty =
			DependencyProperty.RegisterAttached(
				"ThumbDirection",
				typeof(ThumbDirection),
				typeof(PanAndZoom),
				new PropertyMetadata(ThumbDirection.All));

		private void OnDragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
		{
			_dragging = true;
			// Each case converts this drag step's pixel change to normalised units and applies it
			// to the matching edge, corner or whole viewport.
			switch (GetThumbDirection((FrameworkElement)sender))
			{
			case ThumbDirection.All:
				ViewPort = ViewPort
					.DoOffset(ScreenToNorm.Transform(Utils.Utils.GetChange(e)));
				break;
			case ThumbDirection.Nw:
				ViewPort = ViewPort
					.ChangeTopLeft(ScreenToNorm.Transform(Utils.Utils.GetChange(e)));
				break;
			case ThumbDirection.Ne:
				ViewPort = ViewPort
					.ChangeTopRight(ScreenToNorm.Transform(Utils.Utils.GetChange(e)));
				break;
			case ThumbDirection.Sw:
				ViewPort = ViewPort
					.ChangeBottomLeft(ScreenToNorm.Transform(Utils.Utils.GetChange(e)));
				break;
			case ThumbDirection.Se:
				ViewPort = ViewPort
					.ChangeBottomRight(ScreenToNorm.Transform(Utils.Utils.GetChange(e)));
				break;
			case ThumbDirection.W:
				ViewPort = ViewPort
					.ChangeLeft(ScreenToNorm.Transform(Utils.Utils.GetChange(e)));
				break;
			case ThumbDirection.E:
				ViewPort = ViewPort
					.ChangeRight(ScreenToNorm.Transform(Utils.Utils.GetChange(e)));
				break;
			case ThumbDirection.N:
				ViewPort = ViewPort
					.ChangeTop(ScreenToNorm.Transform(Utils.Utils.GetChange(e)));
				break;
			case ThumbDirection.S:
				ViewPort = ViewPort
					.ChangeBottom(ScreenToNorm.Transform(Utils.Utils.GetChange(e)));
				break;
			}
		}

		private Brasazo.PortableGeometry.Size GetEffectiveMinSize()
		{
			// Before the control has a size, only MinSize is used. After that, the frame's
			// MinWidth and MinHeight in normalised units are combined with it through Op.Max.
			if (ActualWidth > 0.01 && ActualHeight > 0.01)
			{
				var frameMinSize = new Size(_frame.MinWidth, _frame.MinHeight);
				return Op.Max(ScreenToNorm.Transform(frameMinSize.ToSize()), MinSize.ToSize());
			}
			return MinSize.ToSize();
		}

		private void OnSingleClick(object sender, MouseButtonEventArgs e)
		{
			if (_dragging)
			{
				_dragging = false;
				return;
			}
			switch (e.ClickCount)
			{
				case 1:
				{
					// Centre of the viewport; the offset moves the viewport so that the clicked
					// canvas point, in normalised units, becomes the new centre.
					var center = ((Vector)ViewPort.TopLeft + (Vector)ViewPort.BottomRight) / 2;
					var offset =
						(Vector)(ScreenToNorm.Transform(e.GetPosition(_canvas).ToPoint()) -
						         center);
					ViewPort = ViewPort.DoOffset(offset);
					break;
				}
				case 2:
				{
					// If both the viewport and the alternative differ from the unit square, the
					// alternative is reset so this double click returns to the full view. E.g.
					// viewport A with alternative Norm swaps to Norm and stores A; a second double
					// click brings A back.
					if (ViewPort != Norm && _alternativeViewPort != Norm)
					{
						_alternativeViewPort = Norm;
					}
					var tmp = ViewPort;
					ViewPort = _alternativeViewPort;
					_alternativeViewPort = tmp;
					break;
				}
			}
		}
	}
}

/*
 * Draws dashed grid lines with text labels on a transparent canvas for the part of a client's
 * measurable area that ViewPort shows. A change to Client, ViewPort, the arranged size or the
 * client's NormToDistanceInSelectedUnit matrix leads to Draw. Draw refreshes the shared
 * viewport-to-screen matrices, builds a unit-to-screen matrix and then regenerates the ticks on
 * both axes. Tick values in the client's unit come from RulerUtils.CalcRuler. Lines and text
 * blocks are taken from a ControlsPool inside a generation that spans one redraw.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Brasazo.PortableGeometry;
using Brasazo.PortableGeometry.Extensions;
using Brasazo.SharedCommons.Mvvm.PropertyObserver;
using FiberizerWeb.AbstractUi.Utils;
using Line = System.Windows.Shapes.Line;
using Matrix = Brasazo.PortableGeometry.Matrix;
using Point = Brasazo.PortableGeometry.Point;
using Rect = Brasazo.PortableGeometry.Rect;
using Size = System.Windows.Size;

namespace FiberizerWeb.AbstractUi.Ruler
{
	public class FloatingRuler : UserControl
	{
		/// <summary>
		/// Screen coordinate, in pixels, up to which no line or label is drawn on either axis, so
		/// the corner where both axes meet stays empty.
		/// </summary>
		private const double EmptySquareSide = 20;
		private const double StrokeThickness = 1;
		/// <summary>
		/// Target spacing in pixels per tick: the width or height divided by this gives the tick
		/// count passed to CalcRuler, e.g. 600 px / 60 = at most 10 ticks.
		/// </summary>
		private const int CellSize = 60;
		private static readonly Thickness TextMargin = new(3);
		private static readonly Brush LineBrush = new SolidColorBrush(Colors.Gray);
		private static readonly DoubleCollection LineDash = new() {5, 5};

		/// <summary>
		/// Maps a value in the client's selected unit to screen pixels; each Draw that has a Client
		/// rebuilds it.
		/// </summary>
		private Matrix _traceToScreen = Matrix.Identity;

		private readonly ControlsPool _controlsPool;
		private readonly ViewPortAndRenderSize _viewPortAndRenderSize = new();
		/// <summary>
		/// Redraws when the current client's NormToDistanceInSelectedUnit changes; its Value
		/// follows every change of Client.
		/// </summary>
		private readonly CompositionObserver<IMeasurableArea> _observer;

		private Canvas _canvas;
		private Size _finalSize;

		public static readonly DependencyProperty ClientProperty = DependencyProperty.Register(
			"Client",
			typeof(IMeasurableArea),
			typeof(FloatingRuler),
			new PropertyMetadata(default(IMeasurableArea), OnClientPropertyChanged));

		private static void OnClientPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
			=> ((FloatingRuler)d).OnClientPropertyChanged((IMeasurableArea)e.NewValue);

		private void OnClientPropertyChanged(IMeasurableArea value)
		{
			_observer.Value = value;
			Draw();
		}

		public IMeasurableArea Client
		{
			get => (IMeasurableArea)GetValue(ClientProperty);
			set => SetValue(ClientProperty, value);
		}

		/// <summary>
		/// Viewport in the client's normalised coordinates; the default is the whole unit square.
		/// </summary>
		public static readonly DependencyProperty ViewPortProperty =
			DependencyProperty.Register(
				"ViewPort",
				typeof(Rect),
				typeof(FloatingRuler),
				new PropertyMetadata(
					new Rect(0, 0, 1, 1),
					OnViewPortChanged));

		private static void OnViewPortChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((FloatingRuler)d).Draw();

		private static object CoerceViewPort(DependencyObject d, object basevalue) => ((FloatingRuler)d).CoerceViewPort((Rect)basevalue);

		private Rect CoerceViewPort(Rect value)
		{
			return value;
		}

		public Rect ViewPort
		{
			get => (Rect)GetValue(ViewPortProperty);
			set => SetValue(ViewPortProperty, value);
		}

		public FloatingRuler()
		{
			InitializeComponents();
			// The pool wraps the canvas children, so InitializeComponents must create _canvas
			// first.
			_controlsPool = new ControlsPool(_canvas.Children);
			_observer = new CompositionObserver<IMeasurableArea>()
				.RegisterHandler(
					a => a.NormToDistanceInSelectedUnit,
					_ => Draw());
		}

		private void InitializeComponents()
		{
			_canvas = new Canvas
			{
				Background = new SolidColorBrush(Colors.Transparent),
			};
			AddChild(_canvas);
		}

		private void Draw()
		{
			// Without a client there is no unit matrix, and the controls from the last draw stay
			// as they are.
			if (Client == null)
			{
				return;
			}
			_viewPortAndRenderSize.Update(ViewPort, _finalSize.ToSize());
			// Combining the inverse of the norm-to-unit matrix with ViewPortToScreen turns a tick
			// value in the selected unit into a pixel position.
			_traceToScreen = MatrixExt.DoInvert(Client.NormToDistanceInSelectedUnit) * _viewPortAndRenderSize.ViewPortToScreen;
			RecreateBarsAndLabels();
		}

		protected override Size ArrangeOverride(Size finalSize)
		{
			var result = base.ArrangeOverride(finalSize);
			// Redraws only when the size actually changed. Until the first arrange _finalSize is
			// zero, so earlier draws get a tick count of 0 and no ticks.
			if (_finalSize == finalSize)
			{
				return result;
			}
			_finalSize = finalSize;
			Draw();
			return result;
		}

		private void RecreateBarsAndLabels()
		{
			var viewPort = ViewPort;
			// A viewport with zero or negative area gives no ticks; the check runs before the pool
			// generation starts.
			if (viewPort.Width * viewPort.Height <= 0)
			{
				return;
			}
			// The viewport is converted into the client's unit so that CalcRuler picks round
			// numbers in that unit.
			var normViewPort = Client.NormToDistanceInSelectedUnit.Transform(viewPort);
			// Every Take until this generation is disposed, at the end of the method, belongs to
			// the current redraw.
			using var x = _controlsPool.StartGeneration();
			CreatePoint(
				RulerUtils.CalcRuler(normViewPort.Left, normViewPort.Right, _finalSize.Width / CellSize),
				CreateHorizontalLineBar,
				CreateHorizontalBarLabel);
			CreatePoint(
				RulerUtils.CalcRuler(normViewPort.Top, normViewPort.Bottom, _finalSize.Height / CellSize),
				CreateVerticalLineBar,
				CreateVerticalBarLabel);
		}

		private static void CreatePoint(System.Collections.Generic.IEnumerable<double> points,
			Action<double> line, Action<double> label)
		{
			foreach (var point in points)
			{
				label(point);
				line(point);
			}
		}

		private void CreateHorizontalLineBar(double p)
		{
			// Shifted left by half the stroke so the 1-pixel line is centred on the tick; a tick
			// at 20 px or less is dropped.
			var t = _traceToScreen.Transform(new Point(p, 0)).X - StrokeThickness * 0.5;
			if (t <= EmptySquareSide)
			{
				return;
			}
			var line = _controlsPool.Take<Line>();
			line.Width = StrokeThickness;
			line.Height = _finalSize.Height;
			line.Stroke = LineBrush;
			line.StrokeThickness = StrokeThickness;
			line.StrokeDashArray = new DoubleCollection { 5, 5 };
			line.X1 = 0;
			line.X2 = 0;
			line.Y1 = 0;
			line.Y2 = _finalSize.Height;
			line.UseLayoutRounding = true;
			Canvas.SetLeft(line, t);
			Canvas.SetTop(line, 0);
		}

		private void CreateHorizontalBarLabel(double p)
		{
			var t = _traceToScreen.Transform(new Point(p, 0)).X;
			if (t <= EmptySquareSide)
			{
				return;
			}
			var txt = _controlsPool.Take<TextBlock>();
			txt.Text = Client.GetText(Orientation.Horizontal, p);
			txt.FontSize = 11;
			Utils.Utils.PlaceAt(txt, new Point(t, 0));
			txt.Margin = TextMargin;
		}

		private void CreateVerticalLineBar(double p)
		{
			// Same as the horizontal bar but on Y: a full-width line moved up by half the stroke.
			var t = _traceToScreen.Transform(new Point(0, p)).Y - StrokeThickness * 0.5;
			if (t <= EmptySquareSide)
			{
				return;
			}
			var line = _controlsPool.Take<Line>();
			line.Width = _finalSize.Width;
			line.Height = StrokeThickness;
			line.Stroke = LineBrush;
			line.StrokeThickness = StrokeThickness;
			line.StrokeDashArray = new DoubleCollection { 5, 5 };
			line.X1 = 0;
			line.X2 = _finalSize.Width;
			line.Y1 = 0;
			line.Y2 = 0;
			line.UseLayoutRounding = true;
			Canvas.SetLeft(line, 0);
			Canvas.SetTop(line, t);
		}

		private void CreateVerticalBarLabel(double p)
		{
			// Labels use the unshifted position, so they start at the tick itself, pushed in by
			// the 3-pixel TextMargin.
			var t = _traceToScreen.Transform(new Point(0, p)).Y;
			if (t <= EmptySquareSide)
			{
				return;
			}
			var txt = _controlsPool.Take<TextBlock>();
			txt.Text = Client.GetText(Orientation.Vertical, p);
			txt.FontSize = 11;
			Utils.Utils.PlaceAt(txt, new Point(0, t));
			txt.Margin = TextMargin;
		}
	}
}

/*
 * A base WPF user control that maps a rectangle in its own coordinates (the ViewPort) onto the
 * pixel area it is arranged in. Whenever layout arranges the control, or ViewPort changes, it
 * rebuilds four matrices that convert between that rectangle, screen pixels and a normalized
 * space. All four are built by MatrixExt from a rectangle at the origin with the arranged size.
 * The last arranged size is cached, so the matrices are rebuilt only when that size differs, and a
 * ViewPort change clears the cache to force a rebuild. Subclasses can override coercion, change
 * handling and the rebuild itself.
 */
using System.Windows;
using System.Windows.Controls;
using Brasazo.PortableGeometry;
using Brasazo.PortableGeometry.Extensions;
using Rect = Brasazo.PortableGeometry.Rect;
using Point = Brasazo.PortableGeometry.Point;
using Matrix = Brasazo.PortableGeometry.Matrix;
using Size = System.Windows.Size;

namespace FiberizerWeb.AbstractUi.Base
{
    public abstract class ViewPortUserControl : UserControl
    {
        public static readonly DependencyProperty ViewPortProperty = DependencyProperty.Register("ViewPort", typeof(Rect),
                                                                                                 typeof(
                                                                                                     ViewPortUserControl),
                                                                                                 new PropertyMetadata(
                                                                                                     new Rect(0, 0, 1,
                                                                                                              1),
                                                                                                     OnViewPortChanged, CoerceViewPort));

        private static void OnViewPortChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ViewPortUserControl)d).OnViewPortChanged((Rect)e.NewValue);
        }

        protected virtual void OnViewPortChanged(Rect value)
        {
            InvalidateMeasure();
            // Clearing the cached size makes the equality check in UpdateMatrixes fail, so the
            // matrices are rebuilt for the new ViewPort even when the size is unchanged.
            _finalSize = new Size();
            UpdateMatrixes(RenderSize);
        }

        private static object CoerceViewPort(DependencyObject d, object basevalue)
        {
            return ((ViewPortUserControl)d).CoerceViewPort((Rect)basevalue);
        }

        /// <summary>
        /// By default the value passes through unchanged; overrides can adjust ViewPort before it
        /// is stored.
        /// </summary>
        protected virtual Rect CoerceViewPort(Rect value)
        {
            return value;
        }

        public Rect ViewPort
        {
            get { return (Rect)GetValue(ViewPortProperty); }
            set { SetValue(ViewPortProperty, value); }
        }

        public Matrix ViewPortToScreen { get; private set; }
        public Matrix ScreenToViewPort { get; private set; }
        public Matrix ScreenToNorm { get; private set; }
        public Matrix NormToScreen { get; private set; }

        private Size _finalSize;

        protected virtual void UpdateMatrixes(Size finalSize)
        {
            // Invalid sizes keep the previous matrices, which stay identity until the first valid
            // rebuild. For example, a 0-pixel-wide arrange or a ViewPort of width 0 skips the
            // rebuild.
            if (!ValidateViewPortAndRenderSize(finalSize))
                return;
            if (finalSize == _finalSize) return;
            _finalSize = finalSize;

            var border = new Rect(new Point(), finalSize.ToSize());

            NormToScreen = MatrixExt.NormToRect(Matrix.Identity, border);
            ScreenToNorm = MatrixExt.RectToNorm(Matrix.Identity, border);

            ViewPortToScreen = MatrixExt.RectToRect(Matrix.Identity, ViewPort, border);
            // This is the same call with the rectangles swapped, giving the reverse mapping from
            // pixels back to ViewPort coordinates.
            ScreenToViewPort = MatrixExt.RectToRect(Matrix.Identity, border, ViewPort);

            InvalidateMeasure();
        }

        protected bool ValidateViewPortAndRenderSize(Size finalSize)
        {
            return finalSize.Width >= 1d && finalSize.Height >= 1d &&
                   ViewPort.Width >= 1e-9 && ViewPort.Height >= 1e-9;
        }

        protected ViewPortUserControl()
        {
            ViewPortToScreen = Matrix.Identity;
            ScreenToViewPort = Matrix.Identity;
            NormToScreen = Matrix.Identity;
            ScreenToNorm = Matrix.Identity;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var result = base.ArrangeOverride(finalSize);
            // The matrices are rebuilt after the base arrange, from the size the control was
            // given.
            UpdateMatrixes(finalSize);
            return result;
        }
    }
}

/*
 * Tests of the chart geometry: mapping a view-port rectangle onto pixels and back, normalizing
 * rectangles to the unit square, the order in which Matrix appends operations, and how two
 * bidirectional traces are laid over each other. Each point is compared to nine decimals to absorb
 * floating-point error.
 */
using Brasazo.PortableGeometry;
using Brasazo.PortableGeometry.Extensions;
using Brasazo.SorExaminer.ChartViewModelFactory;
using FiberizerWeb.AbstractUi.Utils;
using Xunit;

namespace Fiberizer.Tests.Geometry
{
    public class ViewportMathsTests
    {
        private static void AssertPoint(double x, double y, Point p)
        {
            Assert.Equal(x, p.X, 9);
            Assert.Equal(y, p.Y, 9);
        }

        [Fact]
        public void ViewPortIsMappedOntoTheRenderSizeAndBack()
        {
            var t = new ViewPortAndRenderSize();
            // The view port spans x 0.25..0.75 and y 0.5..0.75 on a 200×100 render size, so both
            // axes scale by 400. Screen point (100, 50) therefore maps back to (0.25 + 100/400,
            // 0.5 + 50/400) = (0.5, 0.625). The first Update returns true.
            Assert.True(t.Update(new Rect(0.25, 0.5, 0.5, 0.25), new Size(200, 100)));

            AssertPoint(0, 0, t.ViewPortToScreen.Transform(new Point(0.25, 0.5)));
            AssertPoint(200, 100, t.ViewPortToScreen.Transform(new Point(0.75, 0.75)));
            AssertPoint(0.5, 0.625, t.ScreenToViewPort.Transform(new Point(100, 50)));
            AssertPoint(200, 100, t.NormToScreen.Transform(new Point(1, 1)));
            AssertPoint(0.5, 0.5, t.ScreenToNorm.Transform(new Point(100, 50)));
            // TransformWidth scales a length without the offset: 10 px × 0.5/200 = 0.025.
            Assert.Equal(0.5 / 200 * 10, t.ScreenToViewPort.TransformWidth(10), 12);
        }

        [Fact]
        public void RectToNormIsUndoneByNormToRectAndByInverting()
        {
            // The rectangle spans x −3..9 and y 20..20.5. RectToNorm sends its corners to (0, 0)
            // and (1, 1), NormToRect undoes it, and the inverse sends (1, 1) back to (9, 20.5).
            var r = new Rect(-3, 20, 12, 0.5);
            var toNorm = MatrixExt.RectToNorm(Matrix.Identity, r);

            AssertPoint(0, 0, toNorm.Transform(r.TopLeft));
            AssertPoint(1, 1, toNorm.Transform(r.BottomRight));
            AssertPoint(1.5, 20.2, MatrixExt.NormToRect(toNorm, r).Transform(new Point(1.5, 20.2)));
            AssertPoint(9, 20.5, toNorm.DoInvert().Transform(new Point(1, 1)));
        }

        [Fact]
        public void MatrixAppendsTranslateThenScaleAndInverts()
        {
            var m = new Matrix();
            AssertPoint(4, 5, m.Transform(new Point(4, 5)));

            m.Translate(2, 3);
            m.Scale(10, -1);
            // Translate is applied before Scale: (1, 1) → (3, 4) → (30, −4). Only Y is negated, so
            // the X axis is not reversed.
            AssertPoint(30, -4, m.Transform(new Point(1, 1)));
            Assert.False(m.IsReversingXAxis());
            AssertPoint(1, 1, m.DoInvert().Transform(new Point(30, -4)));
            // The matrix (1, 2, 2, 4) has determinant 1·4 − 2·2 = 0, so Invert throws.
            Assert.Throws<System.InvalidOperationException>(() => new Matrix(1, 2, 2, 4, 0, 0).Invert());
        }

        [Fact]
        public void BidirAreasPutTheReversedTraceOverTheForwardOne()
        {
            // As BidirDocumentViewModel / ImageGetter.CalculateAreas: A->B trace over 0..10 km, B->A trace mirrored about its length.
            var first = new AreaComposer(new Rect(0, -2, 10, 30), Matrix.Identity).FlipVertical();
            // FlipHorizontal(10) mirrors x about the 10 km length, x → 10 − x, so the reversed
            // trace's 7 km lands where the forward trace's 3 km does (0.3 after normalizing).
            var second = new AreaComposer(new Rect(0, 0, 10, 20), Matrix.Identity).FlipVertical().FlipHorizontal(10);
            var bounds = Rect.Union(first.Bounds, second.Bounds);
            Assert.True(bounds == new Rect(0, -2, 10, 30));

            // Both composers are normalized against the same union bounds, so they share one
            // scale.
            first.FromRectToNorm(bounds);
            second.FromRectToNorm(bounds);

            Assert.Equal(0.3, first.Transformation.TransformX(3), 12);
            Assert.Equal(0.3, second.Transformation.TransformX(7), 12);
            // After FlipVertical, the lowest value −2 maps to norm y 1 and the highest value 28
            // maps to norm y 0, so larger values are drawn higher up.
            AssertPoint(0, 1, first.Transformation.Transform(new Point(0, -2)));
            AssertPoint(1, 0, first.Transformation.Transform(new Point(10, 28)));
            Assert.True(first.Bounds == new Rect(0, 0, 1, 1));
        }
    }
}

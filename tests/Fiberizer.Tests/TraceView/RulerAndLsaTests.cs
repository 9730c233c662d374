/*
 * Checks that CalcRuler returns the expected tick values for several ranges, and that Lsa fits
 * lines exactly in three cases: all points, an index range within a trace, and two points.
 */
using System.Linq;
using Brasazo.PortableGeometry;
using FiberizerWeb.AbstractUi.Markers;
using FiberizerWeb.AbstractUi.Ruler;
using Xunit;
using Vector2 = SharpDX.Vector2;

namespace Fiberizer.Tests.TraceView
{
    public class RulerAndLsaTests
    {
        [Fact]
        public void RulerTicksAreRoundStepsOfOneTwoOrFiveInsideTheRange()
        {
            Assert.Equal(new[] { 0.0, 20, 40, 60, 80, 100 }, RulerUtils.CalcRuler(0, 100, 10));
            // Rounding to 9 digits removes floating-point error in computed ticks such as 0.5
            // steps.
            Assert.Equal(new[] { 1.0, 3, 5, 7 }, 0.13.CalcRuler(7.9, 5).Select(t => System.Math.Round(t, 9)));
            Assert.Equal(new[] { -0.5, 0, 0.5 }, (-0.6).CalcRuler(0.6, 3).Select(t => System.Math.Round(t, 9)));
            Assert.Empty(RulerUtils.CalcRuler(0, 1, 0.9));
        }

        [Fact]
        public void LsaFitsTheLineThePointsLieOn()
        {
            // Eleven points lie on y = -0.2x + 3 for x from 0 to 5, so F(5) = -1 + 3 = 2.
            var points = Enumerable.Range(0, 11).Select(i => new Point(i * 0.5, -0.2 * i * 0.5 + 3)).ToArray();
            var lsa = new Lsa(points);
            Assert.Equal(-0.2, lsa.K, 12);
            Assert.Equal(3, lsa.L, 12);
            Assert.Equal(2, lsa.F(5), 12);

            // From the 3rd to the 6th point of a trace: only those take part.
            var trace = new[] { new Vector2(0, 9), new Vector2(1, 9), new Vector2(2, 5), new Vector2(3, 4), new Vector2(4, 3), new Vector2(5, 2), new Vector2(6, 0) };
            // Indexes 2 to 5 give (2,5), (3,4), (4,3) and (5,2), all on y = -x + 7. Points 0, 1
            // and 6 lie off that line, so K = -1 and L = 7 hold only if the range bounds are used.
            var part = new Lsa(trace, 2, 5);
            Assert.Equal(-1, part.K, 6);
            Assert.Equal(7, part.L, 6);

            // The slope through (1,1) and (3,5) is (5 - 1) / (3 - 1) = 2, and L = 1 - 2 * 1 = -1.
            var twoPoints = new Lsa(new Point(1, 1), new Point(3, 5));
            Assert.Equal(2, twoPoints.K, 12);
            Assert.Equal(-1, twoPoints.L, 12);
        }
    }
}

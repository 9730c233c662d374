using FiberizerWeb.AbstractUi.Markers;
using Xunit;

namespace Fiberizer.Tests.TraceView
{
    // Controller holds a List<MarkerBase>: under Mono it loads with the Control shell (wpf/PresentationFramework.dll, see
    // WpfShells). No marker is attached (markers are WPF controls), and the distances set in data or screen units need the
    // first marker's Transformations: the bounds left are the order of the two controllers, 0..1 and the locked distance.
    public class BondTests
    {
        private static (Controller, Controller, Bond) Pair(double left, double right)
        {
            // Controller values run from 0 to 1, with M1 left of M2.
            var m1 = new Controller("M1") { Value = left };
            var m2 = new Controller("M2") { Value = right };
            return (m1, m2, new Bond(m1, m2) { IsEnabled = true });
        }

        [Fact]
        public void MarkersStayInOrderAndInsideZeroToOne()
        {
            var (m1, m2, _) = Pair(0.2, 0.6);
            // M1 stops at M2, M2 cannot pass below M1, and values outside 0..1 are clamped.
            m1.Value = 0.9;
            Assert.Equal(0.6, m1.Value);
            m2.Value = 0.1;
            Assert.Equal(0.6, m2.Value);
            m2.Value = 1.7;
            Assert.Equal(1, m2.Value);
            m1.Value = -3;
            Assert.Equal(0, m1.Value);
        }

        [Fact]
        public void PushingMarkerMovesTheOtherAlong()
        {
            var (m1, m2, bond) = Pair(0.2, 0.6);
            bond.IsPushing = true;
            // With pushing on, the moved marker carries the other along instead of stopping at it.
            m1.Value = 0.8;
            Assert.Equal(0.8, m2.Value);
            m2.Value = 0.1;
            Assert.Equal(0.1, m1.Value);
        }

        [Fact]
        public void LockedMarkersKeepTheirDistanceUpToTheEdge()
        {
            var (m1, m2, bond) = Pair(0.2, 0.5);
            bond.IsLocked = true;
            // The locked distance is 0.3. Moving M1 to 0.9 would put M2 at 1.2, so M2 stops at 1
            // and M1 at 0.7.
            m1.Value = 0.4;
            Assert.Equal(0.7, m2.Value, 9);
            m2.Value = 0.6;
            Assert.Equal(0.3, m1.Value, 9);
            m1.Value = 0.9;
            Assert.Equal(1, m2.Value);
            Assert.Equal(0.7, m1.Value, 9);
        }
    }
}

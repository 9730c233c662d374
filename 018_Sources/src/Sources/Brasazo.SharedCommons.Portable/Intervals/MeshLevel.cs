/*
 * Builds one uniform grid over a MeshInterval and links it to coarser grids. Each level keeps its
 * base interval, a divisor and an EvenInterval whose ends are snapped to multiples of the step. A
 * root level takes its step directly. Child and sibling levels derive their step from
 * MeshInterval.GetRoundDivisors of the current divisor. Vertices yields only the points not
 * already on the parent or grandparent grid.
 */
using Brasazo.SharedCommons.Miscellanea;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brasazo.SharedCommons.Intervals
{
    /// <summary>
    /// Mesh level is one of a uniform grids of the <see cref="MeshInterval"/>
    /// </summary>
    public class MeshLevel
    {
        public MeshLevel ParentLevel { get; private set; }
        public MeshInterval BaseInterval { get; private set; }
        
        public EvenInterval Interval { get; private set; }
        /// <summary>
        /// Zero means undefined, and GetSibling and GetChild throw for such a level.
        /// </summary>
        public int Divisor { get; private set; }
        public MeshLevel(MeshInterval baseInterval, double step, int divisor = 0)
        {
            this.BaseInterval = baseInterval;
            this.Divisor = divisor;
            this.Interval = new EvenInterval(
                 Miscellanea.DoubleUtils.Ceiling(baseInterval.L, step), //first rounding
                 Miscellanea.DoubleUtils.Floor(baseInterval.R, step),
                 step);
        }

        public MeshLevel(MeshLevel parentLevel, int divisor)
        {
            this.ParentLevel = parentLevel;
            this.BaseInterval = parentLevel.BaseInterval;
            this.Divisor = divisor;

            // Step times divisor is the span the parent divides, and splitting it by the new
            // divisor gives the child step; for example, step 0.5, parent divisor 2 and divisor 5
            // give 1/5 = 0.2.
            var newStep = parentLevel.Interval.Step * parentLevel.Divisor / divisor;
            this.Interval = new EvenInterval(
                 Miscellanea.DoubleUtils.Ceiling(BaseInterval.L, newStep), //first rounding
                 Miscellanea.DoubleUtils.Floor(BaseInterval.R, newStep),
                 newStep);
        }

        public int Level
        {
            get
            {
                return this.ParentLevel == null ? 0 : this.ParentLevel.Level + 1;
            }
        }
        public override string ToString()
        {
            // Prints the unit span over the divisor; for example, step 0.2 with divisor 5 gives
            // 1/5.
            return $"{this.BaseInterval.ToString()}; {this.Interval.Step * this.Divisor}/{this.Divisor}";
        }
        public IEnumerable<double> Vertices
        {
            get
            {
                // A tenth of the step is the tolerance for treating a vertex as lying on a coarser
                // grid.
                var delta = this.Interval.Step / 10;
                IEnumerable<double> result = this.Interval.Verices;
                if (this.ParentLevel != null)
                {
                    var pInterval = this.ParentLevel.Interval;
                    result = result.Where(v => !pInterval.Contains(v, delta));
                    // Only the parent and grandparent grids are filtered, so points shared only
                    // with deeper ancestors stay.
                    if (this.ParentLevel.ParentLevel != null)
                    {
                        var gpInterval = this.ParentLevel.ParentLevel.Interval;
                        result = result.Where(v => !gpInterval.Contains(v, delta));
                    }
                }
                return result;
            }
        }

        public int VerticesCount
        {
            get
            {
                // Enumerates and filters the vertices anew on each call.
                return this.Vertices.Count();
            }
        }

        /// <summary>
        /// Returns a sibling of the the level
        /// </summary>
        /// <param name="divisorIncrement">the index of the sibling</param>
        public MeshLevel GetSibling(int divisorIncrement)
        {
            if (this.Divisor == 0)
                throw new InvalidOperationException("Cannot get sibling for MeshLevel with undefined divisor");
            var newDivisor = MeshInterval.GetRoundDivisors(this.Divisor).ElementAt(divisorIncrement);
            if (this.ParentLevel != null)
            {
                return new MeshLevel(this.ParentLevel, newDivisor);
            }
            else
            {
                // A root has no parent, so it keeps its own unit span Step * Divisor and splits it
                // by the new divisor; for example, step 0.25 and divisor 4 with new divisor 5 give
                // 0.2.
                return new MeshLevel(BaseInterval, this.Interval.Step * this.Divisor / newDivisor, newDivisor);
            }
        }

        public MeshLevel GetChild(int index)
        {
            if (this.Divisor == 0)
                throw new InvalidOperationException("Cannot get child for MeshLevel with undefined divisor");
            var newDivisor = MeshInterval.GetRoundDivisors(this.Divisor).ElementAt(index);
            return new MeshLevel(this, newDivisor);
        }

        public IEnumerable<MeshLevel> ChildrenAndSelf
        {
            get
            {
                // This loop, like the one in SiblingsAndSelf, has no exit condition, so callers
                // must bound the sequence, for example with Take. It ends early only if ElementAt
                // throws past the end of the divisors.
                for (int i = 0; ; i++)
                {
                    yield return GetChild(i);
                }
            }
        }
        public IEnumerable<MeshLevel> SiblingsAndSelf
        {
            get
            {
                for (int i = 0; ; i++)
                {
                    yield return GetSibling(i);
                }
            }
        }
    }
}

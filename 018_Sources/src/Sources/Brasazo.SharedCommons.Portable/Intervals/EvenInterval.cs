using System;
using System.Collections.Generic;
using System.Linq;

namespace Brasazo.SharedCommons.Intervals
{
    /// <summary>
    /// An interval divided by an even step: its vertices are l, l + step, ... up to r
    /// </summary>
    public class EvenInterval
    {
        private readonly double _l;
        private readonly double _r;

        public EvenInterval(double l, double r, double step)
        {
            _l = l;
            _r = r;
            Step = step;
        }

        public double Step { get; }

        public IEnumerable<double> Verices
        {
            get
            {
                for (var i = 0; _l + i * Step <= _r + Step / 1000; i++)
                    yield return _l + i * Step;
            }
        }

        public int VerticesCount => Verices.Count();

        /// <summary>
        /// Whether x is one of the vertices, within delta
        /// </summary>
        public bool Contains(double x, double delta)
        {
            if (x < _l - delta || x > _r + delta)
                return false;
            var vertex = _l + Math.Round((x - _l) / Step) * Step;
            return Math.Abs(vertex - x) < delta;
        }
    }
}

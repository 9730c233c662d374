using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Brasazo.SorExaminer.DomainModel.Sor
{
	/// <summary>A trace point: raw owt and level.</summary>
	public struct DataPoint
	{
		public DataPoint(Owt x, Db y) : this()
		{
			X = x;
			Y = y;
		}

		public Owt X { get; private set; }
		public Db Y { get; private set; }
	}

	/// <summary>The pulses of a trace with their data spacing and number of points, in the order of the points.</summary>
	public sealed class DataSpacing
	{
		private readonly Pulse[] _pulses;

		public DataSpacing(double[] pulseWidths, int[] pointsPerPulse, double[] dataSpacing)
		{
			_pulses = pulseWidths.Select((w, i) => new Pulse(w, dataSpacing[i], pointsPerPulse[i])).ToArray();
		}

		public int Count => _pulses.Length;

		public Pulse this[int index] => _pulses[index];

		/// <summary>The pulse whose points cover the raw owt (the last one past the end).</summary>
		public Pulse this[Owt x]
		{
			get
			{
				Owt end = 0;
				foreach (var pulse in _pulses)
				{
					end += pulse.PointsRange;
					if (x < end)
						return pulse;
				}
				return _pulses[_pulses.Length - 1];
			}
		}
	}

	/// <summary>The points of a trace in raw owt, ascending.</summary>
	public sealed class DataPointsCollection : IReadOnlyList<DataPoint>
	{
		private readonly IList<DataPoint> _points;

		public DataPointsCollection(DataSpacing dataSpacing, IList<DataPoint> points)
		{
			DataSpacing = dataSpacing;
			_points = points;
		}

		public DataSpacing DataSpacing { get; private set; }

		public int Count => _points.Count;

		public DataPoint this[int index] => _points[index];

		/// <summary>The level at a raw owt: the point at or before it (None), else interpolated between its neighbours.</summary>
		public DataPoint this[Owt x, ApproximationMode approximationMode]
		{
			get
			{
				int i = IndexAtOrBefore(x);
				if (i < 0)
					return new DataPoint(x, _points[0].Y);
				if (approximationMode == ApproximationMode.None)
					return _points[i];
				if (i == Count - 1)
					return new DataPoint(x, _points[i].Y);
				DataPoint a = _points[i], b = _points[i + 1];
				return new DataPoint(x, a.Y + (b.Y - a.Y) * ((x.Value - a.X.Value) / (b.X.Value - a.X.Value)));
			}
		}

		public Owt MaxOwt => _points[Count - 1].X;

		public Db MinLevel => GetMinMax().MinY;

		public MinMax GetMinMax()
		{
			return GetMinMax(0, Count - 1);
		}

		/// <summary>Lowest and highest level of the points from begin to end (indexes, both included).</summary>
		public MinMax GetMinMax(int begin, int end)
		{
			int iMin = begin, iMax = begin;
			for (int i = begin + 1; i <= end; i++)
			{
				if (_points[i].Y < _points[iMin].Y) iMin = i;
				if (_points[i].Y > _points[iMax].Y) iMax = i;
			}
			return new MinMax(_points[iMin].Y, _points[iMax].Y, _points[iMin].X, _points[iMax].X, iMin, iMax);
		}

		/// <summary>Least-squares line through the points from begin to end (raw owt); a level line where they hold less than two.</summary>
		public LsaCoeffsByOwt Lsa(Owt begin, Owt end)
		{
			int first = IndexAtOrBefore(begin.Min(end));
			if (first < 0 || _points[first].X < begin.Min(end)) first++;
			int last = IndexAtOrBefore(begin.Max(end));
			if (last - first < 1)
				return new LsaCoeffsByOwt(0, this[(begin + end) / 2, ApproximationMode.Linear].Y);

			double x0 = _points[first].X, n = last - first + 1, sx = 0, sy = 0, sxx = 0, sxy = 0;
			for (int i = first; i <= last; i++)
			{
				double x = _points[i].X - x0, y = _points[i].Y;
				sx += x;
				sy += y;
				sxx += x * x;
				sxy += x * y;
			}
			double k = (n * sxy - sx * sy) / (n * sxx - sx * sx);
			return new LsaCoeffsByOwt(k, (sy - k * sx) / n - k * x0);
		}

		/// <summary>Index of the point nearest to a raw owt.</summary>
		public int IndexOf(Owt x)
		{
			int i = IndexAtOrBefore(x);
			if (i < 0)
				return 0;
			return i < Count - 1 && _points[i + 1].X - x < x - _points[i].X ? i + 1 : i;
		}

		public IEnumerator<DataPoint> GetEnumerator()
		{
			return _points.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		private int IndexAtOrBefore(Owt x)
		{
			int lo = 0, hi = Count - 1;
			while (lo <= hi)
			{
				int mid = (lo + hi) / 2;
				if (_points[mid].X <= x) lo = mid + 1;
				else hi = mid - 1;
			}
			return hi;
		}
	}
}

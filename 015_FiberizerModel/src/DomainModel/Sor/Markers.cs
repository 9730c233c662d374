using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Brasazo.SorExaminer.DomainModel.Sor
{
	/// <summary>Marker positions M1..M5 of an event (M5: the reflectance peak); five zeros when new.</summary>
	public sealed class FiveMarkersCollection : ObservableCollection<Owt>
	{
		public FiveMarkersCollection()
			: base(new Owt[5])
		{
		}

		public FiveMarkersCollection(IEnumerable<Owt> markers)
			: base(markers)
		{
		}
	}

	/// <summary>The two marker positions of the end-to-end loss or of the ORL; two zeros when new.</summary>
	public sealed class TwoMarkersCollection : ObservableCollection<Owt>
	{
		public TwoMarkersCollection()
			: base(new Owt[2])
		{
		}

		public TwoMarkersCollection(IEnumerable<Owt> markers)
			: base(markers)
		{
		}
	}

	public static class MarkersExt
	{
		/// <summary>The markers EventCalculator builds an event from: M1, M2, event, M3, M4.</summary>
		public static Owt[] GetMarkers(this MyEvent e)
		{
			return new[] { e.M1, e.M2, e.EventPropagationTime, e.M3, e.M4 };
		}

		public static FiveMarkersCollection ToFvm(this IEnumerable<Owt> markers)
		{
			return new FiveMarkersCollection(markers);
		}

		/// <summary>M1..M5 of an event seen from the other end of the fibre: the shoulders swap, the peak stays.</summary>
		public static T[] Transpose<T>(this IList<T> markers)
		{
			return new[] { markers[3], markers[2], markers[1], markers[0], markers[4] };
		}
	}
}

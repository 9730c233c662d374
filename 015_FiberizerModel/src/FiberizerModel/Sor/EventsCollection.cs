using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Brasazo.SharedCommons.Miscellanea;

namespace Brasazo.SorExaminer.DomainModel.Sor
{
	/// <summary>
	/// The key events of a trace in order of distance. On every change (once at the end of SuspendUpdates) it numbers
	/// the events, groups merged events (an event inside the dead zone of the one before it, i.e. before its M3) and
	/// sets the cumulative losses, counted from the beginning of the span; then it raises Recalculated.
	/// </summary>
	public sealed class EventsCollection : ObservableCollection<MyEvent>
	{
		private int _suspended;
		private Span _span;

		public EventsCollection()
		{
		}

		public EventsCollection(IEnumerable<MyEvent> events)
			: base(events)
		{
			Update();
		}

		/// <summary>Raised (as a property change) after each recalculation.</summary>
		public object Recalculated { get; private set; }

		public IDisposable SuspendUpdates()
		{
			_suspended++;
			return Disposable.GetDisposable(() =>
			{
				if (--_suspended == 0)
					Update();
			});
		}

		public void InitSpan(Span span)
		{
			_span = span;
			Update();
		}

		public void Update()
		{
			Db cumulative = 0;
			int group = -1, sub = 0;
			for (int i = 0; i < Count; i++)
			{
				var e = this[i];
				if (i > 0)
				{
					var previous = this[i - 1];
					cumulative += (previous.IsLossCalculable ? previous.EventLoss : 0)
						+ e.LeadInFiberAttenuationCoefficient * (e.EventPropagationTime - previous.EventPropagationTime);
				}
				bool merged = i > 0 && this[i - 1].M3 > e.EventPropagationTime;
				sub = merged ? sub + 1 : 0;
				if (!merged)
					group++;
				e.Index = i;
				e.MergedEventIndex = group;
				e.SubMergedEventIndex = sub;
				e.CumulativeLoss = cumulative;
			}
			foreach (var e in this)
				e.IsMergedEvent = this.Any(x => x != e && x.MergedEventIndex == e.MergedEventIndex);

			if (_span != null && _span.IsValid)
			{
				Db begin = this[_span.BeginIndex].CumulativeLoss;
				foreach (var e in this)
					e.CumulativeLoss -= begin;
			}
			OnPropertyChanged(new PropertyChangedEventArgs(nameof(Recalculated)));
		}

		public MyEvent GetLeftEvent(int index)
		{
			return index > 0 ? this[index - 1] : null;
		}

		public MyEvent GetRightEvent(int index)
		{
			return index < Count - 1 ? this[index + 1] : null;
		}

		/// <summary>The last event at or before a position, null if none.</summary>
		public MyEvent GetNearestLeftEvent(Owt x)
		{
			return this.LastOrDefault(e => e.EventPropagationTime <= x);
		}

		/// <summary>The first event at or after a position, null if none.</summary>
		public MyEvent GetNearestRightEvent(Owt x)
		{
			return this.FirstOrDefault(e => e.EventPropagationTime >= x);
		}

		/// <summary>Whether an event of a merged group has shoulders (M1..M4) other than the first event of its group.</summary>
		public bool HaveMergedEventsWrongShoulder()
		{
			return this.ToMergedEvents().Any(g => g.Skip(1).Any(e => e.M1 != g[0].M1 || e.M2 != g[0].M2 || e.M3 != g[0].M3 || e.M4 != g[0].M4));
		}

		/// <summary>Whether an event measured by its shoulders has one of no width (M1 = M2, or M3 = M4): the fibre's ends and one-marker events aside.</summary>
		public bool HasEmptyShoulders()
		{
			return this.Any(e => e.LossMeasurementTechnique != LossMeasurementTechnique.OneMarker
			                     && ((!e.IsBeginOfFiber && e.M1 == e.M2) || (!e.IsEndOfFiber && e.M3 == e.M4)));
		}

		protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
		{
			base.OnCollectionChanged(e);
			if (_suspended == 0)
				Update();
		}
	}

	public static class EventsCollectionExt
	{
		/// <summary>The events grouped by merged event, in order.</summary>
		public static List<List<MyEvent>> ToMergedEvents(this IEnumerable<MyEvent> events)
		{
			var result = new List<List<MyEvent>>();
			foreach (var e in events)
			{
				if (result.Count == 0 || result[result.Count - 1][0].MergedEventIndex != e.MergedEventIndex)
					result.Add(new List<MyEvent>());
				result[result.Count - 1].Add(e);
			}
			return result;
		}
	}
}

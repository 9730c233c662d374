using System.ComponentModel;
using Brasazo.PortableGeometry;
using Brasazo.SharedCommons.Mvvm;
using Brasazo.SorExaminer.DomainModel.Sor;

namespace Brasazo.SorExaminer.DomainModel
{
	/// <summary>An A→B trace (First) and its B→A trace (Second), with the refraction index and user offset chosen for each and the averaged events.</summary>
	public sealed class BidirData : MyPropertyChangedBase
	{
		private Len _eventsMatchingThreshold;
		private bool _includeOnlyMatchedEvents;
		private ISpaceTrasnformationProvider _firstProvider;
		private ISpaceTrasnformationProvider _secondProvider;

		public SorData First { get; set; }
		public SorData Second { get; set; }
		public RedefinedSorData RedefinedFirst { get; set; }
		public RedefinedSorData RedefinedSecond { get; set; }
		public EventsCollection KeyEvents { get; set; }

		/// <summary>Greatest distance (km) between an event of one trace and the reflection of an event of the other that still match.</summary>
		public Len EventsMatchingThreshold
		{
			get { return _eventsMatchingThreshold; }
			set
			{
				if (_eventsMatchingThreshold == value) return;
				_eventsMatchingThreshold = value;
				NotifyOfPropertyChange(() => EventsMatchingThreshold);
			}
		}

		public bool IncludeOnlyMatchedEvents
		{
			get { return _includeOnlyMatchedEvents; }
			set
			{
				if (_includeOnlyMatchedEvents == value) return;
				_includeOnlyMatchedEvents = value;
				NotifyOfPropertyChange(() => IncludeOnlyMatchedEvents);
			}
		}

		/// <summary>Spaces of the first trace with its redefined refraction index and user offset.</summary>
		public ISpaceTrasnformationProvider FirstProvider => _firstProvider ?? (_firstProvider = new Provider(First, RedefinedFirst));

		public ISpaceTrasnformationProvider SecondProvider => _secondProvider ?? (_secondProvider = new Provider(Second, RedefinedSecond));

		private sealed class Provider : ISpaceTrasnformationProvider
		{
			private readonly SorData _data;
			private readonly RedefinedSorData _redefined;

			public Provider(SorData data, RedefinedSorData redefined)
			{
				_data = data;
				_redefined = redefined;
				_data.PropertyChanged += (s, e) => PropertyChanged?.Invoke(this, e);
				_redefined.PropertyChanged += (s, e) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(
					e.PropertyName == nameof(RedefinedSorData.UserOffsetDistance) ? nameof(UserOffset) : e.PropertyName));
			}

			public event PropertyChangedEventHandler PropertyChanged;

			public Rect RawOwtEnvelope => ((ISpaceTrasnformationProvider)_data).RawOwtEnvelope;
			public double RefractionIndex => _redefined.RefractionIndex;
			public Owt UserOffset => _redefined.UserOffsetDistance.ToOwt(RefractionIndex);
			public Owt AcquisitionOffset => _data.AcquisitionOffset;
			public Owt FrontPanelOffset => _data.FrontPanelOffset;
		}
	}

	/// <summary>Refraction index and user offset (km) chosen for a trace of a bidirectional pair.</summary>
	public sealed class RedefinedSorData : MyPropertyChangedBase
	{
		private double _refractionIndex;
		private Len _userOffsetDistance;

		public double RefractionIndex
		{
			get { return _refractionIndex; }
			set
			{
				if (_refractionIndex == value) return;
				_refractionIndex = value;
				NotifyOfPropertyChange(() => RefractionIndex);
			}
		}

		public Len UserOffsetDistance
		{
			get { return _userOffsetDistance; }
			set
			{
				if (_userOffsetDistance == value) return;
				_userOffsetDistance = value;
				NotifyOfPropertyChange(() => UserOffsetDistance);
			}
		}
	}
}

/*
 * Holds a link-map span's begin and end choices as bindable properties whose setters raise change
 * notifications only when the value really changes. After Init, changes to the begin index, end
 * reverse index and the two include-event-loss flags each publish a dirty message and an
 * update-span message naming which setting changed. Changes to SpanBeginCompensatedLoss and the
 * two index lists raise notifications but publish no messages. Without Init, no messages are sent
 * at all.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using Caliburn.Micro;
using FiberizerWeb.ViewModels.VScout;
using Brasazo.SharedCommons.Mvvm.PropertyObserver;

namespace FiberizerWeb.DocumentManagement.Documents.VScout
{
	public class LinkMapSpanViewModel : PropertyChangedBase
	{
		private string _spanBeginIndex;
		private List<string> _spanBeginIndices;
		private bool _spanBeginIncludeEventLoss;
		private double _spanBeginCompensatedLoss;
		private string _spanEndReverseIndex;
		private List<string> _spanEndReverseIndices;
		private bool _spanEndIncludeEventLoss;
		private IDisposable _subscription;

        public string SpanBeginIndex
		{
			get { return _spanBeginIndex; }
			set
			{
				if (_spanBeginIndex == value) return;
				_spanBeginIndex = value;
				NotifyOfPropertyChange(() => SpanBeginIndex);
			}
		}

		public List<string> SpanBeginIndices
		{
			get { return _spanBeginIndices; }
			set
			{
				// Compares list references, so mutating the same list raises no notification; a
				// new list must be assigned.
				if (_spanBeginIndices == value) return;
				_spanBeginIndices = value;
				NotifyOfPropertyChange(() => SpanBeginIndices);
			}
		}

		public bool SpanBeginIncludeEventLoss
		{
			get { return _spanBeginIncludeEventLoss; }
			set
			{
				if (_spanBeginIncludeEventLoss == value) return;
				_spanBeginIncludeEventLoss = value;
				NotifyOfPropertyChange(() => SpanBeginIncludeEventLoss);
			}
		}

		public double SpanBeginCompensatedLoss
		{
			get { return _spanBeginCompensatedLoss; }
			set
			{
				// Differences below 0.00001 count as equal: setting 1.000004 when the value is 1.0
				// raises no notification.
				if (Math.Abs(_spanBeginCompensatedLoss - value) < 0.00001) return;
				_spanBeginCompensatedLoss = value;
				NotifyOfPropertyChange(() => SpanBeginCompensatedLoss);
			}
		}

		public string SpanEndReverseIndex
		{
			get { return _spanEndReverseIndex; }
			set
			{
				if (_spanEndReverseIndex == value) return;
				_spanEndReverseIndex = value;
				NotifyOfPropertyChange(() => SpanEndReverseIndex);
			}
		}

		public List<string> SpanEndReverseIndices
		{
			get { return _spanEndReverseIndices; }
			set
			{
				if (_spanEndReverseIndices == value) return;
				_spanEndReverseIndices = value;
				NotifyOfPropertyChange(() => SpanEndReverseIndices);
			}
		}

		public bool SpanEndIncludeEventLoss
		{
			get { return _spanEndIncludeEventLoss; }
			set
			{
				if (_spanEndIncludeEventLoss == value) return;
				_spanEndIncludeEventLoss = value;
				NotifyOfPropertyChange(() => SpanEndIncludeEventLoss);
			}
		}

		/// <summary>
		/// Subscribes to this instance's own property changes and returns the instance for
		/// chaining; the subscription handle is kept in _subscription.
		/// </summary>
		public LinkMapSpanViewModel Init()
		{
			_subscription = this.TrackProp()
								.RegisterHandler(a => a.SpanBeginIndex, a =>
								{
									SendIsDirtyMessage(a);
									SendUpdateSpanMessage(VScoutUpdateSpanMessage.UpdateSpanStatus.BeginIndex);
								})

								.RegisterHandler(a => a.SpanBeginIncludeEventLoss, a =>
								{
									SendIsDirtyMessage(a);
									SendUpdateSpanMessage(VScoutUpdateSpanMessage.UpdateSpanStatus.BeginIncludesEventLoss);
								})

								.RegisterHandler(a => a.SpanEndReverseIndex, a =>
								{
									SendIsDirtyMessage(a);
									SendUpdateSpanMessage(VScoutUpdateSpanMessage.UpdateSpanStatus.EndIndex);
								})

								.RegisterHandler(a => a.SpanEndIncludeEventLoss, a =>
								{
									SendIsDirtyMessage(a);
									SendUpdateSpanMessage(VScoutUpdateSpanMessage.UpdateSpanStatus.EndIncludesEventLoss);
								});

			return this;
		}

		/// <summary>
		/// Posts the message to the UI thread without waiting for handlers.
		/// </summary>
		private static void SendIsDirtyMessage(LinkMapSpanViewModel a)
		{
			IoC.Get<IEventAggregator>().BeginPublishOnUIThread(new VScoutIsDirtyMessage());
		}

		/// <summary>
		/// The status tells the receiver which span setting changed.
		/// </summary>
		private static void SendUpdateSpanMessage(VScoutUpdateSpanMessage.UpdateSpanStatus updateSpanStatus)
		{
			IoC.Get<IEventAggregator>().BeginPublishOnUIThread(new VScoutUpdateSpanMessage {Status = updateSpanStatus});
		}
	}
}

/*
 * Presents one SOR trace's span figures (begin and end indexes, length, loss, attenuation,
 * latency, optical return loss) as bindable properties, each read live from the wrapped trace
 * data. Each pass flag asks the injected threshold checker about one figure at the trace's nominal
 * wavelength. The constructor ties four change sources to notifications: edits to the trace data,
 * to its span, a recalculation of its key events and a threshold update. Trace and span edits also
 * mark the file view model dirty; key-event recalculation and threshold updates only re-raise
 * notifications.
 */
using System;
using System.ComponentModel;
using Brasazo.SorExaminer.DomainModel.Sor;
using Brasazo.SorExaminer.EventsTable;
using Brasazo.SharedCommons.Mvvm.PropertyObserver;
using FiberizerWeb.ViewModels.Files;
using Languages;

namespace Brasazo.SorExaminer.DocumentManagement
{
    public class SorFileSummary : Caliburn.Micro.PropertyChangedBase
    {
        public const string SpanCategoryName = "IDS_Span";
        readonly INotifyOtdrThresholdChecker _thresholdChecker;

        /// <summary>
        /// Both observers are held in fields for the lifetime of the summary.
        /// </summary>
        CompositionObserver<EventsCollection> _observer;
        CompositionObserver<INotifyOtdrThresholdChecker> _thresholdCheckerObserver;

        public SorFileSummary(SorFileViewModel data, INotifyOtdrThresholdChecker thresholdChecker)
        {
            _thresholdChecker = thresholdChecker;

            Data = data;

            // Any trace property change other than DataPoints marks the file dirty and raises
            // change notification for every property through Refresh. A change to DataPoints alone
            // does neither.
            Data.Data.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName != nameof(Data.Data.DataPoints))
                {
                    Data.IsDirty = true;
                    Refresh();
                }
            };

            // Span edits mark the file dirty but only re-raise the span-derived values and pass
            // flags, not the whole object.
            Data.Data.Span.PropertyChanged += (s, e) =>
            {
                Data.IsDirty = true;
                UpdateSpanRelated();
            };

            // Key-event recalculation re-raises span values without marking the file dirty.
            _observer = CompositionObserver.TrackProp(Data.Data.KeyEvents).RegisterHandler(x => x.Recalculated, x =>
            {
                UpdateSpanRelated();
            });

            _thresholdCheckerObserver = CompositionObserver.TrackProp(_thresholdChecker).RegisterHandler(th => th.ThresholdUpdated, e =>
            {
                NotifyPasses();
            });
        }

        /// <summary>
        /// Hides the base IsNotifying only to attach Browsable(false), so it stays out of the
        /// property grid. Get and set go straight to the base.
        /// </summary>
        [Browsable(false)]
        public new bool IsNotifying
        {
            get { return base.IsNotifying; }
            set { base.IsNotifying = value; }
        }

        [Browsable(false)]
        public SorFileViewModel Data { get; set; }

        /// <summary>
        /// OpticalReturnLoss is not raised here; it updates only through the full Refresh on a
        /// trace change.
        /// </summary>
        void UpdateSpanRelated()
        {
            NotifyOfPropertyChange(() => SpanAttenuation);
            NotifyOfPropertyChange(() => SpanLoss);
            NotifyOfPropertyChange(() => SpanDistance);
            NotifyOfPropertyChange(() => SpanBeginIndex);
            NotifyOfPropertyChange(() => SpanReverseEndIndex);
            NotifyOfPropertyChange(() => Latency);
            NotifyPasses();
        }

        [Category(SpanCategoryName)]
        [FiberizerWeb.Infrastructure.LocalizedDisplayAttribute(Name = "IDS_Prop_Span_begin", Order = 1, ResourceType = typeof(Strings))]
        public int SpanBeginIndex => Data.Data.Span.BeginIndex;
        [Category(SpanCategoryName)]
        [FiberizerWeb.Infrastructure.LocalizedDisplayAttribute(Name = "IDS_Prop_Span_reverse_end_index", Order = 2, ResourceType = typeof(Strings))]
        public int SpanReverseEndIndex => Data.Data.Span.ReverseEvent(Data.Data.Span.EndIndex);

        [Category(SpanCategoryName)]
        [FiberizerWeb.Infrastructure.LocalizedDisplayAttribute(Name = "IDS_Include_Begin_loss", Order = 3, ResourceType = typeof(Strings))]
        public bool SpanBeginIncludesEventLoss { get { return Data.Data.Span.BeginIncludesEventLoss; } set { Data.Data.Span.BeginIncludesEventLoss = value; } }
        [Category(SpanCategoryName)]
        [FiberizerWeb.Infrastructure.LocalizedDisplayAttribute(Name = "IDS_Include_End_loss", Order = 4, ResourceType = typeof(Strings))]
        public bool SpanEndIncludesEventLoss { get { return Data.Data.Span.EndIncludesEventLoss; } set { Data.Data.Span.EndIncludesEventLoss = value; } }

        [Category(SpanCategoryName)]
        [FiberizerWeb.Infrastructure.LocalizedDisplayAttribute(Name = "IDS_Prop_Event_Span_ORL_dB", Order = 5, ResourceType = typeof(Strings))]
        public double OpticalReturnLoss => (double)Data.Data.OpticalReturnLoss;

        [Category(SpanCategoryName)]
        [FiberizerWeb.Infrastructure.LocalizedDisplayAttribute(Name = "IDS_Prop_Event_Span_length", Order = 4, ResourceType = typeof(Strings))]
        public double SpanDistance => Data.Data.Span.GetDistance();

        [Category(SpanCategoryName)]
        [FiberizerWeb.Infrastructure.LocalizedDisplayAttribute(Name = "IDS_Prop_Event_Span_loss_dB", Order = 5, ResourceType = typeof(Strings))]
        public double SpanLoss => Data.Data.Span.GetLoss();

        [Category(SpanCategoryName)]
        [FiberizerWeb.Infrastructure.LocalizedDisplayAttribute(Name = "IDS_Prop_Event_Span_attenuation", Order = 6, ResourceType = typeof(Strings))]
        public double SpanAttenuation => Data.Data.Span.GetAttenuation();

        /// <summary>
        /// Latency carries no category or display attribute, unlike the other span values, yet is
        /// still re-raised with them.
        /// </summary>
        public double Latency => Data.Data.Span.GetLatency();

        /// <summary>
        /// All three checks pass the nominal wavelength and the same null and false arguments. Only
        /// the mode and the measured value differ, so each reads its figure fresh on every get.
        /// </summary>
        public bool SpanDistancePass => _thresholdChecker.IsPass(OtdrThresholdMode.Length, null, SpanDistance, Data.Data.NominalWavelength, false, false);
        public bool SpanLossPass => _thresholdChecker.IsPass(OtdrThresholdMode.Loss, null, SpanLoss, Data.Data.NominalWavelength, false, false);
        public bool OpticalReturnLossPass => _thresholdChecker.IsPass(OtdrThresholdMode.Reflectance, null, OpticalReturnLoss, Data.Data.NominalWavelength, false, false);

        public bool ShowThresholdStatus => _thresholdChecker.IsEnabledForOtdr;

        /// <summary>
        /// True only when length, loss and return loss all pass; one failing check makes the whole
        /// result false.
        /// </summary>
        public bool IsPass
        {
            get { return SpanDistancePass && SpanLossPass && OpticalReturnLossPass; }
        }

        /// <summary>
        /// Public so callers can re-raise the flags after changing thresholds outside the observed
        /// ThresholdUpdated event. ShowThresholdStatus is included because enabling OTDR checks may
        /// change with the thresholds.
        /// </summary>
        public void NotifyPasses()
        {
            NotifyOfPropertyChange(() => SpanDistancePass);
            NotifyOfPropertyChange(() => SpanLossPass);
            NotifyOfPropertyChange(() => OpticalReturnLossPass);
            NotifyOfPropertyChange(() => IsPass);
            NotifyOfPropertyChange(() => ShowThresholdStatus);
        }
    }
}

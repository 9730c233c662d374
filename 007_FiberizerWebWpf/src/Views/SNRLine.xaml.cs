/*
 * Draws a line across a trace at its signal-to-noise value, mapped into screen coordinates.
 * Changes to ViewPort or Trace, and any new arranged size, all signal one subject. Its
 * subscription waits for 200 ms of quiet and then redraws on the dispatcher, so a burst of pans or
 * resizes produces one Draw. Draw maps the first and last trace X at the SNR value through the
 * trace's EventsToNorm transform, then through the viewport-to-screen transform. Unloading
 * disposes the subscription, which ends redraws.
 */
using Brasazo.PortableGeometry;
using Brasazo.PortableGeometry.Extensions;
using Brasazo.SorExaminer;
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Controls;
using Brasazo.SorExaminer.DomainModel.Sor;
using FiberizerWeb.AbstractUi.Utils;
using Rect = Brasazo.PortableGeometry.Rect;
using Point = Brasazo.PortableGeometry.Point;
using Size = System.Windows.Size;

namespace FiberizerWeb.Views
{
    public partial class SNRLine : UserControl
    {
        readonly IDisposable _refreshSubscription;
        /// <summary>
        /// Only the signal matters; every producer sends null.
        /// </summary>
        readonly Subject<object> _refreshSubject = new Subject<object>();

        public static readonly DependencyProperty ViewPortProperty = DependencyProperty.Register(
            nameof(ViewPort), typeof(Rect), typeof(SNRLine), new PropertyMetadata(
                default(Rect), (o, args) => (o as SNRLine)?._refreshSubject.OnNext(null)));

        public static readonly DependencyProperty TraceProperty = DependencyProperty.Register(
            nameof(Trace), typeof(TraceViewModel), typeof(SNRLine), new PropertyMetadata(
                null, (o, args) => (o as SNRLine)?._refreshSubject.OnNext(null)));

        /// <summary>
        /// The last arranged size, which Draw uses as the render size. It stays zero until the
        /// first arrange.
        /// </summary>
        Size _finalSize;

        public Rect ViewPort
        {
            get => (Rect) GetValue(ViewPortProperty);
            set => SetValue(ViewPortProperty, value);
        }

        public TraceViewModel Trace
        {
            get => (TraceViewModel) GetValue(TraceProperty);
            set => SetValue(TraceProperty, value);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var result = base.ArrangeOverride(finalSize);
            // Arrange passes are frequent, so a refresh is requested only when the size actually
            // changes.
            if (_finalSize == finalSize)
                return result;

            _finalSize = finalSize;
            _refreshSubject.OnNext(null);

            return result;
        }

        public SNRLine()
        {
            InitializeComponent();

            // Throttle emits only after 200 ms without new signals. Signals at 0, 50 and 120 ms
            // give one Draw near 320 ms. Throttle fires off the UI thread, so ObserveOnDispatcher
            // moves Draw back to the dispatcher where Line can be set.
            _refreshSubscription = _refreshSubject
                .Throttle(TimeSpan.FromMilliseconds(200))
                .ObserveOnDispatcher()
                .Subscribe(_ => Draw());
        }

        void Draw()
        {
            var trace = Trace;
            // Draw leaves the line unchanged unless the trace's SorTrace is SorData.
            if (!(trace?.SorTrace is SorData sortrace))
                return;

            double snr = sortrace.HiddenSorDataInfo.SNR;

            var transforms = new ViewPortAndRenderSize();
            transforms.Update(ViewPort, _finalSize.ToSize());

            // Points must hold at least one element. The first and last points give the X span,
            // and both ends share the SNR Y.
            var start = trace.EventsToNorm.Transform(new Point(trace.Points[0].X, snr));
            var startScr = transforms.ViewPortToScreen.Transform(start);

            var end = trace.EventsToNorm.Transform(new Point(trace.Points[trace.Points.Length - 1].X, snr));
            var endScr = transforms.ViewPortToScreen.Transform(end);

            Line.X1 = startScr.X;
            Line.Y1 = startScr.Y;
            Line.X2 = endScr.X;
            Line.Y2 = endScr.Y;
        }

        /// <summary>
        /// Once this is disposed, subject signals no longer reach Draw.
        /// </summary>
        void SNRLine_OnUnloaded(object sender, RoutedEventArgs e)
        {
            // We consider this control to be stateless - to be recreated when attaching back to the
            // visual tree.
            _refreshSubscription?.Dispose();
        }
    }
}

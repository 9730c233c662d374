/*
 * Hosts scene traces and renders them into two WriteableBitmaps: a static one holding the whole
 * scene, drawn by TraceDrawer.DrawScene, and a dynamic overlay for a trace being dragged. Setting
 * Traces builds one WpfSceneTrace per trace, sizes each to the last arranged size, computes their
 * points, and listens for collection changes to rebuild them. The static bitmap is redrawn after
 * arrange size changes, on becoming visible, and on some string messages from the event
 * aggregator. During a drag, BeginDraggingOf splits the dragged trace onto the overlay, Drag
 * repaints only the overlay, and StopDraggingOf merges everything back into the static bitmap.
 */
using Caliburn.Micro;
using Brasazo.PortableGeometry.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using SharpDX;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;

namespace FiberizerWeb.AbstractUi.Traces.Wpf
{
    /// <summary>
    /// Interaction logic for WpfTraceVisualizer.xaml
    /// </summary>
    public partial class WpfTraceVisualizer :
        UserControl,
        IHandle<string>
    {
        /// <summary>
        /// Filled by GetSceneTraces whenever Traces or its collection changes, and always replaced
        /// with a new collection rather than edited.
        /// </summary>
        public static readonly DependencyProperty SceneTracesProperty = DependencyProperty.Register(
            "SceneTraces", typeof(ObservableCollection<WpfSceneTrace>), typeof(WpfTraceVisualizer),
            new PropertyMetadata(null));


        public ObservableCollection<WpfSceneTrace> SceneTraces
        {
            get { return (ObservableCollection<WpfSceneTrace>)GetValue(SceneTracesProperty); }
            set { SetValue(SceneTracesProperty, value); }
        }

        /// <summary>
        /// Registered under the name "ShowTraceFull" and passed to every draw call. It has no
        /// change callback, so changing it does not redraw anything by itself.
        /// </summary>
        public static readonly DependencyProperty ShowAllTraceProperty = DependencyProperty.Register(
            "ShowTraceFull", typeof(bool), typeof(WpfTraceVisualizer),
            new PropertyMetadata(false));

        public bool ShowTraceFull
        {
            get { return (bool)GetValue(ShowAllTraceProperty); }
            set { SetValue(ShowAllTraceProperty, value); }
        }

        public static readonly DependencyProperty TracesProperty = DependencyProperty.Register(
            "Traces", typeof(IEnumerable<IWpfVisualizableTrace>), typeof(WpfTraceVisualizer),
            new PropertyMetadata(null, OnTracesChanged));

        private static void OnTracesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((WpfTraceVisualizer)d).OnTracesChanged((IEnumerable<IWpfVisualizableTrace>)e.OldValue, (IEnumerable<IWpfVisualizableTrace>)e.NewValue);
        }

        /// <summary>
        /// Unhooks the old collection before hooking the new one, so a replaced collection stops
        /// triggering rebuilds here. A null new value, as set in OnUnloaded, only unhooks and
        /// leaves SceneTraces alone. DrawScene takes the current bitmap and returns the one to
        /// store.
        /// </summary>
        private void OnTracesChanged(IEnumerable<IWpfVisualizableTrace> oldValue, IEnumerable<IWpfVisualizableTrace> newValue)
        {
            if (oldValue != null)
            {
                var incc = oldValue as INotifyCollectionChanged;
                if (incc != null)
                {
                    incc.CollectionChanged -= NOnCollectionChanged;
                }
            }

            if (newValue != null)
            {
                SceneTraces = GetSceneTraces(newValue);
                StaticContentBitmap = _traceDrawer.DrawScene(StaticContentBitmap, _finalSize, SceneTraces, ShowTraceFull, false);

                var incc = newValue as INotifyCollectionChanged;
                if (incc != null)
                {
                    incc.CollectionChanged += NOnCollectionChanged;
                }
            }
        }

        /// <summary>
        /// Suppression is set at creation, so assigning Screen inside Select doesn't rebuild each
        /// trace one at a time; points are computed once afterwards. When the control is hidden,
        /// Screen is left unset.
        /// </summary>
        private ObservableCollection<WpfSceneTrace> GetSceneTraces(IEnumerable<IWpfVisualizableTrace> newValue)
        {
            var screen = _finalSize.ToSize();
            var sceneTraces = newValue
                .Select(t =>
                {
                    var sceneTrace = new WpfSceneTrace(t, this) { SuppressNotifyOfPropertyChanged = true };
                    if (Visible)
                    {
                        sceneTrace.Screen = screen;
                    }
                    return sceneTrace;
                })
                .ToArray();

            try
            {
                // Fewer than 20 traces, or a single processor, runs sequentially. For example, 19
                // traces run in sequence, while 20 traces on 4 cores run in parallel.
                if (sceneTraces.Length < 20 || (Environment.ProcessorCount < 2))
                {
                    foreach (var wpfSceneTrace in sceneTraces)
                    {
                        wpfSceneTrace.UpdatePoints();
                    }
                }
                else
                {
                    // Each call fills the Points list of its own scene trace.
                    Parallel.ForEach(sceneTraces, wpfSceneTrace => wpfSceneTrace.UpdatePoints());
                }
            }
            finally
            {
                // Suppression is lifted even if an update throws, so later Screen changes notify
                // and rebuild again.
                foreach (var sceneTrace in sceneTraces)
                {
                    sceneTrace.SuppressNotifyOfPropertyChanged = false;
                }
            }

            return new ObservableCollection<WpfSceneTrace>(sceneTraces);
        }

        private void NOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            // Any collection change rebuilds every scene trace from scratch. The static bitmap
            // isn't redrawn here.
            SceneTraces = GetSceneTraces(Traces);
        }

        public IEnumerable<IWpfVisualizableTrace> Traces
        {
            get { return (IEnumerable<IWpfVisualizableTrace>)GetValue(TracesProperty); }
            set { SetValue(TracesProperty, value); }
        }


        public static readonly DependencyProperty ViewportToScreenProperty = DependencyProperty.Register(
            "ViewportToScreen", typeof(Matrix), typeof(WpfTraceVisualizer), new PropertyMetadata(Matrix.Identity));

        public Matrix ViewportToScreen
        {
            get { return (Matrix)GetValue(ViewportToScreenProperty); }
            set { SetValue(ViewportToScreenProperty, value); }
        }

        /// <summary>
        /// The change callback copies the new value into UseVerticalOffset, which UpdatePoints
        /// reads. The callback doesn't run for the default true, so the constructor copies that
        /// value itself.
        /// </summary>
        public static readonly DependencyProperty UseVerticalOffsetPropOnlyForBindingProperty = DependencyProperty.Register(
            "UseVerticalOffsetPropOnlyForBinding",
            typeof(bool),
            typeof(WpfTraceVisualizer),
            new PropertyMetadata(true, (DependencyObject o, DependencyPropertyChangedEventArgs args) => ((WpfTraceVisualizer)o).UseVerticalOffset = (bool)args.NewValue));

        public bool UseVerticalOffsetPropOnlyForBinding
        {
            get { return (bool)GetValue(UseVerticalOffsetPropOnlyForBindingProperty); }
            set { SetValue(UseVerticalOffsetPropOnlyForBindingProperty, value); }
        }

        /// <summary>
        /// Private and bound to the control's own Visibility in the constructor, so its change
        /// callback serves as a visibility-changed hook.
        /// </summary>
        private static readonly DependencyProperty MyVisibilityProperty = DependencyProperty.Register(
            "MyVisibility",
            typeof(Visibility),
            typeof(WpfTraceVisualizer),
            new PropertyMetadata(Visibility.Visible, OnVisibilityChanged));


        private static void OnVisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((WpfTraceVisualizer)d).OnVisibilityChanged();
        }

        /// <summary>
        /// Becoming visible reapplies the last arranged size and redraws. Each Screen setter
        /// rebuilds points only if the size differs. Becoming hidden does nothing.
        /// </summary>
        private void OnVisibilityChanged()
        {
            if (SceneTraces != null && Visible)
            {
                foreach (var trace in SceneTraces)
                {
                    trace.Screen = _finalSize.ToSize();
                }
                StaticContentBitmap = _traceDrawer.DrawScene(StaticContentBitmap, _finalSize, SceneTraces, ShowTraceFull, false);
            }
        }

        public static readonly DependencyProperty StaticContentBitmapProperty = DependencyProperty.Register(
            "StaticContentBitmap", typeof(WriteableBitmap), typeof(WpfTraceVisualizer), new PropertyMetadata(null));

        public WriteableBitmap StaticContentBitmap
        {
            get { return (WriteableBitmap)GetValue(StaticContentBitmapProperty); }
            set
            {
                SetValue(StaticContentBitmapProperty, value);
            }
        }

        public static readonly DependencyProperty DynamicContentBitmapProperty = DependencyProperty.Register(
            "DynamicContentBitmap", typeof(WriteableBitmap), typeof(WpfTraceVisualizer), new PropertyMetadata(null));

        public WriteableBitmap DynamicContentBitmap
        {
            get { return (WriteableBitmap)GetValue(DynamicContentBitmapProperty); }
            set { SetValue(DynamicContentBitmapProperty, value); }
        }

        /// <summary>
        /// The last size passed to ArrangeOverride. It keeps its default until the first arrange.
        /// </summary>
        private Size _finalSize;
        private readonly TraceDrawer _traceDrawer;

        /// <summary>
        /// Hidden and Collapsed both count as not visible.
        /// </summary>
        public bool Visible { get { return Visibility == Visibility.Visible; } }

        public bool UseViewPort { get; set; }
        public bool UseVerticalOffset { get; set; }

        /// <summary>
        /// UseViewPort starts true, and nothing in this class changes it.
        /// </summary>
        public WpfTraceVisualizer()
        {
            InitializeComponent();
            _traceDrawer = new TraceDrawer();
            UseViewPort = true;

            UseVerticalOffset = UseVerticalOffsetPropOnlyForBinding;

            SetBinding(MyVisibilityProperty, new Binding("Visibility") { Source = this });

            Unloaded += OnUnloaded;

            // Subscribes for string messages; OnUnloaded undoes this.
            IoC.Get<IEventAggregator>().Subscribe(this);
        }

        /// <summary>
        /// "VerticalOffset" (only while UseVerticalOffset is set), "ViewPort" (only while
        /// UseViewPort is set), "EnableFilter" and "Points" recompute every trace and redraw.
        /// "Traces" only redraws. Every other message, and every message while SceneTraces is null,
        /// is ignored.
        /// </summary>
        public void Handle(string message)
        {
            if (SceneTraces != null &&
                ((message == "VerticalOffset" && UseVerticalOffset) ||
                (message == "EnableFilter") ||
                (message == "Points") ||
                (message == "ViewPort" && UseViewPort)))
            {
                foreach (var trace in SceneTraces)
                {
                    trace.UpdatePoints();
                }

                StaticContentBitmap = _traceDrawer.DrawScene(StaticContentBitmap, _finalSize, SceneTraces, ShowTraceFull, false);
            }
            else if(message == "Traces" && SceneTraces != null)
            {
                StaticContentBitmap = _traceDrawer.DrawScene(StaticContentBitmap, _finalSize, SceneTraces, ShowTraceFull, false);
            }
        }

        /// <summary>
        /// Acts only when the arranged size differs from the last one. The new size is stored even
        /// when the control is hidden or has no traces, so GetSceneTraces and OnVisibilityChanged
        /// use it later.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            var size = base.ArrangeOverride(finalSize);
            if (_finalSize == finalSize)
            {
                return size;
            }
            _finalSize = finalSize;

            if(SceneTraces != null && Visible)
            {
                var screen = _finalSize.ToSize();

                foreach (var trace in SceneTraces)
                {
                    // Suppression keeps each Screen setter from rebuilding points; the single pass
                    // below does that instead.
                    trace.SuppressNotifyOfPropertyChanged = true;
                    trace.Screen = screen;
                }

                try
                {
                    if (SceneTraces.Count < 20 || (Environment.ProcessorCount < 2))
                    {
                        foreach (var wpfSceneTrace in SceneTraces)
                        {
                            wpfSceneTrace.UpdatePoints();
                        }
                    }
                    else
                    {
                        Parallel.ForEach(SceneTraces, wpfSceneTrace => wpfSceneTrace.UpdatePoints());
                    }

                

                }
                finally
                {
                    // As in GetSceneTraces, suppression is lifted even if an update throws.
                    foreach (var sceneTrace in SceneTraces)
                    {
                        sceneTrace.SuppressNotifyOfPropertyChanged = false;
                    }
                }

                
                StaticContentBitmap = _traceDrawer.DrawScene(StaticContentBitmap, _finalSize, SceneTraces, ShowTraceFull, false);
            }

            return size;
        }

        /// <summary>
        /// Detaches itself and unsubscribes. Setting Traces to null runs OnTracesChanged, which
        /// unhooks the collection handler before SceneTraces is dropped.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            Unloaded -= OnUnloaded;

            IoC.Get<IEventAggregator>().Unsubscribe(this);

            StaticContentBitmap = null;
            DynamicContentBitmap = null;
            Traces = null;
            SceneTraces = null;
        }


        public static readonly DependencyProperty IsDraggingProperty = DependencyProperty.Register(
            "IsDragging", typeof(bool), typeof(WpfTraceVisualizer), new PropertyMetadata(false));

        public bool IsDragging
        {
            get { return (bool)GetValue(IsDraggingProperty); }
            set { SetValue(IsDraggingProperty, value); }
        }

        /// <summary>
        /// Expects StaticContentBitmap to exist already, as produced by an earlier DrawScene. The
        /// static bitmap is cleared and repainted without the dragged trace, which is drawn thicker
        /// on the dynamic bitmap.
        /// </summary>
        public void BeginDraggingOf(WpfSceneTrace draggedTrace)
        {
            if (draggedTrace == null)
            {
                return;
            }

            IsDragging = true;
            StaticContentBitmap.Clear();
            var screen = _finalSize.ToSize();
            // The arranged size is truncated to whole pixels, so a width of 800.7 gives 800.
            int w = (int)screen.Width;
            int h = (int)screen.Height;

            // With only one trace, that trace is the dragged one, so the static bitmap is just
            // left cleared.
            if (1 < SceneTraces.Count)
            {
                // One bitmap context serves all the other traces before it is disposed.
                using (var bc = StaticContentBitmap.GetBitmapContext())
                {
                    foreach (var trace in SceneTraces.Except(new[] { draggedTrace }))
                    {
                        TraceDrawer.DrawOnBitmapContext(trace, bc, w, h, ShowTraceFull, false);
                    }
                }
            }

            // A null bitmap compares unequal, so the first drag creates one. A size change, such
            // as 640x480 to 800x600, also replaces it; an equal size only clears it.
            if (DynamicContentBitmap?.PixelWidth != w || DynamicContentBitmap?.PixelHeight != h)
            {
                DynamicContentBitmap = BitmapFactory.New(w, h);
            }
            else
            {
                DynamicContentBitmap.Clear();
            }

            using (var bc = DynamicContentBitmap.GetBitmapContext())
            {
                TraceDrawer.DrawOnBitmapContext(draggedTrace, bc, w, h, showTraceFull: ShowTraceFull, drawThicker: true);
            }
        }

        /// <summary>
        /// Ignored unless BeginDraggingOf set IsDragging. Only the overlay is repainted; the static
        /// bitmap is left alone.
        /// </summary>
        public void Drag(WpfSceneTrace draggedTrace)
        {
            if (!IsDragging || draggedTrace == null)
            {
                return;
            }

            var screen = _finalSize.ToSize();
            int w = (int)screen.Width;
            int h = (int)screen.Height;

            DynamicContentBitmap.Clear();
            using (var bc = DynamicContentBitmap.GetBitmapContext())
            {
                TraceDrawer.DrawOnBitmapContext(draggedTrace, bc, w, h, showTraceFull: ShowTraceFull, drawThicker: true);
            }
        }

        /// <summary>
        /// Clears the overlay and redraws every trace, the dragged one included, at normal
        /// thickness into the static bitmap.
        /// </summary>
        public void StopDraggingOf(WpfSceneTrace wpfSceneTrace)
        {
            IsDragging = false;

            DynamicContentBitmap.Clear();
            StaticContentBitmap = _traceDrawer.DrawScene(StaticContentBitmap, _finalSize, SceneTraces, ShowTraceFull, false);
        }
    }
}

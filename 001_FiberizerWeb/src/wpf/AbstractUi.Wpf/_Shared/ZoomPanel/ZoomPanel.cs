/*
 * Implements a templated WPF zoom control whose state is a normalized view rectangle plus one zoom
 * level per axis, where a zoom of z makes the view span 100/z of the unit range on that axis. Each
 * zoom has a logarithmic mirror, and minimum and maximum bounds that also have logarithmic
 * mirrors. The zoom, bound and view callbacks each write their value on to the partner properties,
 * so setting any one keeps the rest in step. Per-property guard flags stop those writes from
 * looping back into the callback that made them. An optional lock holds the difference between
 * horizontal and vertical zoom, and a template button resets the view to the full unit square.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using FiberizerWeb.AbstractUi.Utils;
using Brasazo.PortableGeometry;
using Brasazo.PortableGeometry.Extensions;
using Brasazo.SharedCommons.Miscellanea;
using Rect = Brasazo.PortableGeometry.Rect;
using Point = Brasazo.PortableGeometry.Point;

namespace FiberizerWeb.AbstractUi.ZoomPanel
{
    /// <summary>
    /// The template is expected to supply a ButtonBase with this name; OnApplyTemplate hands it to
    /// ResetButton, which wires it to the reset handler.
    /// </summary>
    [TemplatePart(Name = "PART_ResetZoomButton", Type = typeof (ButtonBase))]
    public class ZoomPanel : Control
    {
        public ZoomPanel()
        {
            // Makes WPF look up the default style, and so the control template, by the ZoomPanel
            // type.
            DefaultStyleKey = typeof (ZoomPanel);
        }

        #region ResetButton

        private ButtonBase _resetButton;

        public ButtonBase ResetButton
        {
            get { return _resetButton; }
            // Moving the Click handler from the old button to the new one keeps it on only the
            // current button. The equality check stops re-assigning the same button from detaching
            // and re-adding it, and null only detaches.
            set
            {
                if (_resetButton == value)
                    return;

                if (_resetButton != null)
                    _resetButton.Click -= ResetButtonOnClick;

                _resetButton = value;

                if (_resetButton != null)
                    _resetButton.Click += ResetButtonOnClick;
            }
        }

        /// <summary>
        /// Setting the full unit square goes through OnViewPortChanged, which moves the center to
        /// (0.5, 0.5) and sets both zooms to 100. Clearing the lock difference afterwards lets a
        /// locked panel resume with equal zooms.
        /// </summary>
        private void ResetButtonOnClick(object sender, RoutedEventArgs routedEventArgs)
        {
            ViewPort = new Rect(0, 0, 1, 1);
            _lockedDelta = 0;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // GetTemplateChild returns null when the template lacks the part, which leaves no
            // button attached; a part of another type makes the cast throw.
            ResetButton = (ButtonBase) GetTemplateChild("PART_ResetZoomButton");
        }
        #endregion

        #region Zoom dependency properties

        /// <summary>
        /// Clamps into [MinVertZoom, MaxVertZoom]; with the default bounds 50 becomes 100 and
        /// 250000 becomes 100000. If the minimum exceeds the maximum, the outer Math.Max lets the
        /// minimum win.
        /// </summary>
        private double CoerceVerticalZoom(double basevalue)
        {
            return Math.Max(MinVertZoom, Math.Min(basevalue, MaxVertZoom));
        }

        /// <summary>
        /// Zoom as a percentage of the unit height: 100 shows the whole height and 200 shows half
        /// of it. The default of 100 matches the default full ViewPort.
        /// </summary>
        public static readonly DependencyProperty VerticalZoomProperty = DependencyProperty.Register("VerticalZoom",
            typeof (double),
            typeof (ZoomPanel),
            new PropertyMetadata(100.0, OnVerticalZoomChanged));

        /// <summary>
        /// One guard per callback. Each callback returns at once while its own flag is set. This
        /// makes it harmless for a callback to write a clamped or derived value back to its own
        /// property, or to a partner whose callback writes back to it.
        /// </summary>
        private readonly Flag _vertZoomIsChanging = new Flag();
        private readonly Flag _horizZoomIsChanging = new Flag();
        private readonly Flag _minVertZoomIsChanging = new Flag();
        private readonly Flag _maxVertZoomIsChanging = new Flag();
        private readonly Flag _minHorizZoomIsChanging = new Flag();
        private readonly Flag _maxHorizZoomIsChanging = new Flag();
        private readonly Flag _vertLogZoomIsChanging = new Flag();
        private readonly Flag _horizLogZoomIsChanging = new Flag();
        private readonly Flag _minVertLogZoomIsChanging = new Flag();
        private readonly Flag _maxVertLogZoomIsChanging = new Flag();
        private readonly Flag _minHorizLogZoomIsChanging = new Flag();
        private readonly Flag _maxHorizLogZoomIsChanging = new Flag();
        private readonly Flag _viewPortChanging = new Flag();
        /// <summary>
        /// HorizontalZoom minus VerticalZoom. It is captured when IsLocked turns on and re-read
        /// after each locked update.
        /// </summary>
        private double _lockedDelta;

        private static void OnVerticalZoomChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ZoomPanel) d).OnVerticalZoomChanged((double) e.NewValue);
        }

        private void OnVerticalZoomChanged(double value)
        {
            if (_vertZoomIsChanging)
                return;

            using (_vertZoomIsChanging.Set())
            {
                // A negative value returns here, before anything is clamped or written to the
                // other properties.
                if (value < 0)
                    return;

                value = CoerceVerticalZoom(value);
                // Storing the clamped value re-enters this callback, and the guard turns that call
                // into a no-op.
                VerticalZoom = value;

                // The view height becomes 100/value, centered on _center.Y, with X and width kept;
                // for example, 200 with center 0.5 gives Y 0.25 and height 0.5. OnViewPortChanged
                // skips this write because the vertical guard is set, so _center stays where it
                // was.
                ViewPort = new Rect(ViewPort.X, _center.Y - 100/value/2, ViewPort.Width, 100/value);

                // Keeps the log mirror in step. Its callback sets VerticalZoom again, and the
                // guard here absorbs that.
                VerticalLogZoom = Math.Log(value).Clamp(MinVertLogZoom, MaxVertLogZoom);

                if (IsLocked)
                {
                    // With a difference of 50, vertical 300 sets horizontal to 350. The horizontal
                    // callback's locked step writes vertical back as 350 − 50 = 300, and that is
                    // absorbed by the vertical guard. The difference is then re-read as 50.
                    HorizontalZoom = value + _lockedDelta;
                    _lockedDelta = HorizontalZoom - VerticalZoom;
                }
            }
        }

        public double VerticalZoom
        {
            get { return (double) GetValue(VerticalZoomProperty); }
            set { SetValue(VerticalZoomProperty, value); }
        }

        private double CoerceHorizontalZoom(double basevalue)
        {
            return Math.Max(MinHorizZoom, Math.Min(basevalue, MaxHorizZoom));
        }

        public static readonly DependencyProperty HorizontalZoomProperty = DependencyProperty.Register("HorizontalZoom",
            typeof (double),
            typeof (ZoomPanel),
            new PropertyMetadata(100.0, OnHorizontalZoomChanged));

        private static void OnHorizontalZoomChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ZoomPanel) d).OnHorizontalZoomChanged((double) e.NewValue);
        }

        private void OnHorizontalZoomChanged(double value)
        {
            if (_horizZoomIsChanging)
                return;

            using (_horizZoomIsChanging.Set())
            {
                if (value < 0)
                    return;

                value = CoerceHorizontalZoom(value);
                HorizontalZoom = value;

                // Mirror of the vertical step along X: the width becomes 100/value, centered on
                // _center.X, with Y and height kept. For example, 400 with center 0.5 gives width
                // 0.25 and X 0.375.
                ViewPort = new Rect(_center.X - 100/value/2, ViewPort.Y, 100/value, ViewPort.Height);

                HorizontalLogZoom = Math.Log(value).Clamp(MinHorizLogZoom, MaxHorizLogZoom);

                if (IsLocked)
                {
                    // Vertical follows at the stored difference. The vertical callback's own
                    // locked step computes horizontal again, and this callback's guard absorbs
                    // that.
                    VerticalZoom = value - _lockedDelta;
                    _lockedDelta = HorizontalZoom - VerticalZoom;
                }
            }
        }

        public double HorizontalZoom
        {
            get { return (double) GetValue(HorizontalZoomProperty); }
            set { SetValue(HorizontalZoomProperty, value); }
        }

        /// <summary>
        /// A default minimum of 100 keeps the view from spanning more than the unit range.
        /// </summary>
        private const double DefaultMinVertZoom = 100;

        public static readonly DependencyProperty MinVertZoomProperty = DependencyProperty.Register("MinVertZoom",
            typeof (double),
            typeof (ZoomPanel),
            new PropertyMetadata(DefaultMinVertZoom, OnMinVertZoomChanged));

        private static void OnMinVertZoomChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ZoomPanel) d).OnMinVertZoomChanged((double) e.NewValue);
        }

        /// <summary>
        /// Re-clamps the current zoom against the new bound first, then mirrors the bound into log
        /// space. The log-bound callback writes MinVertZoom back while this guard is set, so it
        /// does not loop.
        /// </summary>
        private void OnMinVertZoomChanged(double value)
        {
            if (_minVertZoomIsChanging)
                return;

            using (_minVertZoomIsChanging.Set())
            {
                VerticalZoom = CoerceVerticalZoom(VerticalZoom);
                MinVertLogZoom = Math.Log(value);
            }
        }

        public double MinVertZoom
        {
            get { return (double) GetValue(MinVertZoomProperty); }
            set { SetValue(MinVertZoomProperty, value); }
        }

        /// <summary>
        /// A default maximum of 100000 corresponds to a view of 100/100000 = 0.001 of the unit
        /// range.
        /// </summary>
        private const double DefaultMaxVertZoom = 100000;

        public static readonly DependencyProperty MaxVertZoomProperty = DependencyProperty.Register("MaxVertZoom",
            typeof (double),
            typeof (ZoomPanel),
            new PropertyMetadata(DefaultMaxVertZoom, OnMaxVertZoomChanged));

        private static void OnMaxVertZoomChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ZoomPanel) d).OnMaxVertZoomChanged((double) e.NewValue);
        }

        private void OnMaxVertZoomChanged(double value)
        {
            if (_maxVertZoomIsChanging)
                return;

            using (_maxVertZoomIsChanging.Set())
            {
                VerticalZoom = CoerceVerticalZoom(VerticalZoom);
                MaxVertLogZoom = Math.Log(value);
            }
        }

        public double MaxVertZoom
        {
            get { return (double) GetValue(MaxVertZoomProperty); }
            set { SetValue(MaxVertZoomProperty, value); }
        }

        private const double DefaultMinHorizZoom = 100;

        public static readonly DependencyProperty MinHorizZoomProperty = DependencyProperty.Register("MinHorizZoom",
            typeof (double),
            typeof (ZoomPanel),
            new PropertyMetadata(DefaultMinHorizZoom, OnMinHorizZoomChanged));

        private static void OnMinHorizZoomChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ZoomPanel) d).OnMinHorizZoomChanged((double) e.NewValue);
        }

        private void OnMinHorizZoomChanged(double value)
        {
            if (_minHorizZoomIsChanging)
                return;

            using (_minHorizZoomIsChanging.Set())
            {
                HorizontalZoom = CoerceHorizontalZoom(HorizontalZoom);
                MinHorizLogZoom = Math.Log(value);
            }
        }

        public double MinHorizZoom
        {
            get { return (double) GetValue(MinHorizZoomProperty); }
            set { SetValue(MinHorizZoomProperty, value); }
        }


        private const double DefaultMaxHorizZoom = 100000;

        public static readonly DependencyProperty MaxHorizZoomProperty = DependencyProperty.Register("MaxHorizZoom",
            typeof (double),
            typeof (ZoomPanel),
            new PropertyMetadata(DefaultMaxHorizZoom, OnMaxHorizZoomChanged));

        private static void OnMaxHorizZoomChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ZoomPanel) d).OnMaxHorizZoomChanged((double) e.NewValue);
        }

        private void OnMaxHorizZoomChanged(double value)
        {
            if (_maxHorizZoomIsChanging)
                return;

            using (_maxHorizZoomIsChanging.Set())
            {
                HorizontalZoom = CoerceHorizontalZoom(HorizontalZoom);
                MaxHorizLogZoom = Math.Log(value);
            }
        }

        public double MaxHorizZoom
        {
            get { return (double) GetValue(MaxHorizZoomProperty); }
            set { SetValue(MaxHorizZoomProperty, value); }
        }

        /// <summary>
        /// The same clamp applied to the log-scale bounds, used when a log bound changes.
        /// </summary>
        private double CoerceVerticalLogZoom(double basevalue)
        {
            return Math.Max(MinVertLogZoom, Math.Min(basevalue, MaxVertLogZoom));
        }

        /// <summary>
        /// The log of the default minimum, about 4.605. It serves as the default of both the log
        /// zoom and the log minimum, so the start values agree with VerticalZoom 100 and
        /// MinVertZoom 100.
        /// </summary>
        private static readonly double DefaultMinVertLogZoom = Math.Log(DefaultMinVertZoom);

        public static readonly DependencyProperty VerticalLogZoomProperty = DependencyProperty.Register(
            "VerticalLogZoom",
            typeof (double),
            typeof (ZoomPanel),
            new PropertyMetadata(DefaultMinVertLogZoom, OnVerticalLogZoomChanged));

        private static void OnVerticalLogZoomChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ZoomPanel) d).OnVerticalLogZoomChanged((double) e.NewValue);
        }

        /// <summary>
        /// Converts back with Math.Exp and lets OnVerticalZoomChanged do the clamping. That
        /// callback writes the clamped log back while this guard is set, so the log value ends
        /// inside its bounds: 12 (about 162755) becomes zoom 100000, with the log at about 11.513.
        /// </summary>
        private void OnVerticalLogZoomChanged(double value)
        {
            if (_vertLogZoomIsChanging)
                return;

            using (_vertLogZoomIsChanging.Set())
            {
                VerticalZoom = Math.Exp(value);
            }
        }

        public double VerticalLogZoom
        {
            get { return (double) GetValue(VerticalLogZoomProperty); }
            set { SetValue(VerticalLogZoomProperty, value); }
        }

        private double CoerceHorizontalLogZoom(double basevalue)
        {
            return Math.Max(MinHorizLogZoom, Math.Min(basevalue, MaxHorizLogZoom));
        }

        private static readonly double DefaultMinHorizLogZoom = Math.Log(DefaultMinHorizZoom);

        public static readonly DependencyProperty HorizontalLogZoomProperty = DependencyProperty.Register(
            "HorizontalLogZoom",
            typeof (double),
            typeof (ZoomPanel),
            new PropertyMetadata(DefaultMinHorizLogZoom, OnHorizontalLogZoomChanged));

        private static void OnHorizontalLogZoomChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ZoomPanel) d).OnHorizontalLogZoomChanged((double) e.NewValue);
        }

        /// <summary>
        /// Horizontal counterpart of the log-to-linear conversion, with the same
        /// clamp-and-write-back path through OnHorizontalZoomChanged.
        /// </summary>
        private void OnHorizontalLogZoomChanged(double value)
        {
            if (_horizLogZoomIsChanging)
                return;

            using (_horizLogZoomIsChanging.Set())
            {
                HorizontalZoom = Math.Exp(value);
            }
        }

        public double HorizontalLogZoom
        {
            get { return (double) GetValue(HorizontalLogZoomProperty); }
            set { SetValue(HorizontalLogZoomProperty, value); }
        }

        public static readonly DependencyProperty MinVertLogZoomProperty = DependencyProperty.Register("MinVertLogZoom",
            typeof (double),
            typeof (ZoomPanel),
            new PropertyMetadata(DefaultMinVertLogZoom, OnMinVertLogZoomChanged));

        private static void OnMinVertLogZoomChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ZoomPanel) d).OnMinVertLogZoomChanged((double) e.NewValue);
        }

        /// <summary>
        /// Re-clamps the log zoom against the new log bound, which flows through to VerticalZoom,
        /// then mirrors the bound back to the linear minimum under this guard.
        /// </summary>
        private void OnMinVertLogZoomChanged(double value)
        {
            if (_minVertLogZoomIsChanging)
                return;

            using (_minVertLogZoomIsChanging.Set())
            {
                VerticalLogZoom = CoerceVerticalLogZoom(VerticalLogZoom);
                MinVertZoom = Math.Exp(value);
            }
        }

        public double MinVertLogZoom
        {
            get { return (double) GetValue(MinVertLogZoomProperty); }
            set { SetValue(MinVertLogZoomProperty, value); }
        }

        /// <summary>
        /// About 11.513, so that it matches the linear default maximum of 100000.
        /// </summary>
        private static readonly double DefaultMaxVertLogZoom = Math.Log(DefaultMaxVertZoom);

        public static readonly DependencyProperty MaxVertLogZoomProperty = DependencyProperty.Register("MaxVertLogZoom",
            typeof (double),
            typeof (ZoomPanel),
            new PropertyMetadata(DefaultMaxVertLogZoom, OnMaxVertLogZoomChanged));

        private static void OnMaxVertLogZoomChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ZoomPanel) d).OnMaxVertLogZoomChanged((double) e.NewValue);
        }

        private void OnMaxVertLogZoomChanged(double value)
        {
            if (_maxVertLogZoomIsChanging)
                return;

            using (_maxVertLogZoomIsChanging.Set())
            {
                VerticalLogZoom = CoerceVerticalLogZoom(VerticalLogZoom);
                MaxVertZoom = Math.Exp(value);
            }
        }

        public double MaxVertLogZoom
        {
            get { return (double) GetValue(MaxVertLogZoomProperty); }
            set { SetValue(MaxVertLogZoomProperty, value); }
        }

        public static readonly DependencyProperty MinHorizLogZoomProperty = DependencyProperty.Register("MinHorizLogZoom",
            typeof (double),
            typeof (ZoomPanel),
            new PropertyMetadata(DefaultMinHorizLogZoom, OnMinHorizLogZoomChanged));

        private static void OnMinHorizLogZoomChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ZoomPanel) d).OnMinHorizLogZoomChanged((double) e.NewValue);
        }

        /// <summary>
        /// Horizontal counterpart: re-clamps the log zoom, then mirrors the bound to MinHorizZoom.
        /// </summary>
        private void OnMinHorizLogZoomChanged(double value)
        {
            if (_minHorizLogZoomIsChanging)
                return;

            using (_minHorizLogZoomIsChanging.Set())
            {
                HorizontalLogZoom = CoerceHorizontalLogZoom(HorizontalLogZoom);
                MinHorizZoom = Math.Exp(value);
            }
        }

        public double MinHorizLogZoom
        {
            get { return (double) GetValue(MinHorizLogZoomProperty); }
            set { SetValue(MinHorizLogZoomProperty, value); }
        }

        private static readonly double DefaultMaxHorizLogZoom = Math.Log(DefaultMaxHorizZoom);

        public static readonly DependencyProperty MaxHorizLogZoomProperty = DependencyProperty.Register("MaxHorizLogZoom",
            typeof (double),
            typeof (ZoomPanel),
            new PropertyMetadata(DefaultMaxHorizLogZoom, OnMaxHorizLogZoomChanged));

        private static void OnMaxHorizLogZoomChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ZoomPanel) d).OnMaxHorizLogZoomChanged((double) e.NewValue);
        }

        private void OnMaxHorizLogZoomChanged(double value)
        {
            if (_maxHorizLogZoomIsChanging)
                return;

            using (_maxHorizLogZoomIsChanging.Set())
            {
                HorizontalLogZoom = CoerceHorizontalLogZoom(HorizontalLogZoom);
                MaxHorizZoom = Math.Exp(value);
            }
        }

        public double MaxHorizLogZoom
        {
            get { return (double) GetValue(MaxHorizLogZoomProperty); }
            set { SetValue(MaxHorizLogZoomProperty, value); }
        }

        public static readonly DependencyProperty IsLockedProperty = DependencyProperty.Register("IsLocked",
            typeof (bool),
            typeof (ZoomPanel),
            new PropertyMetadata(false, OnIsLockedChanged));

        private static void OnIsLockedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ZoomPanel) d).OnIsLockedChanged((bool) e.NewValue);
        }

        /// <summary>
        /// Only the switch to locked records the difference; unlocking leaves it as it is until the
        /// lock is turned on again.
        /// </summary>
        private void OnIsLockedChanged(bool value)
        {
            if (value)
            {
                _lockedDelta = HorizontalZoom - VerticalZoom;
            }
        }

        public bool IsLocked
        {
            get { return (bool) GetValue(IsLockedProperty); }
            set { SetValue(IsLockedProperty, value); }
        }
        #endregion

        /// <summary>
        /// The view rectangle is in normalized coordinates, where the unit square is the full
        /// range. The default full square corresponds to zoom 100 on both axes.
        /// </summary>
        public static readonly DependencyProperty ViewPortProperty = DependencyProperty.Register("ViewPort",
            typeof (Rect),
            typeof (ZoomPanel),
            new PropertyMetadata(new Rect(0, 0, 1, 1), OnViewPortChanged));

        /// <summary>
        /// The center around which zoom changes resize the view; only OnViewPortChanged moves it.
        /// </summary>
        private Point _center = new Point(0.5, 0.5);

        private static void OnViewPortChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ZoomPanel) d).OnViewPortChanged((Rect) e.NewValue);
        }

        private void OnViewPortChanged(Rect value)
        {
            // Writes made by the zoom callbacks arrive here too. Skipping them keeps _center and
            // the zooms from being recomputed from a rectangle that is still being built.
            if (_vertZoomIsChanging || _horizZoomIsChanging)
                return;

            if (_viewPortChanging)
                return;

            using (_viewPortChanging.Set())
            using (SuspendLock())
            {
                _center = value.Center();

                // Zoom is 100 divided by the size; (0.25, 0.25, 0.5, 0.5) gives center (0.5, 0.5)
                // and 200 on both axes. Each zoom callback then clamps and rebuilds its side of
                // ViewPort around the new center. Under the default minimum, a rectangle of height
                // 2 gives zoom 50, is clamped to 100, and becomes height 1 on the same center.
                VerticalZoom = 1.0/value.Height*100;
                HorizontalZoom = 1.0/value.Width*100;
            }
        }

        /// <summary>
        /// Returns a disposable that restores the earlier IsLocked value. When that turns the lock
        /// back on, OnIsLockedChanged re-captures the difference from the zooms just set.
        /// </summary>
        private IDisposable SuspendLock()
        {
            var locked = IsLocked;
            IsLocked = false;
            return Disposable.GetDisposable(() => IsLocked = locked);
        }

        public Rect ViewPort
        {
            get { return (Rect) GetValue(ViewPortProperty); }
            set { SetValue(ViewPortProperty, value); }
        }
    }
}

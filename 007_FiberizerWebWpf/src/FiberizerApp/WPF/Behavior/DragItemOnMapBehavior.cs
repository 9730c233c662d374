/*
 * Lets the user drag an element over a C1Maps map. A left press with exactly the AdditionalKey
 * modifiers captures the mouse, each move writes the pointer's geographic position into GeoPoint,
 * and releasing the button ends the drag. ParentMap must be set before a drag starts, since every
 * move converts through it.
 */
using C1.WPF.Maps;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace FiberizerWeb.Map.Behavoir
{

    /// <summary>
    /// XAML-сериализуемый behavior для сдвигания объектов с карты
    /// </summary>
    public class DragItemOnMapBehavior : Behavior<UIElement>
    {
        public static readonly DependencyProperty ParentMapProperty =
            DependencyProperty.Register("ParentMap", typeof(C1Maps), typeof(DragItemOnMapBehavior), new PropertyMetadata(null));

        public static readonly DependencyProperty GeoPointProperty =
            DependencyProperty.Register("GeoPoint", typeof(Point), typeof(DragItemOnMapBehavior), new PropertyMetadata(default(Point)));
        
        /// <summary>
        /// Pointer position inside the element at the moment of the press. Subtracting it keeps the
        /// grabbed spot under the cursor instead of snapping the element's origin to it.
        /// </summary>
        Point _offset;
        /// <summary>
        /// True from a successful capture until the button is released.
        /// </summary>
        bool _work;

        public C1Maps ParentMap
        {
            get { return (C1Maps)GetValue(ParentMapProperty); }
            set { SetValue(ParentMapProperty, value); }
        }

        public Point GeoPoint
        {
            get { return (Point)GetValue(GeoPointProperty); }
            set { SetValue(GeoPointProperty, value); }
        }

        public ModifierKeys AdditionalKey { get; set; }

        #region Constructor
        public DragItemOnMapBehavior()
        {
            AdditionalKey = ModifierKeys.None;
        }

        #endregion

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
            AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
            AssociatedObject.MouseMove += OnMouseMove;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;
            AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
            AssociatedObject.MouseMove -= OnMouseMove;
        }

        void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Modifiers must match exactly, so with the default None a press while Ctrl is held
            // does not start a drag.
            if (Keyboard.Modifiers != AdditionalKey)
                return;
            var obj = (UIElement) sender;
            if (obj.CaptureMouse())
            {
                _work = true;
                _offset = e.GetPosition(obj);
            }
            // Marked handled whenever the modifiers match, even if capture failed, so the press
            // does not go on to other handlers.
            e.Handled = true;
        }

        void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (!_work)
                return;
            Point mousePoint = e.GetPosition(ParentMap);
            // Example: grabbed at (10, 5) in the element with the pointer at (200, 100) on the map
            // gives screen point (190, 95), which is then converted.
            mousePoint.X -= _offset.X;
            mousePoint.Y -= _offset.Y;
            GeoPoint = ParentMap.ScreenToGeographic(mousePoint);
        }

        void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var element = (FrameworkElement)sender;
            element?.ReleaseMouseCapture();
            _work = false;
        }
    }
}

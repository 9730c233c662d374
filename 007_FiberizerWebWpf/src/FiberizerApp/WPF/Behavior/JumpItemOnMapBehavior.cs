/*
 * Moves an item to a clicked map point. When the map gets a left press with exactly the
 * AdditionalKey modifiers, the click position is converted to geographic coordinates and stored in
 * GeoPoint, which bound items can follow.
 */
using C1.WPF.Maps;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace FiberizerWeb.Map.Behavoir
{
    /// <summary>
    /// XAML-сериализуемый behavior для перемещение объекта в точку на карте
    /// </summary>
    public class JumpItemOnMapBehavior : Behavior<C1Maps>
    {
        public static readonly DependencyProperty GeoPointProperty =
            DependencyProperty.Register("GeoPoint", typeof(Point), typeof(JumpItemOnMapBehavior), new PropertyMetadata(default(Point)));

        public Point GeoPoint
        {
            get { return (Point)GetValue(GeoPointProperty); }
            set { SetValue(GeoPointProperty, value); }
        }

        public ModifierKeys AdditionalKey { get; set; }

        public JumpItemOnMapBehavior()
        {
            AdditionalKey = ModifierKeys.None;
        }

        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;
        }

        void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Keyboard.Modifiers != AdditionalKey)
                return;

            // The position and the conversion both use the same map, so the click is measured in
            // that map's own coordinates.
            var position = AssociatedObject.ScreenToGeographic(e.GetPosition(AssociatedObject));
            GeoPoint = position;

            // Stops further routing of this press once the point has been taken.
            e.Handled = true;
        }
    }
}

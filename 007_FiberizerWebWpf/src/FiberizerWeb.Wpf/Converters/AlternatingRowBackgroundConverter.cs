/*
 * Gives each item panel of an ItemsControl a background that alternates by row. Convert is bound
 * with the panel itself as its value, returns NormalBrush at once, and leaves the row check to the
 * panel's Loaded event, when the panel is in the visual tree and its item container can be found.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Brasazo.SharedCommons;

namespace FiberizerWeb.Converters
{
    public class AlternatingRowBackgroundConverter : IValueConverter
    {
        public System.Windows.Media.Brush NormalBrush { get; set; }

        public System.Windows.Media.Brush AlternateBrush { get; set; }

        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            ((Panel)value).Loaded += this.Element_Loaded;

            return this.NormalBrush;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        private void Element_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            var panel = sender as Panel;

            var element = panel.GetVisualParent<ItemsControl>();
            if (element != null)
            {
                var container = element.ItemContainerGenerator.ContainerFromItem(panel.DataContext);

                // IndexFromContainer is zero-based, so rows 1, 3 and 5 get AlternateBrush while
                // rows 0, 2 and 4 keep NormalBrush; a panel whose item has no container also keeps
                // NormalBrush.
                if (container != null && element.ItemContainerGenerator.IndexFromContainer(container) % 2 != 0)
                {
                    panel.Background = AlternateBrush;
                }
            }

            // Unsubscribing limits the handler to the first Loaded after each Convert call.
            panel.Loaded -= this.Element_Loaded;
        }
    }
}

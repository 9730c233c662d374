/*
 * Lays out, in columns, the grid reached by two FindFirstChild<Grid> lookups from the element that
 * sets the Items attached property. Connectors get auto-width columns and other elements get star
 * columns weighted by DistanceKm, then the grid's children are put into columns by position. The
 * grid stays collapsed while this runs.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using FiberizerWeb.DocumentManagement.Documents.VScout;
using FiberizerWeb.ViewModels.VScout;
using Brasazo.SharedCommons;

namespace FiberizerWeb.Views.LinkMap
{
	class ListBoxGridLayoutHelper
	{
		public static readonly DependencyProperty ItemsProperty = DependencyProperty.RegisterAttached("Items", typeof(ObservableCollection<IVScoutElement>), typeof(ListBoxGridLayoutHelper), new PropertyMetadata(null, OnItemsChanged));

		private static void OnItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// A null collection leaves the earlier columns in place.
			if (e.NewValue == null) return;

			var grid = d.FindFirstChild<Grid>().FindFirstChild<Grid>();
			grid.Visibility = Visibility.Collapsed;
			grid.ColumnDefinitions.Clear();
			try
			{
				foreach (var element in (ObservableCollection<IVScoutElement>)e.NewValue)
				{
					// For example, fibers of 3 km and 1 km get 3* and 1*, so the first takes three
					// quarters of the star space.
					var width = element is IVScoutConnector
									? GridLength.Auto
									: new GridLength(((VScoutFiberViewModel)element).DistanceKm, GridUnitType.Star);

					grid.ColumnDefinitions.Add(new ColumnDefinition { Width = width, MinWidth = 2 });
				}

				var index = 0;
				// Children are matched to columns by order only, so their order must follow the
				// items.
				foreach (UIElement element in grid.Children)
				{
					Grid.SetColumn(element, index++);
				}
			}
			finally
			{
				// The grid is shown again even when the rebuild throws.
				grid.Visibility = Visibility.Visible;
			}
		}

		public static void SetItems(DependencyObject element, ObservableCollection<IVScoutElement> value)
			=> element.SetValue(ItemsProperty, value);

		public static ObservableCollection<IVScoutElement> GetItems(DependencyObject element)
			=> (ObservableCollection<IVScoutElement>)element.GetValue(ItemsProperty);
	}
}

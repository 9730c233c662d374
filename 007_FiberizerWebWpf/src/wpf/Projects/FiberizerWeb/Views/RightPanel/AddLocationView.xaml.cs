/*
 * Code-behind that focuses the city field after construction and passes the map's rendered size to
 * an AddLocationViewModel from its data-context and size-change handlers.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using FiberizerWeb.ViewModels.RightPanel;

namespace FiberizerWeb.Views.RightPanel
{
    [SuppressMessage("ReSharper", "RedundantNameQualifier")]
    public partial class AddLocationView
    {
        public AddLocationView()
        {
            InitializeComponent();

            // Deferred through the dispatcher so focus is set once the view has loaded, not during
            // construction.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.ui_city.Focus();
            }));
        }

        private void FrameworkElement_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A newly assigned view model gets the current map size without waiting for a resize.
            this.InjectActualMapSizeIntoViewModel();
        }

        private void FrameworkElement_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.InjectActualMapSizeIntoViewModel();
        }

        private void InjectActualMapSizeIntoViewModel()
        {
            (this.DataContext as AddLocationViewModel)?.SetActualSize(this.ui_map.ActualWidth, this.ui_map.ActualHeight);
        }
    }
}

/*
 * Limits an element's MaxHeight to the height left in an outer grid after the other children at
 * each level take their share. On attach it walks NumberOfGridsUp visual Grid ancestors, reads the
 * MinHeight of the row holding the element, and recomputes whenever the outermost grid changes
 * size. The result is the outermost grid's ActualHeight, minus the other children's heights at
 * every level, minus 16 per level, never below that MinHeight. NumberOfGridsUp must be at least 1,
 * and that many Grid ancestors must exist.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using FiberizerWeb.Utils;

namespace FiberizerWeb.Behaviors
{
    public class TakeAllAvailableHeightIfNecessaryBehavior : Behavior<FrameworkElement>
    {
        private Grid[] _gridsUp;

        private double _minHeight;

        private const int SomeHeuristicPadding = 16;

        public int NumberOfGridsUp { get; set; }

        protected override void OnAttached()
        {
            base.OnAttached();

            // NumberOfGridsUp has to be set before the behavior attaches, because the array size
            // and the index 0 below depend on it.
            _gridsUp = new Grid[NumberOfGridsUp];
            _gridsUp[0] = AssociatedObject.FirstVisualAncestor<Grid>();
            for (int i = 1; i < NumberOfGridsUp; i++)
            {
                _gridsUp[i] = _gridsUp[i - 1].FirstVisualAncestor<Grid>();
            }

            // MinHeight is read once here, so later changes to that row's MinHeight are not seen.
            _minHeight = _gridsUp[0].RowDefinitions[Grid.GetRow(AssociatedObject)].MinHeight;

            // Only the outermost grid is watched, since its ActualHeight drives the whole
            // calculation.
            _gridsUp[NumberOfGridsUp-1].SizeChanged += OnTopGridSizeChanged;
            AssociatedObject.Unloaded += OnUnloaded;
            UpdateMaxHeight();
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            Cleanup();
        }

        void OnUnloaded(object sender, RoutedEventArgs e)
        {
            Cleanup();
        }

        private void Cleanup()
        {
            // Both detaching and Unloaded call Cleanup, and this check makes the second call do
            // nothing.
            if (_gridsUp == null)
            {
                return;
            }

            AssociatedObject.Unloaded -= OnUnloaded;
            _gridsUp[NumberOfGridsUp - 1].SizeChanged -= OnTopGridSizeChanged;
            _gridsUp = null;
        }

        private void OnTopGridSizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateMaxHeight();
        }

        private void UpdateMaxHeight()
        {
            // Example: outer grid 600, other children summing 200, NumberOfGridsUp 2 gives 600 -
            // 200 - 32 = 368. With a row MinHeight of 400 the result is 400.
            AssociatedObject.MaxHeight = Math.Max(_minHeight, CalculateHeightAvailableForMe() - NumberOfGridsUp*SomeHeuristicPadding);
        }

        private double CalculateHeightAvailableForMe()
        {
            FrameworkElement me = AssociatedObject;
            double summedUpHeightOfEl = 0;

            for (int i = 0; i < NumberOfGridsUp; i++)
            {
                // Sums every child's ActualHeight except the current one, whatever its row or
                // column. The current one then becomes this grid, so the next level leaves this
                // grid out.
                double siblings = _gridsUp[i].Children.OfType<FrameworkElement>().Where(child => child != me).Sum(child => child.ActualHeight);
                summedUpHeightOfEl += siblings;
                me = _gridsUp[i];
            }

            return _gridsUp[NumberOfGridsUp-1].ActualHeight - summedUpHeightOfEl;
        }

    }
}

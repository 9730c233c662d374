/*
 * Enlarges an attached Image slightly while the mouse is over it and restores it when the mouse
 * leaves. Both mouse handlers work from the size and margin captured at attach time.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace FiberizerWeb.AbstractUi.Behaviors
{
    public class HighlightImageOverCursorBehavoir : Behavior<Image>
    {
        private double _width;
        private double _height;
        private Thickness _margin;

        protected override void OnAttached()
        {
            base.OnAttached();

            // Captured only once, so repeated enter events cannot keep growing the image, and
            // later changes to these properties are overwritten on the next hover.
            _width = AssociatedObject.Width;
            _height = AssociatedObject.Height;
            _margin = AssociatedObject.Margin;

            AssociatedObject.MouseEnter += AssociatedObjectMouseEnter;
            AssociatedObject.MouseLeave += AssociatedObjectMouseLeave;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            AssociatedObject.MouseEnter -= AssociatedObjectMouseEnter;
            AssociatedObject.MouseLeave -= AssociatedObjectMouseLeave;
        }

        private void AssociatedObjectMouseLeave(object sender, MouseEventArgs e)
        {
            AssociatedObject.Width = _width;
            AssociatedObject.Height = _height;
            AssociatedObject.Margin = _margin;
        }

        private void AssociatedObjectMouseEnter(object sender, MouseEventArgs e)
        {
            // For example, a 32x32 image with margin 4 becomes 34x34 with left and top margin 3.
            AssociatedObject.Width = _width + 2;
            AssociatedObject.Height = _height + 2;
            AssociatedObject.Margin = new Thickness(_margin.Left - 1, _margin.Top - 1, _margin.Right, _margin.Bottom);
        }
    }
}

/*
 * Tracks whether a document view is in full-size mode and derives the left panel's layout from it:
 * in full size the panel is collapsed with zero maximum width, otherwise visible with no width
 * limit. IsEnabled starts true and is independent of the size state.
 */
namespace FiberizerWeb.DocumentManagement.Documents
{
    using System.Linq.Expressions;
    using System.Reactive.Linq;
    using System.Windows;

    using Caliburn.Micro;

    using FiberizerWeb.AbstractUi.Document;

    using Brasazo.SharedCommons.Mvvm.PropertyObserver;

    public class FullSizeViewModel : PropertyChangedBase, IFullSizeManager
    {
        public FullSizeViewModel()
        {
            IsEnabled = true;
        }

        #region Fields

        private bool _isFullSized;
        private bool _isEnabled;

        #endregion

        public bool IsFullSized
        {
            get { return _isFullSized; }
            set
            {
                if (value == _isFullSized)
                {
                    return;
                }
                _isFullSized = value;
                // The two panel properties are computed from IsFullSized, so their changes are
                // raised here; without this, bound layouts would keep showing the old panel state.
                NotifyOfPropertyChange(() => IsFullSized);
                NotifyOfPropertyChange(() => LeftPanelVisibility);
                NotifyOfPropertyChange(() => LeftPanelMaxWidth);
            }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                if (value == _isEnabled)
                {
                    return;
                }
                _isEnabled = value;
                NotifyOfPropertyChange(() => IsEnabled);
            }
        }

        public Visibility LeftPanelVisibility
        {
            get { return IsFullSized ? Visibility.Collapsed : Visibility.Visible; }
        }

        public double LeftPanelMaxWidth
        {
            get { return IsFullSized ? 0d : double.PositiveInfinity; }
        }
    }
}

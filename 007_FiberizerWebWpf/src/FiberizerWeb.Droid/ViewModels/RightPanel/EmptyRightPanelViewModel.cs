/*
 * Placeholder right-panel view model that only exposes the busy indicator resolved from Caliburn's
 * IoC container.
 */
using Caliburn.Micro;
using FiberizerWeb.Abstract;

namespace FiberizerWeb.ViewModels.RightPanel
{
    public class EmptyRightPanelViewModel : PropertyChangedBase
    {
        /// <summary>
        /// This shared instance is built when the type is first initialized, which calls IoC.Get,
        /// so the container must already be configured.
        /// </summary>
        public static EmptyRightPanelViewModel Instance =
            new EmptyRightPanelViewModel();

        private IBusyIndicator _busyIndicator;

        public EmptyRightPanelViewModel()
        {
            BusyIndicator = IoC.Get<IBusyIndicator>();
        }

        public IBusyIndicator BusyIndicator
        {
            get { return _busyIndicator; }
            set
            {
                if (_busyIndicator == value) return;
                _busyIndicator = value;
                NotifyOfPropertyChange(() => BusyIndicator);
            }
        }
    }
}

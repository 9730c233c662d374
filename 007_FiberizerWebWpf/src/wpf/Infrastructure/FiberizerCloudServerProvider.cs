using Caliburn.Micro;
using FiberizerShared;

namespace FiberizerWeb.Infrastructure
{
    // The cloud server the program works with: the one of the settings (CurrentFceServer).
    public class FiberizerCloudServerProvider : PropertyChangedBase
    {
        private ConnectionInfo _activeConnection;

        public FiberizerCloudServerProvider(LorvarelSettings settings)
        {
            if (!string.IsNullOrEmpty(settings.CurrentFceServer))
                ActiveConnection = new ConnectionInfo { ServerUrl = settings.CurrentFceServer.TrimEnd('/') };
        }

        public ConnectionInfo ActiveConnection
        {
            get { return _activeConnection; }
            set
            {
                _activeConnection = value;
                NotifyOfPropertyChange(() => ActiveConnection);
                NotifyOfPropertyChange(() => SharesBaseAddress);
            }
        }

        // The site's address: shares (/s/{id}) and its SignalR hubs.
        public string SharesBaseAddress => ActiveConnection?.ServerUrl;
    }
}

// Stands in for the cloud server's SignalR 2 endpoints (long polling): /signalr (data hubs), /signalr/hubs/signalr
// (RTU and TL1 device hubs) (issues 19, 20).
using System.Net;

namespace FiberizerCloud
{
    public static class SignalRServer
    {
        public static bool TryHandle(HttpListenerContext context)
        {
            return false;
        }
    }
}

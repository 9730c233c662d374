// Stands in for the cloud server's REST API under /v1/ (issue 19).
using System.Net;

namespace FiberizerCloud
{
    public static class RestApi
    {
        public static bool TryHandle(HttpListenerContext context)
        {
            return false;
        }
    }
}

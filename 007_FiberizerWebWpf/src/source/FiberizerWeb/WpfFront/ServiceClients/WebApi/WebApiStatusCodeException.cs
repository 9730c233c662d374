/*
 * Carries an HTTP status code together with a message, and formats both into the exception text.
 */
using System;
using System.Net;

namespace FiberizerWeb.ServiceClients.WebApi
{
    public class WebApiStatusCodeException : Exception
    {
        public WebApiStatusCodeException(HttpStatusCode statusCode, string message)
            : base(string.Format("{0} {1}\n{2}", (int)statusCode, statusCode, message))
        {
            StatusCode = statusCode;
        }

        public HttpStatusCode StatusCode { get; set; }
    }
}

/*
 * Fluent helpers that set request headers on a WebClient: each writes one header through the
 * Headers indexer and returns the same client, so calls can be chained before a request is sent.
 * Writing a header replaces any earlier value under that name, so the last call for a given header
 * wins.
 */
using System.Net;
using Fiberizer.Common;

namespace FiberizerWeb.ServiceClients.WebApi
{
    public static class WebApiServiceExt
    {
        public static WebClient JsonContentType(this WebClient client)
        {
            client.Headers["Content-Type"] = "application/json";
            return client;
        }

        public static WebClient OctetStreamContentType(this WebClient client)
        {
            client.Headers["Content-Type"] = "application/octet-stream";
            return client;
        }

        public static WebClient ContentDisposition(this WebClient client, string filename)
        {
            // The format string puts the filename slot between double quotes.
            client.Headers["Content-Disposition"] = "attachment; filename = \"{0}\"".FormatWith(filename);
            return client;
        }

        public static WebClient GzipContentEncoding(this WebClient client)
        {
            // Only labels the body; nothing here compresses it, so the caller must send
            // gzip-compressed bytes.
            client.Headers["Content-Encoding"] = "gzip";
            return client;
        }

        public static WebClient AcceptGzipEncoding(this WebClient client)
        {
            client.Headers["Accept-Encoding"] = "gzip";
            return client;
        }

        public static WebClient OverridePostToDelete(this WebClient client)
        {
            // All three override helpers write the same header, so only the last one called takes
            // effect.
            client.Headers["X-HTTP-Method-Override"] = "DELETE";
            return client;
        }

        public static WebClient OverridePostToPatch(this WebClient client)
        {
            client.Headers["X-HTTP-Method-Override"] = "PATCH";
            return client;
        }

        public static WebClient OverridePostToPut(this WebClient client)
        {
            client.Headers["X-HTTP-Method-Override"] = "PUT";
            return client;
        }
    }
}

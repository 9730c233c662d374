/*
 * Extension methods that return the scheme-and-authority prefix of an absolute URI, with or
 * without the port text, the second building on the first.
 */
using System;

namespace FiberizerApi.Shared
{
    public static class UriExt
    {
        public static string GetDomainName(this Uri uri)
        {
            if (!uri.IsAbsoluteUri)
            {
                throw new InvalidOperationException("can't get domain name from relative uri");
            }

            var leftPart = uri.GetLeftPart(UriPartial.Path);
            var pathIndex = leftPart.LastIndexOf(uri.AbsolutePath, StringComparison.Ordinal);

            if (pathIndex == -1)
            {
                throw new InvalidOperationException();
            }

            return leftPart.Substring(0, pathIndex);
        }

        public static string GetDomainNameExcludePort(this Uri uri)
        {
            var domain = GetDomainName(uri);

            // With a default port the prefix usually holds no ":port", so the domain comes back
            // unchanged.
            var portIndex = domain.LastIndexOf($":{uri.Port}", StringComparison.Ordinal);
            if (portIndex != -1)
            {
                return domain.Substring(0, portIndex);
            }

            return domain;
        }
    }
}

/*
 * Pairs a deferred error check with a deferred message text.
 */
using System;

namespace FiberizerWeb.Infrastructure
{
    public class ErrorDescription
    {
        public Func<bool> ErrorPredicate { get; set; }
        public Func<string> GetMessage { get; set; }
    }
}

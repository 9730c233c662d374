/*
 * Exception raised when the fast-mode hub loop fails without a server-sent message.
 */
using System;

namespace FiberizerWeb.Tasks {
    public class Tl1ServiceHubException : Exception {
        public Tl1ServiceHubException(string message)
            : base(message) {
        }
    }
}

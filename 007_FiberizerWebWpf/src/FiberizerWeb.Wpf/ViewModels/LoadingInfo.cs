/*
 * Holds the state of one loading request: its cancellation source, its start time, and two flags
 * that LoadingManager fills in.
 */
using System;
using System.Threading;

namespace FiberizerWeb.ViewModels
{
    public class LoadingInfo
    {
        public CancellationTokenSource Cts { get; set; }

        public DateTime? DateTime { get; set; }

        public bool ShouldDelay { get; set; }

        public bool PreviousTaskWasCancelled { get; set; }
    }
}

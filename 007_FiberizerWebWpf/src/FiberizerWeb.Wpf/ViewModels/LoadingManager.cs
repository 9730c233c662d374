/*
 * Issues a new LoadingInfo for each request made under a LoadingManagerState key and cancels the
 * request previously issued under that key. It also marks a request to be delayed when it comes
 * less than one second after the previous request for the same key. The manager keeps only the
 * latest LoadingInfo per key, so each call replaces the entry that the next call will compare
 * against.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using FiberizerWeb.AbstractUi.Utils;

namespace FiberizerWeb.ViewModels
{
    public class LoadingManager
    {
        private readonly Dictionary<LoadingManagerState, LoadingInfo> _loadingMap =
            new Dictionary<LoadingManagerState, LoadingInfo>();

        public LoadingInfo GetLoadingInfo(LoadingManagerState state)
        {
            // The first request for a key stores an empty LoadingInfo whose Cts and DateTime are
            // null, so PreviousTaskWasCancelled and ShouldDelay both stay false.
            if (!_loadingMap.ContainsKey(state))
            {
                _loadingMap.Add(state, new LoadingInfo());
            }

            var prevLoadingInfo = _loadingMap[state];

            var curLoadingInfo = new LoadingInfo
            {
                Cts = new CancellationTokenSource(),
                DateTime = DateTime.UtcNow
            };

            // Every stored entry after the first has a Cts. This means any repeat request sets
            // PreviousTaskWasCancelled, even when that source was already cancelled.
            if (prevLoadingInfo.Cts != null)
            {
                if (!prevLoadingInfo.Cts.IsCancellationRequested)
                {
                    prevLoadingInfo.Cts.Cancel();
                }

                curLoadingInfo.PreviousTaskWasCancelled = true;
            }

            curLoadingInfo.ShouldDelay = ShouldDelay(curLoadingInfo.DateTime.Value, prevLoadingInfo.DateTime);

            _loadingMap[state] = curLoadingInfo;

            return curLoadingInfo;
        }


        /// <summary>
        /// Example: a previous request 0.7 s earlier gives a delta under one second and returns
        /// true. A gap of 1.0 s or more returns false, as does a missing previous time.
        /// </summary>
        private bool ShouldDelay(DateTime currentDateTime, DateTime? dateTime)
        {
            if (!dateTime.HasValue)
            {
                return false;
            }

            var delta = currentDateTime - dateTime.Value;
            return delta < TimeSpan.FromSeconds(1);
        }
    }
}

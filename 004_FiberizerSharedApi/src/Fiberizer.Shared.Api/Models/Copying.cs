/*
 * Tracks copy progress and pushes updates to an optional callback. Reset sets the total and zeroes
 * the copied count, so it should come before NotifyCopy. Otherwise totals are reported as 0.
 * Without a callback, counts still change but nothing is reported.
 */
using System;

namespace FiberizerApi.Shared.Models
{
    public class CopyingProgress
    {
        private readonly Action<CopyingProgressArgs> _reportProgress;
        private int _allFilesCount;
        private int _copiedFilesCount;

        public CopyingProgress(Action<CopyingProgressArgs> reportProgress = null)
        {
            _reportProgress = reportProgress;
        }

        public void NotifyState(CopyingState state)
        {
            // State-only reports leave both counts at their default of 0.
            _reportProgress?.Invoke(new CopyingProgressArgs
            {
                State = state
            });
        }

        public void NotifyCopy(int count = 1)
        {
            // After Reset(10), NotifyCopy() then NotifyCopy(3) report 1 of 10 and then 4 of 10.
            _copiedFilesCount += count;
            _reportProgress?.Invoke(new CopyingProgressArgs
            {
                AllFilesCount = _allFilesCount,
                CopiedFilesCount = _copiedFilesCount,
                State = CopyingState.Copying
            });
        }

        /// <summary>
        /// Reset sends no notification.
        /// </summary>
        public void Reset(int allFilesCount)
        {
            _allFilesCount = allFilesCount;
            _copiedFilesCount = 0;
        }
    }

    public class CopyingProgressArgs
    {
        public CopyingProgressArgs()
        {
        }

        public int AllFilesCount { get; set; }

        public int CopiedFilesCount { get; set; }

        public CopyingState State { get; set; }
    }

    
}

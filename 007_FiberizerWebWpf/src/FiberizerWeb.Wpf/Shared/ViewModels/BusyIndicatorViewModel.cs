/*
 * Drives a busy overlay and separate loading flags for bound views. Overlay callers pair each
 * SetState(BusyIndicatorState) with Stop(BusyIndicatorState). A counter under a lock keeps the
 * overlay up until the last caller stops, and BusyTask lets code wait for that moment. A second,
 * per-state counter works the same way for LoadingManagerState and backs the IsLoadingFiles and
 * IsLoadingFileBody flags. Progress and upload methods only rewrite the message text.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Caliburn.Micro;
using Fiberizer.Common;
using FiberizerApi.Shared.Models;
using FiberizerWeb.Abstract;
using FiberizerWeb.Shared.Infrastructure;
using Languages;

namespace FiberizerWeb.ViewModels
{
    public class BusyIndicatorViewModel : PropertyChangedBase, IBusyIndicator
    {
        /// <summary>
        /// Counts active loads for each LoadingManagerState. A state counts as active while its
        /// count is not zero.
        /// </summary>
        private readonly Dictionary<LoadingManagerState, int> _partialLocking = new Dictionary<LoadingManagerState, int>();
        public bool IsLoadingFiles { get { return IsPartialLockingActive(LoadingManagerState.LoadingFiles); } }
        public bool IsLoadingFileBody { get { return IsPartialLockingActive(LoadingManagerState.LoadingFileBody); } }

        private string _busyMessage;

        public string BusyMessage
        {
            get { return _busyMessage; }
            set
            {
                // The setter always appends "...", so it compares against the suffixed form.
                // Setting "Copying" twice notifies only once.
                if (_busyMessage == value + "...")
                    return;
                _busyMessage = value + "...";
                NotifyOfPropertyChange(() => BusyMessage);
            }
        }

        private bool _isBusy;

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (_isBusy == value)
                    return;
                _isBusy = value;
                NotifyOfPropertyChange(() => IsBusy);
            }
        }

        private readonly object _sync = new object();
        /// <summary>
        /// Exists only while at least one overlay request is open. Every caller that reads BusyTask
        /// during that time gets the same task.
        /// </summary>
        private TaskCompletionSource<bool> _busyTcs;
        private int _numberOfWaitingTasks;

        public Task BusyTask
        {
            get
            {
                lock (_sync)
                    return _busyTcs?.Task;
            }
        }

        public void SetState(BusyIndicatorState state)
        {
            if (state == BusyIndicatorState.None)
                return;

            lock (_sync)
            {
                if (_busyTcs == null)
                    _busyTcs = new TaskCompletionSource<bool>();
                // Each non-None request adds one. Two requests need two Stop calls before the
                // overlay clears.
                ++_numberOfWaitingTasks;
            }

            BusyMessage = state.GetDisplayNameValue().Translate();
            IsBusy = true;
        }

        public void SetState(LoadingManagerState state)
        {
            if (!_partialLocking.ContainsKey(state))
                _partialLocking.Add(state,0);

            _partialLocking[state] += 1;

            // Only LoadingFiles and LoadingFileBody raise a property change. Other states are
            // counted without notifying.
            NotifyPartialLockingState(state);
        }

        private void UnSetPartialLockingState(LoadingManagerState state)
        {
            // Expects an earlier SetState for this state. The indexer throws KeyNotFoundException
            // for a state that was never added.
            _partialLocking[state] -= 1;
            NotifyPartialLockingState(state);
        }

        private void NotifyPartialLockingState(LoadingManagerState state)
        {
            switch (state)
            {
                case LoadingManagerState.LoadingFiles:
                    NotifyOfPropertyChange(() => IsLoadingFiles);
                    break;
                case LoadingManagerState.LoadingFileBody:
                    NotifyOfPropertyChange(() => IsLoadingFileBody);
                    break;
            }
        }

        private bool IsPartialLockingActive(LoadingManagerState state)
        {
            return _partialLocking.ContainsKey(state) && _partialLocking[state] != 0;
        }

        /// <summary>
        /// Neither counter changes here, so this message is not tied to a Stop. The ellipsis goes
        /// after the upload label and before the info, for example "label... 3 of 10".
        /// </summary>
        public void SetUploadingState(string info = null)
        {
            var busyState = Strings.IDS_Upload_files + "...";
            var customBusyMessageTail = string.IsNullOrEmpty(info) ? busyState : busyState + " " + info;
            SetCustomBusyMessage(customBusyMessageTail);
            IsBusy = true;
        }

        /// <summary>
        /// Writes the field directly so that the setter's "..." suffix is not added.
        /// </summary>
        private void SetCustomBusyMessage(string message)
        {
            _busyMessage = message;
            NotifyOfPropertyChange(() => BusyMessage);
        }

        public void Stop(BusyIndicatorState state)
        {
            int numberOfWaitingTasks;
            var busyTcs = _busyTcs;
            lock (_sync)
            {
                // The count is clamped at zero, so an extra Stop cannot make it negative.
                _numberOfWaitingTasks = Math.Max(--_numberOfWaitingTasks, 0);
                numberOfWaitingTasks = _numberOfWaitingTasks;
                if (numberOfWaitingTasks == 0)
                    _busyTcs = null;
            }
            // The task source taken before the lock is completed outside it. Callers awaiting
            // BusyTask then resume only after IsBusy is already false.
            if (numberOfWaitingTasks == 0)
            {
                BusyMessage = string.Empty;
                IsBusy = false;
                busyTcs?.TrySetResult(true);
            }
        }

        public void Stop(LoadingManagerState state)
        {
            UnSetPartialLockingState(state);
        }

        public void ReportCopyingProgress(CopyingProgressArgs e)
        {
            switch (e.State)
            {
                case CopyingState.Preparing:
                    BusyMessage = BusyIndicatorState.Preparing.GetDisplayNameValue().Translate();
                    break;
                case CopyingState.Copying:
                    var copyingString = BusyIndicatorState.Copying.GetDisplayNameValue().Translate();
                    // With 4 of 12 files copied, this yields the translated copying label followed
                    // by " 4/12 files".
                    BusyMessage = $"{copyingString} {e.CopiedFilesCount}/{e.AllFilesCount} files";
                    break;
                case CopyingState.Completing:
                    BusyMessage = BusyIndicatorState.Completing.GetDisplayNameValue().Translate();
                    break;
            }
        }
    }
}

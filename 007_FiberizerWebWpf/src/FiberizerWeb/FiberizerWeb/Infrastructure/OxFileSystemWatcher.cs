/*
 * Keeps the database's record of files and collections in step with the data directory on disk,
 * and mirrors collection changes into the UI tree. SynchFirstTimeAndSubscribe runs one sync, then
 * subscribes to the bus's forced-sync stream so that each event calls FullSync. Both paths compare
 * disk and database with a checker and pass the differences to an OxFileSynch run inside
 * Synchronize, which publishes its progress through BusyTask. FullSync also posts collection
 * deletions and additions to the UI dispatcher. _localSynchLock guards the busy task source and
 * also gates FullSync, so requests that overlap a run collapse into one follow-up run.
 */
using System;
using System.Configuration;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Fiberizer.Common;
using Fiberizer.Dal.Context;
using FiberizerWeb.Shared.Abstract;
using FiberizerApi.Shared.Models;
using FiberizerWeb.Utils;
using FiberizerWeb.ViewModels;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Joins;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using FiberizerWeb.Abstract;

namespace FiberizerWeb.Infrastructure
{
    public class OxFileSystemWatcher : IOxFileSystemWatcher, IDisposable
    {
        /// <summary>
        /// Returns the task of the sync in progress, or null once a sync has finished and none has
        /// started since. Before the first sync, it returns the task created at field
        /// initialisation, which completes when that sync ends.
        /// </summary>
        public Task BusyTask
        {
            get
            {
                lock (_localSynchLock)
                {
                    return _busyTcs?.Task;
                }
            }
        }

        #region Fields

        private readonly string _dataDirectory;
        private readonly SynchronizationBus _synchronizationBus;
        private readonly FilesPanelViewModel _filesPanelViewModel;
        private readonly IExceptionHandler _exceptionHandler;
        private readonly IApplicationLogger _applicationLogger;

        private readonly Lock _localSynchLock = new Lock();

        private CancellationTokenSource _cancellationTokenSource;
        private IDisposable _fullSynchSubscription;
        private readonly Subject<string> _fullSynchSubject = new Subject<string>();
        /// <summary>
        /// Set to 1 when a FullSync request arrives while another run holds the lock. It is swapped
        /// with Interlocked so that the check and the reset happen in one step.
        /// </summary>
        private int _fullSynchPending;
        private TaskCompletionSource<bool> _busyTcs = new TaskCompletionSource<bool>();
        /// <summary>
        /// Path separators counted to get a collection's depth, for example "A\B\C" has depth 2.
        /// </summary>
        private static readonly char[] SkipSymbols = {'\\', '/'};

        #endregion

        #region Lication

        public OxFileSystemWatcher(SynchronizationBus synchronizationBus, FilesPanelViewModel filesPanelViewModel, IExceptionHandler exceptionHandler, IApplicationLogger applicationLogger)
        {
            _synchronizationBus = synchronizationBus;
            _filesPanelViewModel = filesPanelViewModel;
            _exceptionHandler = exceptionHandler;
            _applicationLogger = applicationLogger;
            _dataDirectory = ConfigurationManager.AppSettings["DataDirectory"];
        }

        #endregion
        
        #region Public

        public async Task SynchFirstTimeAndSubscribe()
        {
            // Must be created before any Synchronize call, because Synchronize reads
            // IsCancellationRequested on it without a null check.
            _cancellationTokenSource = new CancellationTokenSource();
            await SynchronizeVeryFirstTime();
            _fullSynchSubscription = _synchronizationBus
                .ForcedFullSynchSubject
                .AsObservable()
                .SubscribeOnDispatcher()
                .Subscribe(async _ => await FullSync());
        }

        #endregion

        #region Private

        private async Task SynchronizeVeryFirstTime()
        {
            await _exceptionHandler.RunSafely(BusyIndicatorState.Synchronizing, async () =>
            {
                _applicationLogger.Information("File synchronization started");
                var checker = new OxFileSyncronizationChecker(_dataDirectory);
                await Synchronize(
                    async () =>
                    {
                        await Task.Run(() => checker.SynchAll());
                        return !checker.IsSynchronized;
                    },
                    async () =>
                    {
                        // The total count (file diffs plus tag diffs) is the amount that progress
                        // is reported against. The four steps are given in this order:
                        // database-only files and collections are removed, then disk-only
                        // collections and files are added.
                        var synch = IoC.Get<OxFileSynch>().Setup(_dataDirectory, checker.FilesDiff.Total + checker.TagsDiff.Total, ReportProgress, _cancellationTokenSource, checker.TagsDiff.Both.ToArray());
                        await synch.RunAsync(
                            s => s.RemoveFilesFromDatabaseAsync(checker.FilesDiff.OnlyDatabase),
                            s => s.RemoveEmptyCollectionsAsync(checker.TagsDiff.OnlyDatabase),
                            s => s.AddEmptyCollectionsAsync(checker.TagsDiff.OnlyFilesystem),
                            s => s.AddFilesToDatabaseAsync(checker.FilesDiff.OnlyFilesystem));
                    });
                _applicationLogger.Information("File synchronization finished");
            }, false);
        }

        private async Task FullSync()
        {
            var ran = false;
            // Only one of the two delegates is expected to run: the first one does the sync and
            // sets ran, and the fallback only records that a request is pending.
            await _localSynchLock.BlockOrFail(
                async () =>
                {
                    ran = true;
                    await _exceptionHandler.RunSafely(BusyIndicatorState.Synchronizing, async () =>
                    {
                        _applicationLogger.Information("File synchronization started");
                        var checker = new OxFileSyncronizationChecker(_dataDirectory);
                        await Synchronize(
                            async () =>
                            {
                                await Task.Run(() => checker.SynchAll());
                                return !checker.IsSynchronized;
                            },
                            async () =>
                            {
                                var synch = IoC.Get<OxFileSynch>().Setup(_dataDirectory, checker.FilesDiff.Total + checker.TagsDiff.Total, ReportProgress, _cancellationTokenSource, checker.TagsDiff.Both.ToArray());
                                await synch.RunAsync(
                                    s => s.RemoveFilesFromDatabaseAsync(checker.FilesDiff.OnlyDatabase),
                                    s => s.RemoveEmptyCollectionsAsync(checker.TagsDiff.OnlyDatabase),
                                    s => s.AddEmptyCollectionsAsync(checker.TagsDiff.OnlyFilesystem),
                                    s => s.AddFilesToDatabaseAsync(checker.FilesDiff.OnlyFilesystem));
                            });

                        var collectionDiff = checker.TagsDiff;
                        var fileDiff = checker.FilesDiff;

                        //Remove Tag
                        if (collectionDiff.OnlyDatabase.Any())
                        {
                            var uiTree = GetUiTree();
                            // Deepest paths first, so that children are deleted before their
                            // parents; "A\B" (1 separator) comes before "A" (0).
                            var removedItems = collectionDiff.OnlyDatabase.OrderByDescending(x => x.Path.Count(ch => SkipSymbols.Contains(ch))).ToList();

                            App.Current.DispatcherBeginInvoke(() =>
                            {
                                var colOperations = IoC.Get<ViewModels.UIOps.CollectionOperations>();
                                foreach (var removedItem in removedItems)
                                {
                                    var removedItemPath = removedItem.Path;
                                    // Lookup is case-insensitive (see GetUiTree). A path that is
                                    // missing from the UI tree is skipped, and a removed entry is
                                    // dropped from the dictionary so the same path cannot be
                                    // deleted twice.
                                    if (uiTree.TryGetValue(removedItemPath, out var removedTag))
                                    {
                                        colOperations.OnDeleteCollection(removedTag.Id);
                                        uiTree.Remove(removedItemPath);
                                    }
                                }
                            });
                        }

                        //Add Tag
                        if (collectionDiff.OnlyFilesystem.Any())
                        {
                            // Shallowest paths first, so that each parent collection exists in the
                            // UI before a child that names it through ParentId is added.
                            var creatingItems = checker.GetDatabaseItemIds(collectionDiff.OnlyFilesystem).OrderBy(x => x.Path.Count(ch => SkipSymbols.Contains(ch))).ToList();

                            App.Current.DispatcherBeginInvoke(() =>
                            {
                                var colOperations = IoC.Get<ViewModels.UIOps.CollectionOperations>();
                                foreach (var creatingItem in creatingItems)
                                {
                                    colOperations.OnAddCollection(new ApiCollection()
                                    {
                                        Id = creatingItem.Id,
                                        ParentId = creatingItem.ParentId,
                                        Name = Path.GetFileName(creatingItem.Path)
                                    }, false);
                                }
                            });
                        }

                        _applicationLogger.Information("File synchronization finished");
                    }, false);
                }, () =>
                {
                    // Any number of requests made during a run set the same flag, so they result
                    // in at most one extra run.
                    Interlocked.Exchange(ref _fullSynchPending, 1);
                });
            // Only the caller whose run completed checks the flag. Swapping in 0 clears it, so a
            // request that arrives while the rerun is going sets it again and causes one more
            // rerun.
            if (ran && Interlocked.Exchange(ref _fullSynchPending, 0) == 1)
                await FullSync();
        }

        /// <summary>
        /// Pairs a tree node with its full path, which is built up during the level-by-level walk
        /// in GetUiTree.
        /// </summary>
        private class TagViewModelAndPath
        {
            public TagViewModel TagViewModel { get; set; }
            public string Path { get; set; }
        }

        /// <summary>
        /// Walks the collections tree breadth-first from the top-level tags of MyTags and maps each
        /// node's combined path to its view model. For example, "Music" with a child "Rock" gives
        /// the keys "Music" and "Music\Rock".
        /// </summary>
        private Dictionary<string, TagViewModel> GetUiTree()
        {
            var items = _filesPanelViewModel.CollectionsPanel.MyTags.Childs
                .Select(x => new TagViewModelAndPath { Path = x.Name, TagViewModel = x })
                .ToList();
            // Keys match case-insensitively. Add throws if two nodes produce the same path under
            // that comparison.
            var result = new Dictionary<string, TagViewModel>(StringComparer.InvariantCultureIgnoreCase);
            while (items.Any())
            {
                foreach (var item in items)
                    result.Add(item.Path, item.TagViewModel);
                // Builds the next level from the children of the current level. The loop stops
                // when a level has no children.
                items = items.SelectMany(item => item.TagViewModel.Childs.Select(child => new TagViewModelAndPath { Path = System.IO.Path.Combine(item.Path, child.Name), TagViewModel = child }))
                    .ToList();
            }
            return result;
        }


        private async Task Synchronize(Func<Task<bool>> checkHaveWork, Func<Task> doWork)
        {
            TaskCompletionSource<bool> busyTcsCopy;
            // Reuses the current busy source if one exists, and keeps a local copy so that the
            // finally block completes the same source even after the field is reset.
            lock (_localSynchLock)
            {
                if (_busyTcs == null)
                    _busyTcs = new TaskCompletionSource<bool>();
                busyTcsCopy = _busyTcs;
            }

            _synchronizationBus.Log("Synchronization in progress...");
            // Forces the rest of the method to run as a later continuation, so the caller gets
            // control back after the log line.
            await Task.Yield();
            var sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            try
            {
                // Returning here still runs the finally block, so BusyTask completes even when
                // there is nothing to do or cancellation was requested.
                if (!await checkHaveWork())
                {
                    return;
                }
                if (_cancellationTokenSource.IsCancellationRequested)
                {
                    return;
                }
                await doWork();
            }
            catch (Exception e)
            {
                // The exception is logged and then rethrown, so the caller's error handling still
                // sees it.
                _applicationLogger.Error(e, "Synchronization failed with exception");
                throw;
            }
            finally
            {
                _synchronizationBus.Log(FormatIfValidTimeSpan("Synchronization took {0}", sw.Elapsed));
                await Task.Yield();
                // The task is completed with true whatever the outcome, including a failure, so
                // waiters on BusyTask only learn that the run ended.
                busyTcsCopy.SetResult(true);
                lock (_localSynchLock)
                    _busyTcs = null;
            }
        }

        /// <summary>
        /// Uses only the Hours, Minutes and Seconds components and leaves out any that are zero.
        /// 65.4 s gives "1 min 5 sec", and 0.4 s gives "0 sec".
        /// </summary>
        private static string FormatIfValidTimeSpan(string format, TimeSpan timeSpan)
        {
            var unitsWithNumber = new[]
                {
                    timeSpan.Hours,
                    timeSpan.Minutes,
                    timeSpan.Seconds
                }
                .Zip(new[] {"h", "min", "sec"}, (number, unit) => new { number, unit })
                .Where(x => x.number > 0);

            var str = string.Join(" ", unitsWithNumber.Select(x => $"{x.number} {x.unit}"));
            return string.Format(format, string.IsNullOrEmpty(str) ? "0 sec" : str);
        }

        /// <summary>
        /// Sends the percentage to the bus's temporary log line and to the application log.
        /// </summary>
        private void ReportProgress(int progress, TimeSpan timeSpan)
        {
            var logMessage = $"{progress}% done";
            _synchronizationBus.LogTemp(logMessage);
            _applicationLogger.Information(logMessage);
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            _synchronizationBus.ClearLog();
            // Cancelling stops a Synchronize that has not yet reached doWork, and it is also
            // passed to any OxFileSynch that is already running. The subscription is disposed
            // afterwards, so no new FullSync is started from the bus.
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource?.Dispose();
            _fullSynchSubscription?.Dispose();
            _fullSynchSubject?.Dispose();
        }
        #endregion
    }
}

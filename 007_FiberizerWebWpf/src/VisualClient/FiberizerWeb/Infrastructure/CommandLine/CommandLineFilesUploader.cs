/*
 * Takes file paths handed over from the command line and brings them into the application. When
 * the current data store is local, it waits for startup, file sync and UI busy work to finish,
 * then uploads the files on the UI dispatcher one batch at a time. For any other store it copies
 * the files into the "Recently opened" folder under DataDirectory and gives them new names where
 * they clash. Errors are logged and not passed on to the caller.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using Fiberizer.Common;
using FiberizerWeb.Abstract;
using FiberizerWeb.Shared.Abstract;
using InventoryProj.Common.PCL.Utils;
using Exception = System.Exception;

namespace FiberizerWeb.Infrastructure.CommandLine
{
    public class CommandLineFilesUploader
    {
        public const string RecentlyOpened = "Recently opened";
        private readonly IApplicationLogger _logger;
        private readonly IOxFileSystemWatcher _oxFileSystemWatcher;
        private readonly IBusyIndicator _busyIndicator;
        /// <summary>
        /// A count of one lets only one upload batch run at a time.
        /// </summary>
        private readonly SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1,1);

        public CommandLineFilesUploader(IApplicationLogger logger,
            IOxFileSystemWatcher oxFileSystemWatcher,
            IBusyIndicator busyIndicator)
        {
            _logger = logger;
            _oxFileSystemWatcher = oxFileSystemWatcher;
            _busyIndicator = busyIndicator;
        }

        public void UploadNewFiles(System.Collections.Generic.List<string> filePaths)
        {
            // Stores other than LocalDataStore are served by a plain copy to disk, done at once on
            // the caller's thread.
            if (!(IoC.Get<DataStore>().Current is LocalDataStore))
            {
                CopyFilesToFileSystem(filePaths);
                return;
            }

            // Runs in the background so the caller, such as the pipe listener, returns at once.
            Task.Run(async () =>
            {
                try
                {
                    // If waiting on any preparation fails, the files are dropped and only the
                    // error is logged.
                    if (!await PreparationsFinished().ConfigureAwait(false))
                        return;

                    // Taken here and released in the finally inside the dispatcher callback, so
                    // the next batch waits until this upload has finished or failed.
                    await _semaphoreSlim.WaitAsync().ConfigureAwait(false);
                    await Application.Current.Dispatcher.InvokeAsync(async () =>
                    {
                        try
                        {
                            await IoC.Get<SmallFileListUploader>().Upload(filePaths);
                        }
                        catch (Exception e)
                        {
                            _logger.Error(e, "Failed file upload");
                        }
                        finally
                        {
                            _semaphoreSlim.Release();
                        }
                    });
                }
                catch (Exception e)
                {
                    _logger.Error(e, "Unexpected fail during file upload");
                }
            });
        }

        /// <summary>
        /// Waits in turn for startup, then any file-sync work, then any UI busy work, returning
        /// false if any of them throws.
        /// </summary>
        private async Task<bool> PreparationsFinished()
        {
            try
            {
                _logger.Information("awaiting Startup task...");
                Task task = StartPreparations.Task;
                if (!task.IsCompleted)
                    await task.ConfigureAwait(false);

                _logger.Information("awaiting File sync task...");
                task = _oxFileSystemWatcher.BusyTask;
                // A null task means that part has nothing in progress.
                if (task != null)
                    await task.ConfigureAwait(false);

                _logger.Information("awaiting UI busy task...");
                task = _busyIndicator.BusyTask;
                if (task != null)
                    await task.ConfigureAwait(false);

                _logger.Information("Preparations done");
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Failed when waiting for all preparations to finish {System.Threading.Thread.CurrentThread.ManagedThreadId}");
                return false;
            }

            return true;
        }

        private void CopyFilesToFileSystem(System.Collections.Generic.IEnumerable<string> filePaths)
        {
            // Files are gathered under the "Recently opened" folder inside DataDirectory, which is
            // created here if missing.
            string targetDirectory = Path.Combine(ConfigurationManager.AppSettings["DataDirectory"], RecentlyOpened);
            try
            {
                Directory.CreateDirectory(targetDirectory);
                foreach (string sourcePath in filePaths)
                {
                    string targetPath = Path.Combine(targetDirectory, Path.GetFileName(sourcePath));
                    // On a clash, every existing file whose name matches "name*ext" is listed
                    // without its extension, and GenerateNewName picks a new name from that list.
                    if (File.Exists(targetPath))
                    {
                        string filename = Path.GetFileNameWithoutExtension(sourcePath);
                        string extension = Path.GetExtension(sourcePath);
                        var existingNames = Directory
                            .GetFiles(targetDirectory, $"{filename}*{extension}", SearchOption.TopDirectoryOnly)
                            .Select(Path.GetFileNameWithoutExtension)
                            .ToList();
                        targetPath = Path.Combine(targetDirectory, NewCollectionNameAlgoritm.GenerateNewName(filename, existingNames, false) + extension);
                    }

                    _logger.Information("Copying {@sourcePath} to {@targetPath}", sourcePath, targetPath);
                    // Any failure ends the loop, so the remaining files in the list are not
                    // copied.
                    File.Copy(sourcePath, targetPath);
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed when copying files to the disk");
            }
        }
    }
}

/*
 * Lets the user save the chosen files as one zip archive, which the data store builds from their
 * ids. Execute configures the shared save task and runs it. When every file is a SOR file, the
 * dialog also offers a CSV entry, and picking it switches to converting each SOR file to CSV
 * before zipping. ForFiles must be called before Execute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using FiberizerWeb.Abstract;
using FiberizerWeb.Utils;
using FiberizerWeb.ViewModels.Files;

namespace FiberizerWeb.Tasks
{
    public class ZipFilesTask : IZipFilesTask, ITask
    {
        private readonly ISaveFileTask _saveFileTask;
        private IEnumerable<FileViewModel> _fileViewModelsToZip;
        private string _defaultZipArchiveName;
        private readonly IExceptionHandler _exceptionHandler;

        public ZipFilesTask(ISaveFileTask saveFileTask, IExceptionHandler exceptionHandler)
        {
            _saveFileTask = saveFileTask;
            _exceptionHandler = exceptionHandler;
        }

        public IZipFilesTask ForDefaultArchiveName(string defaultZipArchiveName)
        {
            _defaultZipArchiveName = defaultZipArchiveName;
            return this;
        }

        public IZipFilesTask ForFiles(IEnumerable<FileViewModel> sorViewModelsToZip)
        {
            _fileViewModelsToZip = sorViewModelsToZip;
            return this;
        }

        public void Execute()
        {
            bool areAllSorFilesAndAllowedToConvertToCsv = false;
            // All returns true for an empty list, so no files also produce the SOR/CSV filter.
            areAllSorFilesAndAllowedToConvertToCsv = _fileViewModelsToZip.All(f => f is SorFileViewModel);
            
            _saveFileTask
                .ForFilter(areAllSorFilesAndAllowedToConvertToCsv ? "Zip archive of SOR files (.zip)|*.zip|Zip archive of CSV files (.zip)|*.zip|All Files (*.*)|*.*" : "Zip Archives (.zip)|*.zip|All Files (*.*)|*.*")
                .ForDefaultExt(".zip")
                .ForDefaultFileName(_defaultZipArchiveName)
                .ShouldDisposeStreamManually()
                .ForOutputStreamExecuteAction((stream, selectedFilterIndex) => _exceptionHandler.RunSafely(BusyIndicatorState.Downloading, async () =>
                {
                    var dataStore = IoC.Get<DataStore>().Current;

                    Func<List<Guid>, Task<byte[]>> zipFunc = dataStore.ZipFile;
                    // Filter index 2 is the CSV entry, counting from 1.
                    if (areAllSorFilesAndAllowedToConvertToCsv && selectedFilterIndex == 2) zipFunc = dataStore.ConvertEverySorFileToCsvAndZip;

                    var content = await zipFunc(_fileViewModelsToZip.Select(x => x.Id).ToList());

                    // The finally block closes the stream even when writing fails.
                    try { stream.Write(content, 0, content.Length); }
                    finally { stream.Close(); }
                }, false))
                .Execute();
        }
    }
}

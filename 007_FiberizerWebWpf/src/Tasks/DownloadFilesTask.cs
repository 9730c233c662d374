/*
 * Downloads the chosen file view models. Exactly one file goes through a save-file dialog; any
 * other count is zipped into an archive. Callers set the files with ForFiles and then call
 * Execute. For a single file, the save task is given a filter, a default extension, a default name
 * and a callback that writes the file's bytes into the chosen stream. A SOR file can instead be
 * written as a CSV of its events when the user picks a .csv name.
 */
using Caliburn.Micro;
using FiberizerWeb.Abstract;
using FiberizerWeb.ViewModels.Files;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace FiberizerWeb.Tasks
{
    public class DownloadFilesTask : IDownloadFilesTask
    {
        private readonly IDefaultArchiveNameProvider _defaultArchiveNameProvider;
        private readonly ISaveFileTask _saveFileTask;
        private readonly IZipFilesTask _zipFilesTask;
        /// <summary>
        /// Stays null until ForFiles is called. Execute enumerates it with Count and then again
        /// with First or in the zip task.
        /// </summary>
        private IEnumerable<FileViewModel> _fileViewModelsToZip;

        public DownloadFilesTask(ISaveFileTask saveFileTask, IZipFilesTask zipFilesTask, IDefaultArchiveNameProvider defaultArchiveNameProvider)
        {
            _saveFileTask = saveFileTask;
            _zipFilesTask = zipFilesTask;
            _defaultArchiveNameProvider = defaultArchiveNameProvider;
        }

        public IDownloadFilesTask ForFiles(IEnumerable<FileViewModel> fileViewModelsToZip)
        {
            _fileViewModelsToZip = fileViewModelsToZip;
            return this;
        }

        public void Execute()
        {
            // An empty selection also falls through to the zip branch, because only a count of
            // exactly one takes this path.
            if (_fileViewModelsToZip.Count() == 1)
            {
                var fileToDownload = _fileViewModelsToZip.First();

                IoC.Get<IExceptionHandler>().RunSafely(BusyIndicatorState.None,
                    async () =>
                    {
                        /*В случае sor-файла предусматриваем возможность экспортировать в csv (но только событий).*/
                        var isSorFileAndAllowedToConvertToCsv = false;
                        isSorFileAndAllowedToConvertToCsv = fileToDownload is SorFileViewModel;

                        // SOR files get a filter for SOR, CSV and all files, and other files use
                        // their own Filter. Link map files default to the .oxscout extension.
                        this._saveFileTask
                                .ForFilter(isSorFileAndAllowedToConvertToCsv ? "SOR file (.sor)|*.sor" + "|CSV file (.csv)|*.csv" + "|All Files (*.*)|*.*" : fileToDownload.Filter)
                                .ForDefaultExt(fileToDownload is LinkMapFileViewModel ? ".oxscout" : fileToDownload.Extension)
                                .ForDefaultFileName(fileToDownload.Name)
                                .ForOutputStreamExecuteAsyncFunction(async stream =>
                                {
                                    // The busy indicator switches to Downloading only once the
                                    // save callback runs, because RunSafely starts with no busy
                                    // state.
                                    IoC.Get<IBusyIndicator>().SetState(BusyIndicatorState.Downloading);

                                    var data = await fileToDownload.GetDataAsync();

                                    // Disposing the BinaryWriter also closes the output stream.
                                    using(var binaryStream = new BinaryWriter(stream))
                                    {
                                        // The stream must be a FileStream, or this cast throws.
                                        // For example, "trace.CSV" lowercases to ".csv" and
                                        // triggers conversion, while "trace.sor" writes the raw
                                        // bytes.
                                        if (isSorFileAndAllowedToConvertToCsv && Path.GetExtension(((FileStream)stream).Name).ToLowerInvariant() == ".csv")
                                            /*Заменяем данные в соответствии с расширением.*/
                                            data = await Task.Run(() =>Fiberizer.Dal.Sor2CsvEx.GetSorEventsAndConvertToCsvBytes(data));
                                        binaryStream.Write(data);
                                    }
                                });

                        await _saveFileTask.ExecuteAsync();
                    }, false
                );
            }
            else
            {
                // The archive name is "Files-" followed by the provider's name and ".zip".
                this._zipFilesTask
                    .ForDefaultArchiveName($"Files-{_defaultArchiveNameProvider.GetName()}.zip")
                    .ForFiles(_fileViewModelsToZip)
                    .Execute();
            }
        }
    }
}

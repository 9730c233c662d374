/*
 * Holds the raw bytes of a PDF file for display and saves them through a save-file task. The
 * filter, extension and name for the dialog come from the wrapped FileViewModel.
 */
using System.IO;
using Caliburn.Micro;
using FiberizerWeb.Abstract;
using FiberizerWeb.AbstractUi.Document;
using FiberizerWeb.Commands;
using FiberizerWeb.ViewModels.Files;

// ReSharper disable once CheckNamespace
namespace FiberizerWeb.DocumentManagement.Documents
{
    public class PdfViewModel : ISupportFullSize
    {
        public FileViewModel File { get; private set; }

        public IFullSizeManager FullSizeManager { get; private set; }

        public DelegateCommand SaveCommand { get; set; }

        public PdfViewModel(FileViewModel file, IFullSizeManager fullSizeManager, byte[] data)
        {
            File = file;
            FullSizeManager = fullSizeManager;
            Data = data;

            // Can always run. Data is read when the command runs, so a later assignment to Data is
            // what gets saved.
            SaveCommand = new DelegateCommand(_ => true, _ =>
            {
                var task = IoC.Get<ISaveFileTask>();
                task.ForFilter(File.Filter)
                    .ForDefaultExt(File.Extension)
                    .ForDefaultFileName(File.Name)
                    .ForOutputStreamExecuteAction((stream, __) =>
                    {
                        // BinaryWriter.Write(byte[]) writes the raw bytes with no length prefix,
                        // and disposing the writer also closes the output stream.
                        using (var wr = new BinaryWriter(stream))
                        {
                            wr.Write(Data);
                        }
                    });
                task.Execute();
            });
        }

        public byte[] Data { get; set; }
    }
}

namespace FiberizerWeb.Abstract
{
  using System.Collections.Generic;
  using FiberizerWeb.ViewModels.Files;

  public interface IZipFilesTask : ITask
  {
    /// <summary>
    /// Can be left empty when no other file is not available.
    /// </summary>
    IZipFilesTask ForDefaultArchiveName(string defaultZipArchiveName);
    
    IZipFilesTask ForFiles(IEnumerable<FileViewModel> fileViewModelsToZip);
  }
}

/*
 * Extends ITask; ForFiles takes the file view models and returns the task for chaining.
 */
namespace FiberizerWeb.Abstract
{
  using System.Collections.Generic;
  using FiberizerWeb.ViewModels.Files;

  public interface IDownloadFilesTask : ITask
  {
    IDownloadFilesTask ForFiles(IEnumerable<FileViewModel> fileViewModelsToZip);
  }
}

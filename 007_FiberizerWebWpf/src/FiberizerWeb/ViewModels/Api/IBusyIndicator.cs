/*
 * Declares the busy-indicator contract: state can come from BusyIndicatorState or
 * LoadingManagerState, and each has its own SetState and Stop overload, besides upload state and
 * copy-progress reporting.
 */
namespace FiberizerWeb.Abstract
{
  using FiberizerApi.Shared.Models;
  using ViewModels;

  public interface IBusyIndicator
  {
    void SetState(BusyIndicatorState state);

    void SetState(LoadingManagerState state);

    void SetUploadingState(string info = null);

    void Stop(BusyIndicatorState state);

    void Stop(LoadingManagerState state);

    string BusyMessage { get; set; }

    bool IsBusy { get; set; }

    bool IsLoadingFiles { get; }

    bool IsLoadingFileBody { get; }

    System.Threading.Tasks.Task BusyTask { get; }

    void ReportCopyingProgress(CopyingProgressArgs e);
  }
}

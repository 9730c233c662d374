using System.Threading.Tasks;

namespace FiberizerWeb.Shared.Abstract
{
    // Keeps the local data folder and the local database in step.
    public interface IOxFileSystemWatcher : System.IDisposable
    {
        // The synchronization running now (completed when idle).
        Task BusyTask { get; }

        /// <summary>
        /// Completes the initial synchronization; BusyTask reports any synchronization in progress.
        /// </summary>
        Task SynchFirstTimeAndSubscribe();
    }
}

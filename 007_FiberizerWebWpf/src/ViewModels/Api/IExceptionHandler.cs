namespace FiberizerWeb.Abstract
{
  using System;
  using System.Threading;
  using System.Threading.Tasks;
  using ViewModels;

  public interface IExceptionHandler
  {
    /// <summary>
    /// Set the <see cref="state">state</see> to the busy indicator and run the <see cref="func"/>.
    /// Handles all the exceptions and send them down to log.
    /// </summary>
    Task RunSafely(BusyIndicatorState state, Func<Task> func, bool throwExceptions = false);

    /// <param name="autoDelay">Automatically delay ~ 500 ms, if the func has already finished.</param>
    /// <param name="throwExceptions">Rethrow all of the caught exceptions.</param>
    Task RunSafely(LoadingManagerState state, Func<CancellationToken, Task> func, bool autoDelay = true,
      bool throwExceptions = false);

    Task RunSafelySave(Task saveTask, bool throwExceptions = false);

    Task RunSafelySave(Func<Task> func, bool throwExceptions = false);

    /// <summary>
    /// Does not set the busy indicator state. It is told that no state change will be expected.
    /// </summary>
    Task RunAndHandleErrors(Func<Task> func);
  }
}

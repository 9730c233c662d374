namespace FiberizerWeb.Abstract
{
  using System;
  using System.IO;
  using System.Threading.Tasks;

  public interface ISaveFileTask : ITask
  {
    ISaveFileTask ForFilter(string filter);

    ISaveFileTask ForDefaultExt(string defaultExt);

    /// <summary>
    /// With the file ext. Fill only the name. Removes all of the unacceptable symbols.
    /// </summary>
    ISaveFileTask ForDefaultFileName(string defaultFileName);

    /// <summary>
    /// Pass an action with two params: you must write to the first stream within it. The second
    /// parameter here is the index increment of the file that is being saved from multiple ones.
    /// </summary>
    ISaveFileTask ForOutputStreamExecuteAction(Action<Stream, int> action);

    ISaveFileTask ForOutputStreamExecuteAsyncFunction(Func<Stream, Task> asyncFunc);

    ISaveFileTask ShouldDisposeStreamManually();

    Task ExecuteAsync();
  }
}

namespace FiberizerWeb.Abstract
{
  /// <summary>
  /// Provide the project name for methods that don't have the project file names.
  /// </summary>
  public interface IDefaultArchiveNameProvider
  {
    string GetName();
  }
}

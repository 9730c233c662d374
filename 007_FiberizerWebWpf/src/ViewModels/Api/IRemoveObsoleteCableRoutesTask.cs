/*
 * Exposes a single awaitable RunAsync with no parameters.
 */
namespace FiberizerWeb.Abstract
{
  using System.Threading.Tasks;

  public interface IRemoveObsoleteCableRoutesTask
  {
    Task RunAsync();
  }
}

/*
 * A single synchronous Execute method, extended by the fluent task interfaces.
 */
namespace FiberizerWeb.Abstract
{
  public interface ITask
  {
    void Execute();
  }
}

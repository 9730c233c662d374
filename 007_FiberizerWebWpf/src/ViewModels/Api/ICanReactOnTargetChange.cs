/*
 * A single settable flag, inherited by the connection tracker and list interfaces.
 */
namespace FiberizerWeb.Abstract
{
  public interface ICanReactOnTargetChange
  {
    bool CanReactOnTargetChange { get; set; }
  }
}

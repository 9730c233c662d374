/*
 * Adds the reaction flag and a callback that receives the connection together with both its old
 * and new target fibers.
 */
namespace FiberizerWeb.Abstract
{
  using ViewModels;

  public interface IFiberToFiberConnectionTracker : ICanReactOnTargetChange
  {
    void TargetFiberChanging(FiberToFiberConnectionViewModel fiberToFiberConnectionVm,
      FiberInfoViewModel oldTarget, FiberInfoViewModel newTarget);
  }
}

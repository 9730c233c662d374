/*
 * Initialize receives an ODF view model along with the fiber-to-fiber list, which is then exposed
 * through DependentCollection; TargetPortChanging receives both the old and the new port.
 */
namespace FiberizerWeb.Abstract
{
  using System.Collections.Generic;
  using ViewModels;

  public interface IOdfFiberToPortConnectionList : ICanReactOnTargetChange
  {
    IOdfFiberToPortConnectionList Initialize(OdfViewModel odfViewModel, IOdfFiberToFiberConnectionList dependentCollection);

    IOdfFiberToFiberConnectionList DependentCollection { get; }

    List<OdfFiberToPortConnectionViewModel> Items { get; set; }

    void TargetPortChanging(OdfFiberToPortConnectionViewModel odfFiberToPortConnectionVm,
      OdfPortViewModel oldTarget, OdfPortViewModel newTarget);
  }
}

/*
 * Initialize binds an ODF view model and returns the list; besides the settable Items and the
 * reaction flag, it receives callbacks for target fiber changes, with old and new targets, and for
 * target connector changes.
 */
namespace FiberizerWeb.Abstract
{
  using System.Collections.Generic;
  using ViewModels;

  public interface IOdfFiberToFiberConnectionList : ICanReactOnTargetChange
  {
    IOdfFiberToFiberConnectionList Initialize(OdfViewModel odfViewModel);

    List<OdfFiberToFiberConnectionViewModel> Items { get; set; }

    void TargetFiberChanging(OdfFiberToFiberConnectionViewModel odfFiberToFiberConnectionVm,
      OdfFiberPortInfoViewModel oldTarget, OdfFiberPortInfoViewModel newTarget);

    void TargetConnectorChanging(OdfFiberToFiberConnectionViewModel odfFiberToFiberConnectionVm, string newTarget);
  }
}

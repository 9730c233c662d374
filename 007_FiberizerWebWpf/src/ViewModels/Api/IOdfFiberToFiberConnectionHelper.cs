/*
 * Initialize takes a location view model and returns the helper; available targets come as a full
 * list or as a list for one fiber-to-port connection, and both connector type arguments may be
 * null.
 */
namespace FiberizerWeb.Abstract
{
  using System.Collections.Generic;
  using ViewModels;

  public interface IOdfFiberToFiberConnectionHelper
  {
    List<OdfFiberPortInfoViewModel> AllAvailableTargets { get; }

    IOdfFiberToFiberConnectionHelper Initialize(LocationViewModel viewModel);

    List<OdfFiberPortInfoViewModel> GetAvailableTargetsFor(
      OdfFiberToPortConnectionViewModel odfFiberToPortConnectionVm);

    IEnumerable<string> GetOrCreateAvailableConnectorsFor(InventoryProj.Common.PCL.Models.OpticalConnectorType? firstEndType,
      InventoryProj.Common.PCL.Models.OpticalConnectorType? secondEndType);
  }
}

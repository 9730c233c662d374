/*
 * Initialize takes an ODF view model and returns the breaker; both break methods identify the
 * source by a fiber key string, and a lookup by cable id returns an Odf.
 */
namespace FiberizerWeb.Abstract
{
  using System;
  using InventoryProj.Common.PCL.Models.v2;
  using ViewModels;

  public interface IOdfConnectionBreaker
  {
    IOdfConnectionBreaker Initialize(OdfViewModel odfViewModel);

    void BreakFiberToPortAndFiberToFiberConnection(string sourceFiberKey);

    void BreakFiberToFiberToFiberConnection(string sourceFiberKey);

    Odf GetOdfConnectedToCable(Guid cableId);
  }
}

/*
 * Fluent task: ForCableId and ForOdfs return the task for chaining, and RunForModule or
 * RunForFiber starts it.
 */
namespace FiberizerWeb.Abstract
{
  using System;
  using System.Collections.Generic;
  using InventoryProj.Common.PCL.Models.v2;

  public interface IBreakOdfConnectionsTask
  {
    IBreakOdfConnectionsTask ForCableId(Guid cableId);

    IBreakOdfConnectionsTask ForOdfs(List<Odf> affectedOdfs);

    void RunForModule(int module);
    
    void RunForFiber(int fiber);
  }
}

/*
 * Fluent task: ForCableId and ForClosures return the task itself for chaining, and RunForModule or
 * RunForFiber then runs it.
 */
namespace FiberizerWeb.Abstract
{
  using System;
  using System.Collections.Generic;
  using InventoryProj.Common.PCL.Models.v2;

  public interface IBreakClosureConnectionsTask
  {
    IBreakClosureConnectionsTask ForCableId(Guid cableId);

    IBreakClosureConnectionsTask ForClosures(List<Closure> affectedClosures);

    void RunForModule(int module);

    void RunForFiber(int fiber);
  }
}

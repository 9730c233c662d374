/*
 * Two-step task: Initialize takes an ODF view model and returns the task, and Run then applies the
 * new ODF type.
 */
namespace FiberizerWeb.Abstract
{
  using FiberizerWeb.ViewModels;
  using InventoryProj.Common.PCL.Models.Types;

  public interface IChangeOdfTypeTask
  {
    IChangeOdfTypeTask Initialize(OdfViewModel odfViewModel);

    void Run(OdfType newOdfType);
  }
}

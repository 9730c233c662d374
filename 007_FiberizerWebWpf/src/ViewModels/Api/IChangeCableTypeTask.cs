namespace FiberizerWeb.Abstract
{
  using System.Collections.Generic;
  using FiberizerWeb.FiberizerWebDataOperationsService;

  public interface IChangeCableTypeTask
  {
    IChangeCableTypeTask Initialize(Cable cable);

    /// <summary>
    /// If not set, all available locations from infra will be considered.
    /// </summary>
    IChangeCableTypeTask NarrowInfluenceTo(List<Location> locations);

    void Run(CableType newCableType);
  }
}

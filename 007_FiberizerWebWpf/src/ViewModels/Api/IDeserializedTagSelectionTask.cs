/*
 * Extends ITask with one fluent setter that returns the task for chaining.
 */
namespace FiberizerWeb.Abstract
{
  using ViewModels;

  public interface IDeserializedTagSelectionTask : ITask
  {
    IDeserializedTagSelectionTask ForTagViewModel(TagViewModel deserealizedTag);
  }
}

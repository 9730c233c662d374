/*
 * Empty marker message, published by the event and fiber view models after edits.
 */
namespace FiberizerWeb.ViewModels.VScout
{
    public class VScoutIsDirtyMessage
    {
    }
}

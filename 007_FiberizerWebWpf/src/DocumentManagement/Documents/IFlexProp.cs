/*
 * Contract for any object that exposes a read-only Description string.
 */
namespace FiberizerWeb.DocumentManagement.Documents
{
    public interface IFlexProp
    {
        string Description { get; }
    }
}

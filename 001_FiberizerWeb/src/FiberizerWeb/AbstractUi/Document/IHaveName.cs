/*
 * Exposes a readable and writable Name string for objects that carry one.
 */
namespace FiberizerWeb.AbstractUi.Document
{
    public interface IHaveName
    {
        string Name { get; set; }
    }
}

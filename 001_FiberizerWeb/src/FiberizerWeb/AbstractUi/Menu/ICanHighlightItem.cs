/*
 * Menu items that switch between highlighted and normal looks, linked to a parent of the same
 * kind.
 */
namespace FiberizerWeb.AbstractUi.Menu
{
    public interface ICanHighlightItem
    {
        void HighlightItem();
        void MakeNormalItem();
        ICanHighlightItem ParentThatCanHighlightItem { get; set; }
    }
}

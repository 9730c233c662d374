/*
 * Menu items that collapse their own drop-down or all child drop-downs but one, linked upward
 * through a settable parent of the same kind.
 */
namespace FiberizerWeb.AbstractUi.Menu
{
    public interface ICanCollapseItems
    {
        void CollapseDropDown();
        void CollapseChildDropDownMenus(ICanCollapseItems itemToExclude);
        ICanCollapseItems ParentThatCanCollapseItems { get; set; }
    }
}

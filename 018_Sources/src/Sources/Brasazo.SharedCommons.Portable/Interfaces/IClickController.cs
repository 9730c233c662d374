/*
 * Declares an interface that exposes single-click and double-click actions.
 */
namespace Brasazo.SharedCommons
{
    public interface IClickController
    {
        void Click();
        void DoubleClick();
    }
}

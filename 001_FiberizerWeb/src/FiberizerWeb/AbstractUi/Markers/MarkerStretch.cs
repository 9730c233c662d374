/*
 * Lists how a marker can stretch: not at all, vertically, horizontally, or filling left or right.
 */
namespace FiberizerWeb.AbstractUi.Markers
{
    public enum MarkerStretch
    {
        None,
        Vertically,
        Horizontally,
        FillLeft,
        FillRight
    }
}

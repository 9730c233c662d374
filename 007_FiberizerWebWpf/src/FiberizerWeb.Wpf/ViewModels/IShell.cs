namespace FiberizerWeb.ViewModels
{
    // The main window's view model, as the container knows it.
    public interface IShell
    {
    }
}

using Caliburn.Micro;

namespace FiberizerWeb.ViewModels
{
    // The view model of a control the shell keeps hidden.
    public class HiddenControlViewModel : PropertyChangedBase
    {
    }
}
